/*
 * Lets the user edit the name and short name of one automation task that belongs to a pause step
 * of a workflow, working on a clone so the caller's task is untouched until a save succeeds. The
 * constructor copies the task and fills the two text boxes, and the focus handlers tidy the names
 * as the user types. Save stores the edited task through the task read/write class, by insert or
 * by update. On success it shares the result with the opening window through shared Variables
 * fields: dialogMessage, dialogUpdated and dialogTask.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BeldaTec;
using MMLibD;
using MMLibM;

namespace MelleVan
{
    /// <summary>
    /// Interaction logic for EditTaskPauseDialog.xaml
    /// </summary>
    public partial class EditTaskPauseDialog : WindowBase
    {
        /// <summary>
        /// Working copy that the text boxes are read into; it is written to the data store only by
        /// Save.
        /// </summary>
        private UserAutomationTaskModel newTask = new UserAutomationTaskModel();
        private Window inParent;
        private const string myClass = "EditTaskPauseDialog";
        private string saveTraceLocale;
        private bool started = false;

        public EditTaskPauseDialog(Window parent, UserAutomationTaskModel task, string workflowName)
        {
            InitializeComponent();

            // set location and trace
            MMLibM.Variables.traceLocale = myClass;
            // Holds the trace locale just set above.
            saveTraceLocale = MMLibM.Variables.traceLocale;

            // save input
            inParent = parent;
            // Edits go to a clone. The copy is given its own ReportFiles list instance, so list
            // changes made here do not reach the caller's task.
            newTask = (UserAutomationTaskModel)task.Clone();
            newTask.ReportFiles = new List<string>(task.ReportFiles);
            labelWorkflowName.Content = workflowName;

            // display the data
            PopulateScreen();

            // clear the message and focus
            ShowMessage("", true);
            // Marks construction as finished.
            textTaskName.Focus();
            started = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set at load time so the dialog does not add its own taskbar button.
            ShowInTaskbar = false;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier message first. If Save fails, its own message stays on screen and
            // the dialog stays open.
            ShowMessage("", true);

            // save configuration
            if (!Save()) return;

            // close
            DialogResult = true;
            // DialogResult is true both when the task was saved and when Save found nothing
            // changed.
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // message
            BeldaTec.Variables.dialogMessage = "Pause conditions editing cancelled"; 

            // close
            DialogResult = false;
            // Sets a shared message, presumably for the opening window to show, and returns false
            // so the caller knows nothing was saved.
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions instWindow = new Instructions(this, "rentetor-edit-pause");
            instWindow.Show();
        }

        private void TextTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Tidies the name as soon as the user leaves the box. An empty short name is filled
            // from the name, so typing only one of them satisfies both required checks in Save.
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());
            if (textTaskShortName.Text == "") { textTaskShortName.Text = textTaskName.Text; }
        }

        private void TextTaskShortName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());
            // Mirror of the name rule: an empty name is filled from the short name.
            if (textTaskName.Text == "") { textTaskName.Text = textTaskShortName.Text; }
        }

        private void PopulateScreen()
        {
            textTaskShortName.Text = newTask.TaskShortName;
            textTaskName.Text = newTask.TaskName;
        }

        private bool Save()
        {
            // Copies the tidied screen values into the working copy first, so the comparison below
            // sees what the user typed.
            newTask.TaskName = Stringing.PrepNameString(textTaskName.Text.Trim());
            newTask.TaskShortName = Stringing.PrepNameString(textTaskShortName.Text.Trim());

            // any changes?
            if (newTask.TaskId >= 0 && EditCompareTasks.Compare(Variables.dialogTask, newTask))
            {
                // no, do nothing
                return true;
            }

            // tell parent there was an update
            Variables.dialogUpdated = true;

            // condition the data
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());

            // save screen to class
            newTask.TaskName = textTaskName.Text;
            newTask.TaskShortName = textTaskShortName.Text;
            
            // editscheck
            if (newTask.TaskName == "")
            {
                ShowMessage("Task name is required", true);
                return false;
            }
            if (newTask.TaskShortName == "")
            {
                ShowMessage("Task short name is required", true);
                return false;
            }

            // save it
            int TaskId = newTask.TaskId;    // saved for insert
            string outputMessage;
            UserAutomationTaskReadWrite taskRW = new UserAutomationTaskReadWrite();
            bool worked;
            if (newTask.TaskId < 0)
            {
                worked = taskRW.Insert(newTask, ref TaskId, out outputMessage);
            }
            else
            {
                // A negative TaskId marks a new task. Insert hands back the new id through TaskId,
                // while an existing task keeps its id and is updated in place.
                worked = taskRW.Update(newTask, out outputMessage);
            }
            // The output message is shown with the error colour whether the save worked or not.
            ShowMessage(outputMessage, true);  // show errors directly on screen
            if (worked) // replace values in class
            {
                // save the message to show on the details window
                BeldaTec.Variables.dialogMessage = outputMessage;

                // change task id back to the id of the inserted task (for inserts)
                newTask.TaskId = TaskId;

                // save the updated task details
                Variables.dialogTask = (UserAutomationTaskModel)newTask.Clone();
                // The stored task is a further clone with its own ReportFiles list, so later edits
                // to newTask do not change what the caller reads.
                Variables.dialogTask.ReportFiles = new List<string>(newTask.ReportFiles);
            }
            return worked;
        }

        private void ShowMessage(string message, bool error = true)
        {
            // Red for errors, blue otherwise. A message that is empty after trimming hides the
            // label, which is how callers clear it with "".
            labelStatusMsg.Content = "";
            // handle error conditions
            if (!error)
            {
                labelStatusMsg.Background = Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }

            // show any message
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
