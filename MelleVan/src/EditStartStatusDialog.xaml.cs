/*
 * A WPF dialog for editing the run options, status flags and overrun times of a single workflow.
 * It works on a cloned copy of the model passed in. Once the window has rendered, PopulateScreen
 * copies that model into the radio buttons and hh/mm text boxes. Back, Next and Save first run
 * ValidateJob, which writes the controls back into the copy and parses the times. They then run
 * SaveJob, which writes to storage only when the copy differs from Variables.dialogWorkflow. The
 * caller reads the outcome from DialogResult, BeldaTec.Variables.dialogAction and dialogMessage.
 */
using Microsoft.Win32;
using BeldaTec;
using MMLibM;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelleVan
{
    /// <summary>
    /// Edit workflow status
    /// </summary>
    public partial class EditStartStatusDialog : WindowBase
    {
        /// <summary>
        /// The working copy that the controls read from and write to; the constructor replaces this
        /// initial instance with a clone of the caller's model.
        /// </summary>
        UserAutomationWorkflowModel newWorkflow = new UserAutomationWorkflowModel();
        private Window inParent;
        /// <summary>
        /// A negative id means the workflow has not been stored yet; SaveJob's Insert call fills
        /// this in by reference.
        /// </summary>
        private int inWorkflowId;
        /// <summary>
        /// When true, Back and Next are shown and each one saves; otherwise only Save is shown.
        /// </summary>
        private bool inWizardMode;
        // =============================================================================

        private const string myClass = "EditStartStatusDialog";
        /// <summary>
        /// Assigned after traceLocale is set, so it holds the class name.
        /// </summary>
        private string saveTraceLocale;
        private bool started;
        // =============================================================================
        private const string msgWarn = "Invalid warn after time, it must be valid hh:mm";
        /// <summary>
        /// Used when the terminate-after hours or minutes fail to parse or are out of range.
        /// </summary>
        private const string msgTerminate = "Invalid terminate after time, it must be valid hh:mm";
        public EditStartStatusDialog(Window parent, int workflowId, UserAutomationWorkflowModel newWIP, bool wizardMode)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;
            inParent = parent;
            inWorkflowId = workflowId;
            inWizardMode = wizardMode;
            // Cloning keeps the caller's object unchanged until a save succeeds and SaveJob
            // publishes its own clone.
            newWorkflow = (UserAutomationWorkflowModel)newWIP.Clone();
            labelWorkflowName.Content = newWorkflow.WorkflowName;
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
            // For an unsaved workflow the Disabled choice is forced to No and its section is
            // greyed out and locked.
            if (inWorkflowId < 0)
            {
                radioDisabledNo.IsChecked = true;
                labelDisabled.Foreground = System.Windows.Media.Brushes.Gray;
                stackDisabled.IsEnabled = false;
            }
            // Build-failed and suspended can only be edited when the flag is already set, so the
            // user can clear them but never set them here.
            if (newWorkflow.BuildFailedInd == false)
            {
                labelBuildFailed.Foreground = System.Windows.Media.Brushes.Gray;
                stackBuildFailed.IsEnabled = false;
            }
            if (newWorkflow.SuspendedInd == false)
            {
                labelSuspended.Foreground = System.Windows.Media.Brushes.Gray;
                stackSuspended.IsEnabled = false;
            }
            ShowMessage("");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Controls are filled only after the first render, so the constructor's layout changes are
        /// already in place.
        /// </summary>
        private void Window_Rendered(object sender, EventArgs e)
        {
            PopulateScreen();
            started = true;
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            // Validation writes the controls into newWorkflow before SaveJob compares it with the
            // stored copy, so this order is required.
            if (ValidateJob() == false)
            {
                return;
            }
            // Both buttons are disabled while saving to block a second click; they are enabled
            // again only if the save fails.
            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;
            if (SaveJob() == false)
            {
                buttonBack.IsEnabled = true;
                buttonNext.IsEnabled = true;
                return;
            }
            BeldaTec.Variables.dialogAction = "Back";
            DialogResult = true;
            Close();
        }

        private void ButtonSaveNext_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            if (ValidateJob() == false)
            {
                return;
            }
            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;
            if (SaveJob() == false)
            {
                buttonBack.IsEnabled = true;
                buttonNext.IsEnabled = true;
                return;
            }
            // Replaces the save message that SaveJob put in dialogMessage, so the caller reports
            // the disabled state instead.
            if (radioDisabledYes.IsChecked == true)
            {
                BeldaTec.Variables.dialogMessage = "The workflow is disabled";
            }
            BeldaTec.Variables.dialogAction = "Next";
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only positive ids are tidied up; unsaved (negative) and zero ids skip the call, and
            // its out result is discarded.
            if (inWorkflowId > 0)
            {
                UserAutomationWorkflowReadWrite userAutomationWorkflowReadWrite = new UserAutomationWorkflowReadWrite();
                userAutomationWorkflowReadWrite.TidyUp(inWorkflowId, out _);
            }
            BeldaTec.Variables.dialogMessage = "Workflow status editing cancelled";
            DialogResult = false;
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions dlg = new Instructions(this, "rentetor-edit-status");
            dlg.Show();
        }

        // =============================================================================
        /// <summary>
        /// Save function
        /// </summary>
        private bool SaveJob()
        {
            bool result;
            // When nothing differs from Variables.dialogWorkflow, no write happens: dialogUpdated
            // stays unset, dialogMessage is not changed, and the call counts as a success.
            if (EditCompareWorkflows.Compare(Variables.dialogWorkflow, newWorkflow) == true)
            {
                return true;
            }
            // Every write stores the workflow as a draft and marks the dialog as updated, even if
            // the write then fails.
            newWorkflow.DraftInd = true;
            Variables.dialogUpdated = true;
            string message;
            UserAutomationWorkflowReadWrite userAutomationWorkflowReadWrite = new UserAutomationWorkflowReadWrite();
            if (inWorkflowId < 0)
            {
                result = userAutomationWorkflowReadWrite.Insert(newWorkflow, ref inWorkflowId, out message, 0);
            }
            else
            {
                result = userAutomationWorkflowReadWrite.Update(newWorkflow, out message);
            }
            // Shown with the default error styling whether the write succeeded or not.
            ShowMessage(message);
            if (result == true)
            {
                BeldaTec.Variables.dialogMessage = message;
                // Copies the id that Insert set into the model, so a later SaveJob with a
                // non-negative id takes the Update branch.
                newWorkflow.WorkflowId = inWorkflowId;
                // The stored clone becomes the new comparison base, so saving again without
                // changes writes nothing.
                Variables.dialogWorkflow = (UserAutomationWorkflowModel)newWorkflow.Clone();
            }
            return result;
        }

        // =============================================================================
        private void PopulateScreen()
        {
            labelWorkflowName.Content = newWorkflow.WorkflowName;
            if (newWorkflow.ConcurrentRunInd == true)
            {
                radioConcurrentYes.IsChecked = true;
            }
            else
            {
                radioConcurrentNo.IsChecked = true;
            }
            if (newWorkflow.MissedRunCatchUpInd == false)
            {
                radioMissedIgnore.IsChecked = true;
            }
            else
            {
                radioMissedCatchUp.IsChecked = true;
            }
            if (newWorkflow.FailSuspendInd == true)
            {
                radioIfFailedStop.IsChecked = true;
            }
            else
            {
                radioIfFailedIgnore.IsChecked = true;
            }
            if (newWorkflow.DisabledInd== true)
            {
                radioDisabledYes.IsChecked = true;
            }
            else
            {
                radioDisabledNo.IsChecked = true;
            }
            if (newWorkflow.CompletedInd == true)
            {
                radioCompletedYes.IsChecked = true;
            }
            else
            {
                radioCompletedNo.IsChecked = true;
            }
            if (newWorkflow.SuspendedInd == true)
            {
                radioSuspendedYes.IsChecked = true;
            }
            else
            {
                radioSuspendedNo.IsChecked = true;
            }
            if (newWorkflow.BuildFailedInd == true)
            {
                radioBuildFailedYes.IsChecked = true;
            }
            else
            {
                radioBuildFailedNo.IsChecked = true;
            }
            // TotalHours includes whole days, so 1 day 2 h 30 m shows as 26 in the hours box and
            // 30 in the minutes box.
            int num = (int)newWorkflow.OverrunWarningAfter.TotalHours;
            // A zero part leaves its box as it was, so the field stays blank unless something else
            // filled it.
            if (num >0)
            {
                textRunOnWarningHH.Text = num.ToString();
            }
            num = newWorkflow.OverrunWarningAfter.Minutes;
            if (num > 0)
            {
                textRunOnWarningMM.Text = num.ToString();
            }
            num = (int)newWorkflow.OverrunTerminateAfter.TotalHours;
            if (num > 0)
            {
                textRunOnTerminateHH.Text = num.ToString();
            }
            num = newWorkflow.OverrunTerminateAfter.Minutes;
            if (num > 0)
            {
                textRunOnTerminateMM.Text = num.ToString();
            }
        }

        // =============================================================================
        private bool ValidateJob()
        {
            int numHH;
            int numMM;

            // =======================================================================
            if (radioConcurrentYes.IsChecked == true)
            {
                newWorkflow.ConcurrentRunInd = true;
            }
            else
            {
                newWorkflow.ConcurrentRunInd = false;
            }

            // =======================================================================
            newWorkflow.FailIgnoreInd = false;
            newWorkflow.FailSuspendInd = false;
            if (radioIfFailedIgnore.IsChecked == true)
            {
                newWorkflow.FailIgnoreInd = true;
            }
            if (radioIfFailedStop.IsChecked == true)
            {
                newWorkflow.FailSuspendInd = true;
            }

            // =======================================================================
            newWorkflow.MissedIgnoreInd = false;
            newWorkflow.MissedRunCatchUpInd = false;
            if (radioMissedIgnore.IsChecked == true)
            {
                newWorkflow.MissedIgnoreInd = true;
            }
            if (radioMissedCatchUp.IsChecked == true)
            {
                newWorkflow.MissedRunCatchUpInd = true;
            }

            // =======================================================================
            if (radioDisabledYes.IsChecked == true)
            {
                newWorkflow.DisabledInd = true;
            }
            else
            {
                newWorkflow.DisabledInd = false;
            }

            // =======================================================================
            if (radioCompletedYes.IsChecked == true)
            {
                newWorkflow.CompletedInd = true;
            }
            else
            {
                newWorkflow.CompletedInd = false;
            }

            // =======================================================================
            if (radioSuspendedYes.IsChecked == true)
            {
                newWorkflow.SuspendedInd = true;
            }
            else
            {
                newWorkflow.SuspendedInd = false;
            }

            // =======================================================================
            if (radioBuildFailedYes.IsChecked == true)
            {
                newWorkflow.BuildFailedInd = true;
            }
            else
            {
                newWorkflow.BuildFailedInd = false;
            }

            // The trimmed text is written back, so the boxes show exactly what was parsed.
            textRunOnWarningHH.Text = textRunOnWarningHH.Text.Trim();
            textRunOnWarningMM.Text = textRunOnWarningMM.Text.Trim();
            textRunOnTerminateHH.Text = textRunOnTerminateHH.Text.Trim();
            textRunOnTerminateMM.Text = textRunOnTerminateMM.Text.Trim();
            // An empty box counts as 0. Hours must be a non-negative integer with no upper limit,
            // and minutes must be 0 to 59.
            if (textRunOnWarningHH.Text == "")
            {
                numHH = 0;
            }
            else if (int.TryParse(textRunOnWarningHH.Text, out numHH) == false || numHH < 0)
            {
                ShowMessage(msgWarn);
                return false;
            }
            if (textRunOnWarningMM.Text == "")
            {
                numMM = 0;
            }
            else if (int.TryParse(textRunOnWarningMM.Text, out numMM) == false || numMM < 0 || numMM > 59)
            {
                ShowMessage(msgWarn);
                return false;
            }
            // With days set to 0, hours above 23 roll over into days, so 26 and 30 give
            // 1.02:30:00. The flags and this value stay in newWorkflow even if the terminate check
            // below fails.
            newWorkflow.OverrunWarningAfter = new TimeSpan(0, numHH, numMM, 0, 0);

            // Reuses numHH and numMM; each branch either assigns them or returns, so no warning
            // value can leak through.
            if (textRunOnTerminateHH.Text == "")
            {
                numHH = 0;
            }
            else if (int.TryParse(textRunOnTerminateHH.Text, out numHH) == false || numHH < 0)
            {
                ShowMessage(msgTerminate);
                return false;
            }
            if (textRunOnTerminateMM.Text == "")
            {
                numMM = 0;
            }
            else if (int.TryParse(textRunOnTerminateMM.Text, out numMM) == false || numMM < 0 || numMM > 59)
            {
                ShowMessage(msgTerminate);
                return false;
            }
            newWorkflow.OverrunTerminateAfter = new TimeSpan(0, numHH, numMM, 0, 0);
            return true;
        }

        // =============================================================================
        private void ShowMessage(string message, bool error = true)
        {
            // Passing false gives the CadetBlue style; the default true gives Firebrick. A message
            // that is empty after trimming hides the label.
            labelStatusMsg.Content = "";
            if (error == false)
            {
                labelStatusMsg.Background = System.Windows.Media.Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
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
