/*
 * Lets the user edit an automation task's emailed report: its names, the message subject and body,
 * the attached report files, and which contacts get the notification. The constructor works on a
 * copy of the task, and the caller's object is never written to. Window_Rendered loads the task's
 * contacts and the start task's main contacts, makes a working copy of the task's contacts and
 * fills the controls. Double-clicks toggle selection on that copy, and PopulateScreen redraws the
 * list through the show filter and search text. Save validates, writes the task only when it is
 * new or differs from Variables.dialogTask, then either deletes the task's notify rows or inserts
 * only the selection changes.
 */
using BeldaTec;
using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MelleVan
{
    /// <summary>
    /// Interaction logic for EditTaskReportDialog.xaml
    /// </summary>
    public partial class EditTaskReportDialog : WindowBase
    {
        private Window inParent;
        /// <summary>
        /// Task id whose contacts are read into defaultContacts and shown, read-only, when the main
        /// contacts option is chosen.
        /// </summary>
        private int inStartTaskId;

        private const string myClass = "EditTaskReportDialog";

        private string saveTraceLocale;

        /// <summary>
        /// Working copy of the task. Save copies the controls into it, and it is what gets inserted
        /// or updated.
        /// </summary>
        private UserAutomationTaskModel newTask = new UserAutomationTaskModel();

        /// <summary>
        /// Contacts exactly as read. SaveContacts compares them index by index with newContacts, so
        /// both lists must keep the same length and order.
        /// </summary>
        private List<UserAutomationContactDisplay> oldContacts = new List<UserAutomationContactDisplay>();
        /// <summary>
        /// Clones of oldContacts, in the same order. Only these have Selected toggled, which keeps
        /// the read state in oldContacts for change detection.
        /// </summary>
        private List<UserAutomationContactDisplay> newContacts = new List<UserAutomationContactDisplay>();
        /// <summary>
        /// Main contacts of the start task. They are only displayed and are never toggled or saved
        /// here.
        /// </summary>
        private List<UserAutomationContactDisplay> defaultContacts = new List<UserAutomationContactDisplay>();

        /// <summary>
        /// While false, the radio Checked handlers do nothing and PopulateScreen copies the names
        /// and report files from newTask into the controls.
        /// </summary>
        private bool started = false; // takes care of an odd start order of combobox/textboxes
        private const string msgSaveFailed = "Saving of notification failed";

        public EditTaskReportDialog(Window parent, UserAutomationTaskModel task, string workflowName, int startTaskId)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;

            inParent = parent;
            inStartTaskId = startTaskId;
            // Edits go to this copy, so cancelling leaves the caller's task untouched.
            newTask = (UserAutomationTaskModel)task.Clone();
            // Gives the copy a list of its own, so clearing and refilling ReportFiles in Save
            // leaves task.ReportFiles as it was.
            newTask.ReportFiles = new List<string>(task.ReportFiles); // deep clone here
            labelWorkflowName.Content = workflowName;

            // An empty message hides the status label.
            ShowMessage("", true);
        }

        // base class override must have this name
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }

        private void Window_Rendered(object sender, EventArgs e)
        {
            UserAutomationContactReadWrite contactReadWrite = new UserAutomationContactReadWrite();

            // If either read fails, Save is disabled and the form stays unfilled, so nothing
            // half-loaded can be written.
            if (!contactReadWrite.ReadOuter(newTask.WorkflowId, newTask.TaskId, ref oldContacts))
            {
                ShowMessage("Could not list the contacts", true);
                buttonSave.IsEnabled = false;
                return;
            }

            if (!contactReadWrite.ReadOuter(newTask.WorkflowId, inStartTaskId, ref defaultContacts))
            {
                ShowMessage("Could not list the main (default) contacts", true);
                buttonSave.IsEnabled = false;
                return;
            }

            // Cloning each contact means toggles change only newContacts, which is how
            // SaveContacts later sees what changed.
            for (int i = 0; i < oldContacts.Count; i++)
            {
                newContacts.Add((UserAutomationContactDisplay)oldContacts[i].Clone());
            }

            textSubject.Text = newTask.MessageSubject;
            textMessage.Text = newTask.MessageBody;

            if (newTask.UseDefaultContactsInd)
            {
                // Setting these raises RadioUseMain_Checked, but that handler returns while
                // started is false. That is why ReviewUseMainContacts is called directly below.
                radioUseMainYes.IsChecked = true;
            }
            else
            {
                radioUseMainNo.IsChecked = true;
            }

            // Runs with started still false, so this first PopulateScreen also loads the names and
            // report files.
            ReviewUseMainContacts();

            if (newContacts.Count == 0)
            {
                ShowMessage("There are no contacts to be selected. You may add contacts from the Home page.", true);
            }
            else
            {
                ShowMessage("Double-click on a contact to select or unselect it", true);
            }

            textTaskName.Focus();
            // Set last, so the radio handlers and PopulateScreen switch to their normal behaviour
            // only after the first fill.
            started = true;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // Save shows its own error text. The dialog closes with DialogResult true only when
            // every write succeeded.
            if (!Save())
            {
                return;
            }

            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Left for the caller to display. Nothing is written on cancel.
            BeldaTec.Variables.dialogMessage = "Notification editing cancelled";
            DialogResult = false;
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions popup = new Instructions(this, "rentetor-edit-report");
            popup.Show();
        }

        private void TextTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // Normalizes the typed name. A blank short name then takes the full name; the next
            // handler does the reverse.
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());

            if (textTaskShortName.Text == "")
            {
                textTaskShortName.Text = textTaskName.Text;
            }
        }

        private void TextTaskShortName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());

            if (textTaskName.Text == "")
            {
                textTaskName.Text = textTaskShortName.Text;
            }
        }

        private void ButtonRemoveFile_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // SelectedIndex is -1 when nothing is chosen, so this guards RemoveAt.
            if (comboBoxFileName.SelectedIndex < 0 || comboBoxFileName.Items.Count == 0)
            {
                return;
            }

            comboBoxFileName.Items.RemoveAt(comboBoxFileName.SelectedIndex);

            if (comboBoxFileName.Items.Count == 0)
            {
                buttonRemoveFile.IsEnabled = false;
            }
        }

        private void ButtonAddFile_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // Uses the WinForms dialog because it supports Multiselect.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt|Excel Files (*.xlsx)|*.xls;*.xlsx;*.xlsm|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 4 picks the fourth pair, "All files".
            openFileDialog.FilterIndex = 4;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;

            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Each chosen path is appended as is. Only Save copies the list into
            // newTask.ReportFiles.
            foreach (string fileName in openFileDialog.FileNames)
            {
                comboBoxFileName.Items.Add(fileName);
            }
            buttonRemoveFile.IsEnabled = true;
        }

        private void GridSelection_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowMessage("", true);

            // The index belongs to the filtered list on screen, not to newContacts. So after this
            // guard, the contact is found by ContactId.
            if (contactSelections.SelectedIndex < 0 || contactSelections.SelectedIndex >= newContacts.Count)
            {
                return;
            }

            int contactId = ((UserAutomationContactDisplay)contactSelections.SelectedItem).ContactId;

            int i;
            // Example: the filter shows only selected contacts, and newContacts has five with the
            // 2nd and 4th selected. Double-clicking the second row gives index 1, whose id matches
            // at i = 3.
            for (i = 0; i < newContacts.Count; i++)
            {
                if (newContacts[i].ContactId == contactId)
                {
                    break;
                }
            }

            if (i >= newContacts.Count)
            {
                return;
            }

            // Flips the working copy only. The database changes on Save, when this differs from
            // the matching entry in oldContacts.
            if (newContacts[i].Selected) // toggle it
            {
                newContacts[i].Selected = false;
            }
            else
            {
                newContacts[i].Selected = true;
            }

            // Redraws, so under "show selected" a contact just unselected drops out of the list.
            PopulateScreen();
        }

        private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // Suppresses the redraw that RadioShow_Checked would run when radioShowAll is set
            // below.
            started = false;

            for (int i = 0; i < newContacts.Count; i++)
            {
                newContacts[i].Selected = false;
            }
            radioShowAll.IsChecked = true;

            textSearch.Text = "";
            // Clears the report files as well. Because started is true again before
            // PopulateScreen, they are not reloaded from newTask.
            comboBoxFileName.Items.Clear();
            started = true;
            PopulateScreen();
            textSearch.Focus();
        }

        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the search text, like the Search button does.
            if (e.Key == Key.Return)
            {
                PopulateScreen();
                textSearch.Focus();
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateScreen();
            textSearch.Focus();
        }

        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateScreen();
            textSearch.Focus();
        }

        private void RadioShow_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores the Checked events raised while the form is being filled.
            if (!started)
            {
                return;
            }

            PopulateScreen();
        }

        private void RadioUseMain_Checked(object sender, RoutedEventArgs e)
        {
            if (!started)
            {
                return;
            }

            ReviewUseMainContacts();
        }

        private void ReviewUseMainContacts()
        {
            // With main contacts in use, the list shows defaultContacts read-only, so searching
            // and selecting are switched off. The search text is emptied too.
            if (radioUseMainYes.IsChecked == true)
            {
                buttonSearch.IsEnabled = false;
                textSearch.Text = "";
                textSearch.IsEnabled = false;
                buttonSearchClear.IsEnabled = false;
                contactSelections.IsEnabled = false;
                ShowMessage("", true);
            }
            else
            {
                buttonSearch.IsEnabled = true;
                textSearch.IsEnabled = true;
                buttonSearchClear.IsEnabled = true;
                contactSelections.IsEnabled = true;
                // Shown as a hint when the task uses its own contacts.
                ShowMessage("If not recipient is found, the notification will default to the job's main contacts", true);
            }

            PopulateScreen();
        }

        private void PopulateScreen()
        {
            // Only on the fill before started is true. The Contains check stops a second early
            // call from adding the same file twice.
            if (!started)
            {
                textTaskShortName.Text = newTask.TaskShortName;
                textTaskName.Text = newTask.TaskName;

                foreach (string s in newTask.ReportFiles)
                {
                    if (s != "" && !comboBoxFileName.Items.Contains(s))
                    {
                        comboBoxFileName.Items.Add(s);
                    }
                }
            }

            // The list is always rebuilt from scratch from one of the two source lists.
            contactSelections.Items.Clear();

            if (radioUseMainYes.IsChecked == true)
            {
                PopulateDefaultScreen();
                return;
            }

            PopulateUserScreen();
        }

        private void PopulateDefaultScreen()
        {
            foreach (UserAutomationContactDisplay m in defaultContacts)
            {
                // Applies the show-selected and show-not-selected filters. With "show all"
                // checked, neither skip fires.
                if (radioShowSelected.IsChecked == true && m.Selected == false)
                {
                    continue;
                }

                if (radioShowNotSelected.IsChecked == true && m.Selected == true)
                {
                    continue;
                }

                contactSelections.Items.Add(m);
            }
        }

        /// <summary>
        /// Adds entries from newContacts itself rather than copies, so the double-click toggle and
        /// the display refer to the same objects.
        /// </summary>
        private void PopulateUserScreen()
        {
            string searchText = textSearch.Text.Trim();
            // Lower-casing both sides makes the match case-insensitive.
            searchText = searchText.ToLower();

            foreach (UserAutomationContactDisplay m in newContacts)
            {
                if (radioShowSelected.IsChecked == true && m.Selected == false)
                {
                    continue;
                }

                if (radioShowNotSelected.IsChecked == true && m.Selected == true)
                {
                    continue;
                }

                if (searchText != "")
                {
                    // Substring match over the name, email and phone joined by spaces. Example:
                    // "smith" matches a ContactName of "Jo Smith" whatever its email.
                    if ((m.ContactName + " " + m.EmailAddress + " " + m.MobilePhone).ToLower().IndexOf(searchText) < 0)
                    {
                        continue;
                    }
                }

                contactSelections.Items.Add(m);
            }
        }

        private bool Save()
        {
            // Normalizes both boxes again, since a name may never have lost focus before Save was
            // pressed.
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());
            newTask.TaskName = textTaskName.Text;
            newTask.TaskShortName = textTaskShortName.Text;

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

            // Trims the subject and writes the result back to both the text box and the task.
            newTask.MessageSubject = textSubject.Text = textSubject.Text.Trim();
            newTask.MessageBody = textMessage.Text = textMessage.Text.Trim();

            if (radioUseMainYes.IsChecked == true)
            {
                newTask.UseDefaultContactsInd = true;
            }
            else
            {
                newTask.UseDefaultContactsInd = false;
            }

            if (newTask.MessageSubject == "")
            {
                ShowMessage("Message subject is required for emailed reports", true);
                return false;
            }
            if (newTask.MessageBody == "")
            {
                ShowMessage("Message content (body) is required for emailed reports", true);
                return false;
            }

            // Rebuilt from the combo box, skipping empty entries, so removed files drop out of the
            // saved task.
            newTask.ReportFiles.Clear();
            foreach (string s in comboBoxFileName.Items)
            {
                if (s != "")
                {
                    newTask.ReportFiles.Add(s);
                }
            }

            if (comboBoxFileName.Items.Count == 0)
            {
                buttonRemoveFile.IsEnabled = false;
            }
            else
            {
                buttonRemoveFile.IsEnabled = true;
            }

            // Variables.dialogTask is the last saved copy. An unchanged existing task skips the
            // write, while a new one (TaskId < 0) is always inserted.
            if (newTask.TaskId < 0 || !EditCompareTasks.Compare(Variables.dialogTask, newTask))
            {
                // The task is written before the contacts because an insert sets the TaskId that
                // the contact rows use. After a failed write Save stays disabled, and only Cancel
                // is left.
                if (!SaveTask())
                {
                    buttonSave.IsEnabled = false;
                    return false;
                }
            }

            // With main contacts in use, the task's own notify rows are deleted. Otherwise only
            // the changed selections are sent.
            if (newTask.UseDefaultContactsInd)
            {
                if (!DeleteContacts())
                {
                    buttonSave.IsEnabled = false;
                    return false;
                }
                return true;
            }

            if (!SaveContacts())
            {
                buttonSave.IsEnabled = false;
                return false;
            }

            return true;
        }

        private bool SaveTask()
        {
            // Repeats the caller's check, so the method writes nothing when it has nothing to
            // write.
            if (newTask.TaskId >= 0 && EditCompareTasks.Compare(Variables.dialogTask, newTask))
            {
                return true;
            }

            // Set before the write, so it stays true even when the write fails.
            Variables.dialogUpdated = true;

            bool ok;
            string message;

            // Insert fills taskId through the ref argument. Update leaves it at the task's current
            // id.
            int taskId = newTask.TaskId;
            UserAutomationTaskReadWrite taskReadWrite = new UserAutomationTaskReadWrite();
            if (newTask.TaskId < 0)
            {
                ok = taskReadWrite.Insert(newTask, ref taskId, out message);
            }
            else
            {
                ok = taskReadWrite.Update(newTask, out message);
            }
            // The result text is shown with the same red background in both cases.
            ShowMessage(message, true);

            if (!ok)
            {
                return false;
            }

            BeldaTec.Variables.dialogMessage = message;
            // Carries the new id into newTask so DeleteContacts and SaveContacts use it.
            newTask.TaskId = taskId;
            // Becomes the new baseline for Compare, so a repeat Save with no edits skips the task
            // write.
            Variables.dialogTask = (UserAutomationTaskModel)newTask.Clone();
            Variables.dialogTask.ReportFiles = new List<string>(newTask.ReportFiles); // deep clone

            return true;
        }

        private bool DeleteContacts()
        {
            // Kept outside the try blocks so the log entry can include whatever command text was
            // set. It is still empty if opening fails.
            string query = "";

            using (System.Data.SqlClient.SqlConnection myConnection = new System.Data.SqlClient.SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                try
                {
                    myConnection.Open();
                }
                catch (Exception e)
                {
                    ShowMessage(msgSaveFailed, true);
                    LogMessage.Log(new LogMessageModel() { Location = myClass, Message = e.Message, SilentInd = true, Query = query });
                    return false;
                }
                System.Data.SqlClient.SqlCommand myCommand = myConnection.CreateCommand();
                // A single DELETE within one transaction. The catch rolls it back, so a failure
                // leaves the rows as they were.
                System.Data.SqlClient.SqlTransaction myTrans = myConnection.BeginTransaction("DEleteNotifications");
                myCommand.Connection = myConnection;
                myCommand.Transaction = myTrans;

                try
                {
                    // Removes every notify row for this company, workflow and task.
                    myCommand.CommandText = ""
                        + "DELETE FROM [dbo].[UserAutomationNotify]"
                        + " WHERE [CompanyId] = @CompanyId"
                        + " AND [WorkflowId] = @WorkflowId"
                        + " AND [TaskId] = @TaskId; ";
                    query = myCommand.CommandText;
                    myCommand.Parameters.Clear();
                    myCommand.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    myCommand.Parameters.AddWithValue("@WorkflowId", newTask.WorkflowId);
                    myCommand.Parameters.AddWithValue("@TaskId", newTask.TaskId);
                    myCommand.ExecuteNonQuery();

                    myTrans.Commit();
                    myConnection.Close();
                    return true;
                }
                catch (Exception e)
                {
                    myTrans.Rollback();
                    myConnection.Close();
                    ShowMessage(msgSaveFailed, true);
                    LogMessage.Log(new LogMessageModel() { Location = myClass, Message = e.Message, SilentInd = true, Query = query });
                    return false;
                }
            }
        }

        private bool SaveContacts()
        {
            string message = "";

            // newContacts was built by cloning oldContacts in order. Different counts, or a
            // different id at any index, mean the lists no longer line up, and the save is
            // refused.
            if (newContacts.Count != oldContacts.Count)
            {
                ShowMessage(msgSaveFailed, true);
                LogMessage.Log(new LogMessageModel() { Location = myClass, Message = "New/Old list count assertion failed", SilentInd = true });
                return false;
            }

            // No contacts means nothing to compare or write.
            if (newContacts.Count == 0)
            {
                return true;
            }

            // ok toward the assert, make sure the id's are the same
            for (int i = 0; i < newContacts.Count; i++)
            {
                if (newContacts[i].ContactId != oldContacts[i].ContactId)
                {
                    ShowMessage(msgSaveFailed, true);
                    LogMessage.Log(new LogMessageModel() { Location = myClass, Message = "New/Old contact assertion failed", SilentInd = true });
                    return false;
                }
            }

            List<UserAutomationNotifyModel> worklist = new List<UserAutomationNotifyModel>();

            // Only contacts whose selection flipped go to the work list. Example: old [A on, B
            // off, C on] and new [A on, B on, C off] give B with Selected true and C with Selected
            // false.
            for (int i = 0; i < newContacts.Count; i++)
            {
                if (newContacts[i].Selected != oldContacts[i].Selected) // changes made
                {
                    UserAutomationNotifyModel w = new UserAutomationNotifyModel();
                    w.CompanyId = MMLibM.Variables.companyId;
                    // Takes the NotifyId from the contact as read.
                    w.NotifyId = newContacts[i].NotifyId;
                    w.ContactId = newContacts[i].ContactId;
                    w.WorkflowId = newTask.WorkflowId;
                    w.TaskId = newTask.TaskId;
                    w.CreateId = MMLibM.Variables.userId;
                    w.UpdateId = MMLibM.Variables.userId;

                    // Since the two flags differ here, this amounts to taking the new flag.
                    if (newContacts[i].Selected && !oldContacts[i].Selected)
                    {
                        w.Selected = true;
                    }
                    else
                    {
                        w.Selected = false;
                    }

                    worklist.Add(w);
                }
            }

            // Unchanged selections mean no call to the notify writer.
            if (worklist.Count == 0)
            {
                return true;
            }

            UserAutomationNotifyReadWrite notifyReadWrite = new UserAutomationNotifyReadWrite();
            // The whole work list goes in one call. Its returned message is shown whether the call
            // succeeds or fails.
            if (!notifyReadWrite.Insert(ref worklist, out message))
            {
                ShowMessage(message, true);
                return false;
            }

            ShowMessage(message, true);
            return true;
        }

        private void ShowMessage(string message, bool error = true)
        {
            // The label is cleared before its colour changes. CadetBlue marks information and
            // Firebrick errors, and error defaults to true.
            labelStatusMsg.Content = "";
            if (!error)
            {
                labelStatusMsg.Background = Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }
            message = message.Trim();
            // A message that is empty after trimming hides the label, which is how calls with ""
            // clear the status line.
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
