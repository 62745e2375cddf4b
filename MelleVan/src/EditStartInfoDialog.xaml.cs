/*
 * Edits the start settings of one automation workflow in a WPF dialog: name, description, trigger
 * kind, the job it follows, and how it is submitted. All edits go into a working object produced
 * by Clone() on the caller's workflow. After the window first renders, it loads the candidate-job
 * list, fills the controls from the working object, and then applies the rules that depend on the
 * trigger. Save or Next copies the controls back into the working object and checks them. It
 * writes only when the object differs from Variables.dialogWorkflow, then publishes the saved
 * object and message through shared Variables fields.
 */
using BeldaTec;
using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace MelleVan
{
    public partial class EditStartInfoDialog : WindowBase
    {
        private Window inParent = null;
        private int inWorkflowId = -1;
        private bool inWizardMode = false;
        /// <summary>
        /// The constructor replaces this initial value with newWIP.Clone(), so newWIP must not be
        /// null.
        /// </summary>
        private UserAutomationWorkflowModel newWorkflow = new UserAutomationWorkflowModel();
        /// <summary>
        /// Kept in the same order as comboBoxAnotherJob.Items, so a selected index i maps to the
        /// workflow id comboList[i].Id.
        /// </summary>
        private List<IdNamePairModel> comboList = new List<IdNamePairModel>();

        private const string myClass = "EditStartInfoDialog";
        private string saveTraceLocale;
        /// <summary>
        /// Stays false until Window_Rendered finishes, and is cleared again during
        /// RadioTriggerSettings. The Checked handlers return early while it is false, so changes
        /// the code makes to radio buttons are not treated as user actions.
        /// </summary>
        private bool started = false;


        public EditStartInfoDialog(Window parent, int workflowId, UserAutomationWorkflowModel newWIP, bool wizardMode)
        {
            InitializeComponent();

            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;

            inParent = parent;
            inWorkflowId = workflowId;
            inWizardMode = wizardMode;
            newWorkflow = (UserAutomationWorkflowModel)newWIP.Clone();

            textWorkflowName.Text = newWorkflow.WorkflowName;

            if (inWizardMode == true)
            {
                buttonNext.Visibility = Visibility.Visible;
                buttonSave.Visibility = Visibility.Hidden;
                ShowMessage("Your changes will be saved when you click 'Next'", true);
            }
            else
            {
                buttonNext.Visibility = Visibility.Hidden;
                buttonSave.Visibility = Visibility.Visible;
            }

            if (inWorkflowId < 0)           // add mode
            {
                labelTitle.Content = "Add New Schedule";
            }
            else
            {
                labelTrigger.Foreground = Brushes.Gray;
                labelTriggerReq.Visibility = Visibility.Hidden;
                stackTrigger.IsEnabled = false;
                comboBoxAnotherJob.IsEnabled = false;
            }

            ShowMessage("", true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }

        private void Window_Rendered(object sender, EventArgs e)
        {
            // The wait cursor and DoEvents let the rendered window paint before the blocking data
            // load.
            Mouse.OverrideCursor = Cursors.Wait;
            Forms.Application.DoEvents();
            Thread.Sleep(300);

            // Order matters here. PopulateScreen looks up TriggerWorkflowId in comboList, so the
            // list must be built first. RadioTriggerSettings then reads the radio state that
            // PopulateScreen set.
            BuildCombobox();
            PopulateScreen();
            RadioTriggerSettings();

            Mouse.OverrideCursor = null;
            Forms.Application.DoEvents();
            textWorkflowName.Focus();
            started = true;
        }

        private void ButtonSaveNext_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // ValidateJob copies the controls into newWorkflow; on failure its message stays shown
            // and the buttons remain usable.
            if (ValidateJob() == false) return;

            // Disabled during the write to block a second click, and re-enabled only if SaveJob
            // fails.
            buttonNext.IsEnabled = false;
            buttonSave.IsEnabled = false;

            if (SaveJob() == false)
            {
                buttonNext.IsEnabled = true;
                buttonSave.IsEnabled = true;
                return;
            }

            // Set on both the Save and Next paths, since one handler serves both buttons.
            BeldaTec.Variables.dialogAction = "Next";

            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (inWorkflowId < 0)
            {
                BeldaTec.Variables.dialogMessage = "Workflow adding cancelled";
            }
            else
            {
                BeldaTec.Variables.dialogMessage = "Workflow editing cancelled";
            }

            DialogResult = false;
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            var w = new MMLibM.Instructions(this, "rentetor-edit-info");
            w.Show();
        }

        private bool SaveJob()
        {
            // When newWorkflow equals the last saved copy, nothing is written and dialogUpdated
            // and dialogMessage are left unchanged, yet the dialog still closes with success.
            if (EditCompareWorkflows.Compare(Variables.dialogWorkflow, newWorkflow) == true) return true;
            newWorkflow.DraftInd = true;
            Variables.dialogUpdated = true;

            bool status;
            string message;
            var workflowReadWrite = new UserAutomationWorkflowReadWrite();

            if (inWorkflowId < 0)
            {
                status = workflowReadWrite.Insert(newWorkflow, ref inWorkflowId, out message, 0);
            }
            else
            {
                status = workflowReadWrite.Update(newWorkflow, out message);
            }

            // The result message uses the error styling whether the write succeeded or failed.
            ShowMessage(message, true);
            if (status == true)
            {
                BeldaTec.Variables.dialogMessage = message;
                newWorkflow.WorkflowId = inWorkflowId;
                // Storing a clone as dialogWorkflow makes a later comparison in SaveJob see this
                // state as unchanged.
                Variables.dialogWorkflow = (UserAutomationWorkflowModel)newWorkflow.Clone();
            }

            return status;
        }

        private void TextWorkflowName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            textWorkflowName.Text = Stringing.PrepNameString(textWorkflowName.Text.Trim());
        }

        private void RadioTrigger_Checked(object sender, RoutedEventArgs e)
        {
            if (started == false) return;
            ShowMessage("", true);

            // Clearing started stops the radioSubmissionNeither change made below from running the
            // submission handler.
            started = false;
            RadioTriggerSettings();
            started = true;
        }

        private void RadioSubmission_Checked(object sender, RoutedEventArgs e)
        {
            if (started == false) return;
            ShowMessage("", true);
        }

        private void RadioTriggerSettings()
        {
            // A manual trigger forces the 'Neither' submission option and locks the submission
            // group. Any other trigger hides and unchecks it, so ValidateJob then needs a real
            // choice.
            if (radioTriggerManual.IsChecked == true)
            {
                radioSubmissionNeither.Visibility = Visibility.Visible;
                radioSubmissionNeither.IsChecked = true;

                stackSubmission.IsEnabled = false;
            }
            else
            {
                radioSubmissionNeither.Visibility = Visibility.Hidden;
                radioSubmissionNeither.IsChecked = false;

                stackSubmission.IsEnabled = true;
            }

            if (radioTriggerJob.IsChecked == true)
            {
                comboBoxAnotherJob.Visibility = Visibility.Visible;
            }
            else
            {
                // Outside the job trigger the combo is hidden and its selection cleared;
                // ValidateJob reads it only for the job trigger.
                comboBoxAnotherJob.Visibility = Visibility.Hidden;
                comboBoxAnotherJob.SelectedIndex = -1;
            }
        }

        private void BuildCombobox()
        {
            // all jobs that are NOT: this job, disabled, completed

            var dataList = new List<UserAutomationWorkflowModel>();

            // On a failed read the error is shown, but the list is still built from whatever
            // dataList holds.
            if (new UserAutomationWorkflowReadWrite().Read(-1, false, false, false, ref dataList) == false)
            {
                ShowMessage("An error was encountered; please see the error log", true);
            }

            comboList.Clear();
            foreach (var o in dataList)
            {
                // The workflow being edited cannot trigger itself. In add mode the id is -1, so no
                // workflow is excluded on that ground.
                if (o.WorkflowId != inWorkflowId && o.CompletedInd == false && o.DisabledInd == false)
                {
                    string status = BeldaTec.Functions.DeriveJobStatus(o.DraftInd, o.BuildFailedInd, o.CompletedInd, o.SuspendedInd, o.DisabledInd);
                    // A status is shown in brackets, so name "Import" with status "X" becomes
                    // "Import (X)"; an empty status leaves the name alone.
                    if (status != "") status = " (" + status + ")";

                    var w = new IdNamePairModel();
                    w.Id = o.WorkflowId;
                    w.Name = o.WorkflowName + status;

                    comboList.Add(w);
                }
            }

            // sort the list alphabetically and load into the combobox

            comboList = comboList.OrderBy(o => o.Name).ToList();
            // Items are added in the sorted order, which keeps combo indices aligned with
            // comboList.
            for (int i = 0; i < comboList.Count; i++)
            {
                comboBoxAnotherJob.Items.Add(comboList[i].Name);
            }
            comboBoxAnotherJob.SelectedIndex = -1;
        }

        private void PopulateScreen()
        {
            textWorkflowName.Text = newWorkflow.WorkflowName;
            textDescription.Text = newWorkflow.Description;

            string triggerBy = newWorkflow.TriggerBy;
            // An unknown or empty TriggerBy leaves every trigger radio unchecked, and ValidateJob
            // will then require one.
            switch (triggerBy)
            {
                case "schedule":
                    radioTriggerSchedule.IsChecked = true;
                    break;
                case "file":
                    radioTriggerFile.IsChecked = true;
                    break;
                case "manual":
                    radioTriggerManual.IsChecked = true;
                    break;
                case "job":
                    radioTriggerJob.IsChecked = true;
                    break;
                default:
                    break;
            }

            if (newWorkflow.TriggerBy == "job")
            {
                // A job trigger without a target re-enables the combo, overriding the edit-mode
                // lock from the constructor.
                if (newWorkflow.TriggerWorkflowId < 0)
                {
                    comboBoxAnotherJob.IsEnabled = true;
                }
                else
                {
                    // If the target id is not in comboList, for example because that workflow is
                    // now completed or disabled, no entry is selected.
                    for (int i = 0; i < comboList.Count; i++)
                    {
                        if (newWorkflow.TriggerWorkflowId == comboList[i].Id)
                        {
                            comboBoxAnotherJob.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }

            // Both flags map to 'Either'; when neither flag is set, no submission radio is checked
            // here.
            if (newWorkflow.ViaLauncherInd == true && newWorkflow.ViaWinServiceInd == true)
            {
                radioSubmissionEither.IsChecked = true;
            }
            else if (newWorkflow.ViaLauncherInd == true)
            {
                radioSubmissionLauncher.IsChecked = true;
            }
            else if (newWorkflow.ViaWinServiceInd == true)
            {
                radioSubmissionService.IsChecked = true;
            }

            // Repeats the RadioTriggerSettings rule for 'Neither' while started is still false.
            if (radioTriggerManual.IsChecked == true)
            {
                radioSubmissionNeither.Visibility = Visibility.Visible;
                radioSubmissionNeither.IsChecked = true;

                stackSubmission.IsEnabled = false;
            }
            else
            {
                radioSubmissionNeither.Visibility = Visibility.Hidden;
                radioSubmissionNeither.IsChecked = false;

                stackSubmission.IsEnabled = true;
            }
        }

        private bool ValidateJob()
        {
            // The name is normalized again here in case the text box never lost focus before the
            // click.
            textWorkflowName.Text = Stringing.PrepNameString(textWorkflowName.Text.Trim());
            textDescription.Text = textDescription.Text.Trim();

            // first copy the name and description

            newWorkflow.WorkflowName = textWorkflowName.Text;
            newWorkflow.Description = textDescription.Text;


            // submision method

            newWorkflow.ViaLauncherInd = false;
            // Both flags are reset first, so the flags of a previous selection cannot linger.
            newWorkflow.ViaWinServiceInd = false;

            if (radioSubmissionEither.IsChecked == true)
            {
                newWorkflow.ViaLauncherInd = true;
                newWorkflow.ViaWinServiceInd = true;
            }
            else if (radioSubmissionLauncher.IsChecked == true)
            {
                newWorkflow.ViaLauncherInd = true;
            }
            else if (radioSubmissionService.IsChecked == true)
            {
                newWorkflow.ViaWinServiceInd = true;
            }
            else if (radioSubmissionNeither.IsChecked == false)
            {
                ShowMessage("Run via 'Launcher' or 'Windows Service' option must be selected", true);
                return false;
            }

            // validate

            if (newWorkflow.WorkflowName == "")
            {
                ShowMessage("Job name is required", true);
                return false;
            }

            // trigger settings

            newWorkflow.TriggerBy = "";
            // The trigger radios form one group, so at most one of these assignments applies.
            if (radioTriggerSchedule.IsChecked == true) newWorkflow.TriggerBy = "schedule";
            if (radioTriggerFile.IsChecked == true) newWorkflow.TriggerBy = "file";
            if (radioTriggerJob.IsChecked == true) newWorkflow.TriggerBy = "job";
            if (radioTriggerManual.IsChecked == true) newWorkflow.TriggerBy = "manual";

            if (newWorkflow.TriggerBy == "")
            {
                ShowMessage("'Trigger By' must be selected", true);
                return false;
            }

            if (radioTriggerJob.IsChecked == true)
            {
                if (comboBoxAnotherJob.SelectedIndex < 0)
                {
                    ShowMessage("For 'Trigger By Another Job' must select the other job", true);
                    return false;
                }

                // The selected index maps through comboList to an id. Under other triggers,
                // TriggerWorkflowId keeps its earlier value.
                newWorkflow.TriggerWorkflowId = comboList[comboBoxAnotherJob.SelectedIndex].Id;
            }

            return true;
        }

        // support

        private void ShowMessage(string message, bool error = true)
        {
            // Content is cleared first, and an empty or whitespace-only message hides the label
            // instead of showing a blank bar.
            labelStatusMsg.Content = "";

            // error=false gives the blue informational style; the default of true gives the red
            // error style.
            if (error == false)
            {
                labelStatusMsg.Background = Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }

            message = message.Trim();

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
