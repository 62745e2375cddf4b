/*
 * Edits the file-trigger settings of a workflow: the trigger file name, the folder it appears in,
 * and whether the file is deleted (at the start or end of the run) or moved to an archive folder.
 * The constructor clones the passed workflow, and Window_Rendered copies that clone into the
 * controls. Save, Next and Back each run Validate, which copies the controls back into the clone
 * and checks them, then Save, which writes a draft only when the clone differs from
 * Variables.dialogWorkflow. The caller learns the outcome through DialogResult plus
 * BeldaTec.Variables.dialogAction and dialogMessage, while Cancel tidies up any workflow with a
 * positive id.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Forms;

using BeldaTec;
using MMLibD;
using MMLibL;
using MMLibM;
using MMLibIdle;
using System.Threading;
using System.IO;
using System;

namespace MelleVan
{
    /// <summary>
    /// Interaction logic for EditStartTriggerFileDialog.xaml
    /// </summary>
    public partial class EditStartTriggerFileDialog : WindowBase
    {
        private Window inParent;
        private int inWorkflowId;
        private bool inWizardMode;
        private const string myClass = "EditStartTriggerFileDialog";
        private string saveTraceLocale;
        /// <summary>
        /// Becomes true only after Window_Rendered has filled the controls from the workflow.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// Working copy that Validate and Save edit; the constructor replaces this initial instance
        /// with a clone of the caller's workflow.
        /// </summary>
        private UserAutomationWorkflowModel newWorkflow = new UserAutomationWorkflowModel();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Opener of this dialog</param>
        /// <param name="workflowId">Key to workflow</param>
        /// <param name="newWIP">Workflow in progress to save to (maybe incomplete)</param>
        /// <param name="wizardMode">Whether this is being called from the wizard</param>
        public EditStartTriggerFileDialog(Window parent, int workflowId, UserAutomationWorkflowModel newWIP, bool wizardMode)
        {
            InitializeComponent();

            // Sets the shared trace locale to this class's name, so the saved copy on the next
            // line always equals myClass.
            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;

            inParent = parent;
            inWorkflowId = workflowId;
            inWizardMode = wizardMode;
            // Edits go to the copy returned by Clone, and Save compares that copy with
            // Variables.dialogWorkflow to decide whether anything changed.
            newWorkflow = (UserAutomationWorkflowModel)newWIP.Clone();

            // Wizard mode offers Back and Next instead of Save; both routes validate and save
            // before closing.
            if (inWizardMode)
            {
                buttonBack.Visibility = Visibility.Visible;
                buttonNext.Visibility = Visibility.Visible;
                buttonSave.Visibility = Visibility.Hidden;

                ShowMessage("Your changes will be saved when you click 'Back' or 'Next'", true);
            }
            else
            {
                buttonBack.Visibility = Visibility.Hidden;
                buttonNext.Visibility = Visibility.Hidden;
                buttonSave.Visibility = Visibility.Visible;
            }

            // The archive and delete-timing controls stay hidden until a delete choice is made or
            // PopulateScreen restores one.
            HideAllDelete();

            ShowMessage("");
        }

        /// <summary>
        /// Window loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Window rendered event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Rendered(object sender, EventArgs e)
        {
            // Shows the wait cursor and pumps the message queue so the cursor change is painted
            // before the screen is filled.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(300);

            PopulateScreen();

            Mouse.OverrideCursor = null;
            System.Windows.Forms.Application.DoEvents();

            started = true;
        }

        /// <summary>
        /// Cancel button clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // disassociate the workflow
            if (inWorkflowId > 0)
            {
                // Only a stored workflow (positive id) is passed to TidyUp; the message it returns
                // is not used.
                var wfRW = new UserAutomationWorkflowReadWrite();
                string wfMsg;
                wfRW.TidyUp(inWorkflowId, out wfMsg);
            }

            // The caller reads this message and the false DialogResult to tell a cancel from a
            // save.
            BeldaTec.Variables.dialogMessage = "Workflow editing cancelled";
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Instructions button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help window without blocking this dialog, keyed by the topic string.
            var w = new Instructions(this, "rentetor-edit-trigger-file");
            w.Show();
        }

        /// <summary>
        /// Save or Next button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSaveNext_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // Validate copies the control values into newWorkflow even when it fails, so the
            // working copy can hold invalid input.
            if (!Validate()) { return; }

            // Back and Next stay disabled while saving to block a second click, and are enabled
            // again only if Save fails.
            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;

            if (!Save()) { buttonBack.IsEnabled = true; buttonNext.IsEnabled = true; return; }

            // Set to "Next" for the Save button as well, since this handler serves both.
            BeldaTec.Variables.dialogAction = "Next";

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Back button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            if (!Validate()) { return; }

            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;

            if (!Save()) { buttonBack.IsEnabled = true; buttonNext.IsEnabled = true; return; }

            BeldaTec.Variables.dialogAction = "Back";

            DialogResult = true;
            Close();
        }
        
        /// <summary>
        /// Lookup source folder button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonLookupFolder_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            string sFolder = GetFolder("Select trigger file folder");
            // An empty result means the folder browser was cancelled, so the existing text is
            // kept.
            if (sFolder != "")
            {
                textTriggerFolder.Text = sFolder;
            }
        }

        /// <summary>
        /// Lookup archive folder button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonLookupArchive_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            string sFolder = GetFolder("Select trigger file archive folder");
            if (sFolder != "")
            {
                textTriggerArchive.Text = sFolder;
            }
        }

        /// <summary>
        /// Gets a directory folder
        /// </summary>
        /// <param name="prompt"></param>
        /// <returns></returns>
        private string GetFolder(string prompt)
        {
            // Browsing starts at the desktop and lets the user create a new folder.
            var fbd = new FolderBrowserDialog();            
            fbd.RootFolder = Environment.SpecialFolder.Desktop;
            fbd.ShowNewFolderButton = true;
            fbd.Description = prompt;

            // Any result other than OK, such as Cancel or closing the browser, yields an empty
            // string.
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) { return fbd.SelectedPath; }
            return "";
        }

        /// <summary>
        /// Radio yes/no checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioTriggerDelete_Checked(object sender, RoutedEventArgs e)
        {
            // Handles three states: Yes clears and hides the archive folder and asks when to
            // delete; No shows the archive folder and hides the timing choice; neither hides all
            // dependent controls.
            ShowMessage("");

            // is checked "yes"?
            if (radioDeleteYes.IsChecked == true)
            {
                labelArchiveFolder.Visibility = Visibility.Hidden;
                // Clearing the text means a folder picked earlier is not kept once the file is set
                // to be deleted.
                textTriggerArchive.Text = "";
                textTriggerArchive.Visibility = Visibility.Hidden;
                buttonLookupArchive.Visibility = Visibility.Hidden;

                labelDeleteWhen.Visibility = Visibility.Visible;
                labelDeleteWhenReq.Visibility = Visibility.Visible;
                stackDeleteWhen.Visibility = Visibility.Visible;
            }
            else
            if (radioDeleteNo.IsChecked == true)
            {
                labelArchiveFolder.Visibility = Visibility.Visible;
                textTriggerArchive.Visibility = Visibility.Visible;
                buttonLookupArchive.Visibility = Visibility.Visible;

                labelDeleteWhen.Visibility = Visibility.Hidden;
                labelDeleteWhenReq.Visibility = Visibility.Hidden;
                stackDeleteWhen.Visibility = Visibility.Hidden;
            }
            else
            {
                HideAllDelete();
            }
        }

        /// <summary>
        /// Populatess the screen
        /// </summary>
        private void PopulateScreen()
        {
            textTriggerFile.Text = newWorkflow.TriggerFile;
            textTriggerFolder.Text = newWorkflow.TriggerFolder;
            textTriggerArchive.Text = newWorkflow.TriggerArchive;

            // A workflow with no trigger file leaves both delete radios unchecked, so Validate
            // forces the user to make the choice.
            if (textTriggerFile.Text == "") { HideAllDelete(); return; }

            if (newWorkflow.TriggerFileDeleteInd == true)
            {
                radioDeleteYes.IsChecked = true;

                // TriggerDeleteAtEndInd picks the timing radio: true selects End, otherwise Start
                // is selected.
                if (newWorkflow.TriggerDeleteAtEndInd == true) { radioDeleteEnd.IsChecked = true; }
                else { radioDeleteStart.IsChecked = true; }
            }
            else
            {
                // With no delete, both timing radios are cleared so a stale timing choice is not
                // shown.
                radioDeleteNo.IsChecked = true;
                radioDeleteStart.IsChecked = false;
                radioDeleteEnd.IsChecked = false;
            }
        }

        /// <summary>
        /// Hides delete options
        /// </summary>
        private void HideAllDelete()
        {
            labelArchiveFolder.Visibility = Visibility.Hidden;
            textTriggerArchive.Visibility = Visibility.Hidden;
            buttonLookupArchive.Visibility = Visibility.Hidden;
            labelDeleteWhen.Visibility = Visibility.Hidden;
            labelDeleteWhenReq.Visibility = Visibility.Hidden;
            stackDeleteWhen.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Validates screen data entry
        /// </summary>
        /// <returns></returns>
        private bool Validate()
        {
            // trim all
            textTriggerFile.Text = textTriggerFile.Text.Trim();
            // Trimming first means whitespace-only input counts as empty in the required checks
            // below.
            textTriggerFolder.Text = textTriggerFolder.Text.Trim();
            textTriggerArchive.Text = textTriggerArchive.Text.Trim();

            // set workflow propeties
            newWorkflow.TriggerFile = textTriggerFile.Text;
            newWorkflow.TriggerFolder = textTriggerFolder.Text;
            newWorkflow.TriggerArchive = textTriggerArchive.Text;

            // The delete flag is true only when the Yes radio is checked; an unset radio saves as
            // false.
            if (radioDeleteYes.IsChecked == true) { newWorkflow.TriggerFileDeleteInd = true; } 
            else { newWorkflow.TriggerFileDeleteInd = false; }

            // Delete-at-end needs both Yes and End, so a leftover End selection with No saves as
            // false.
            if (radioDeleteYes.IsChecked == true && radioDeleteEnd.IsChecked == true) { newWorkflow.TriggerDeleteAtEndInd = true; }
            else { newWorkflow.TriggerDeleteAtEndInd = false; }

            // required
            if (textTriggerFile.Text == "") { ShowMessage("Trigger file name is required"); return false; }
            if (textTriggerFolder.Text == "") { ShowMessage("Trigger folder selection is required"); return false; }
            if (radioDeleteYes.IsChecked == false && radioDeleteNo.IsChecked == false) { ShowMessage("Trigger file delete or not delete must be selected"); return false; }

            // With delete chosen, no archive folder is needed, so the box is cleared instead of
            // checked.
            if (radioDeleteYes.IsChecked == true) { textTriggerArchive.Text = ""; } // blank this out because it doesn't matter
            else
            {
                // this field is required when they choose no to delete
                if (textTriggerArchive.Text == "") { ShowMessage("Trigger archive folder selection is required"); return false; }
            }

            // check for invalid folders
            bool triggerFolderExists = Directory.Exists(textTriggerFolder.Text);
            bool triggerArchiveFolderExists = false;
            if (radioDeleteYes.IsChecked == true) { triggerArchiveFolderExists = true; }
            else { triggerArchiveFolderExists = Directory.Exists(textTriggerArchive.Text); }

            // all good (or don't care)?
            if (triggerFolderExists && triggerArchiveFolderExists) { return true; }

            // not all good....trigger folder?
            string sError = "";
            // The message names whichever of the two folders failed the check.
            if (!triggerFolderExists && !triggerArchiveFolderExists) { sError = "Trigger folder and archive folders are not valid"; }
            else
            if (!triggerFolderExists) { sError = "Trigger folder is not valid"; }
            else
            if (!triggerArchiveFolderExists) { sError = "Trigger archive folder is not valid"; }
            else { return false; }

            // Missing folders are a warning, not a hard error: if the user declines, validation
            // fails, and if they accept, the paths are saved as typed.
            if (!MMLibM.MessageBox.Show(this, "Warning", sError + ". Do you want to continue anyway?", true)) { return false; }

            return true;
        }

        /// <summary>
        /// Saves the updated workflow
        /// </summary>
        /// <returns></returns>
        private bool Save()
        {
            // no data changed
            if (EditCompareWorkflows.Compare(Variables.dialogWorkflow, newWorkflow)) { return true; }

            // save to workflow table (but in draft state) 
            newWorkflow.DraftInd = true;

            // The flag is raised before the write, so it remains set even if Update fails.
            Variables.dialogUpdated = true;

            var wfRW = new UserAutomationWorkflowReadWrite();
            string wfMsg;
            // A failed write shows the returned message and returns false, which re-enables Back
            // and Next for another try.
            if (!wfRW.Update(newWorkflow, out wfMsg)) { ShowMessage(wfMsg); return false; }
            BeldaTec.Variables.dialogMessage = wfMsg;

            // save our in memory table back up
            Variables.dialogWorkflow = (UserAutomationWorkflowModel)newWorkflow.Clone();

            return true;
        }

        /// <summary>
        /// Shows label message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="error"></param>
        private void ShowMessage(string message, bool error=true)
        {
            // The default is error styling, so any message is shown on a red background unless
            // error is false.
            labelStatusMsg.Content = "";
            if (!error) { labelStatusMsg.Background = Brushes.CadetBlue; }
            else { labelStatusMsg.Background = Brushes.Firebrick; }

            message = message.Trim();
            // A blank or whitespace-only message hides the label instead of showing an empty
            // coloured bar.
            if (message == "")
            {
                labelStatusMsg.Visibility = Visibility.Hidden;
            }
            else
            {
                labelStatusMsg.Visibility = Visibility.Visible;
            }

            labelStatusMsg.Content = message;
        }
    }
}
