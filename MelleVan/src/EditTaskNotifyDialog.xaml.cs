/*
 * Lets the user edit how one automation task notifies people: its names, message subject and body,
 * the text, email and sound channels, and which contacts receive it. Edits go into a working copy,
 * newTask. The sound list and two contact lists (the task's own and the start task's) load once
 * the window has rendered, and the started flag makes the control event handlers do nothing until
 * then. PopulateScreen rebuilds the contact grid from one of the two lists, chosen by the use-main
 * radio, then filtered by the show radios and the search text. Save checks the inputs and writes
 * the task first, so a new task gets its id. It then either deletes the task's notify rows or
 * inserts rows only for contacts whose selection changed.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using MMLibD;
using MMLibM;
using BeldaTec;

namespace MelleVan
{
    /// <summary>
    /// Edit the notification settings of an automation task
    /// <para>Constructor: EditTaskNotifyDialog(window, UserAutomationTaskModel, workflowName, startTaskId)</para>
    /// </summary>
    public partial class EditTaskNotifyDialog : WindowBase
    {
        private Window inParent;
        /// <summary>
        /// Working copy edited by the dialog. The constructor replaces it with a clone of the
        /// caller's task, and SaveTask updates its TaskId after a first insert.
        /// </summary>
        private UserAutomationTaskModel newTask = new UserAutomationTaskModel();
        /// <summary>
        /// Task whose contacts serve as the main (default) list; -1 until the constructor stores
        /// the caller's value.
        /// </summary>
        private int inStartTaskId = -1;
        /// <summary>
        /// Contacts as read for this task. SaveContacts compares each entry with the entry at the
        /// same index in newContacts to find changes.
        /// </summary>
        private List<UserAutomationContactDisplay> oldContacts = new List<UserAutomationContactDisplay>();
        /// <summary>
        /// Clones of oldContacts in the same order, whose Selected flags the grid double-click
        /// toggles. When the user's own list is chosen, the grid shows these same objects.
        /// </summary>
        private List<UserAutomationContactDisplay> newContacts = new List<UserAutomationContactDisplay>();
        /// <summary>
        /// Contacts of the start task, shown in a disabled grid when the main contacts are in use.
        /// </summary>
        private List<UserAutomationContactDisplay> defaultContacts = new List<UserAutomationContactDisplay>();
        /// <summary>
        /// Sounds in the same order as the comboBoxBeep items, so a combo index is also an index
        /// into this list.
        /// </summary>
        private List<RefSoundModel> soundList = new List<RefSoundModel>();

        private const string myClass = "EditTaskNotifyDialog";
        private string saveTraceLocale = "";
        /// <summary>
        /// False until Window_Rendered has loaded everything. While false, the radio and check box
        /// handlers return at once, and PopulateScreen refills the name boxes from newTask.
        /// </summary>
        private bool started = false;

        // messages
        private const string msgSaveFailed = "Saving of notification failed";

        /// <summary>
        ///	Constructor
        /// </summary>
        /// <param name="parent">Parent window</param>
        /// <param name="task">Automation task</param>
        /// <param name="workflowName">Workflow name</param>
        /// <param name="startTaskId">Start task id</param>
        public EditTaskNotifyDialog(Window parent, UserAutomationTaskModel task, string workflowName, int startTaskId)
        {
            InitializeComponent();

            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;

            inParent = parent;
            inStartTaskId = startTaskId;

            // ReportFiles gets a new list after cloning, so adding or removing entries on
            // newTask's list leaves the caller's task list unchanged.
            newTask = (UserAutomationTaskModel)task.Clone();
            newTask.ReportFiles = new List<string>(task.ReportFiles);

            labelWorkflowName.Content = workflowName;

            // An empty message hides the status label.
            ShowMessage("", true);
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }
        /// <summary>
        /// Loads data in order: sounds, check boxes, the sound combo, both contact lists, then the
        /// text fields. started is set only at the end, so Checked events raised by setting
        /// controls here are ignored.
        /// </summary>
        private void Window_Rendered(object sender, System.EventArgs e)
        {
            // get the sound list
            //
            new SoundDBFunctions().Read(ref soundList);
            // Items are added in list order, keeping combo indexes aligned with soundList. For
            // example, sounds with ids 5 and 9 land at indexes 0 and 1, so a task SoundId of 9
            // selects index 1 below.
            foreach (RefSoundModel sound in soundList)
                comboBoxBeep.Items.Add(sound.SoundName);

            // see if sounds were checked
            //
            if (newTask.NotifyByTextInd)
                checkBoxText.IsChecked = true;
            if (newTask.NotifyByEmailInd)
                checkBoxEmail.IsChecked = true;
            if (newTask.NotifyBySoundInd)
            {
                checkBoxBeep.IsChecked = true;
                // If no sound matches the task's SoundId the combo stays unselected, and
                // ReviewCombobox may then pick a default sound.
                for (int i = 0; i < soundList.Count; i++)
                {
                    if (soundList[i].SoundId == newTask.SoundId)
                    {
                        comboBoxBeep.SelectedIndex = i;
                        break;
                    }
                }
            }
            ReviewCombobox();

            // get the contact lists
            //
            UserAutomationContactReadWrite umodel = new UserAutomationContactReadWrite();
            // A failure on either read disables Save and returns with started still false, so the
            // radio and check box handlers stay inactive.
            if (!umodel.ReadOuter(newTask.WorkflowId, newTask.TaskId, ref oldContacts))
            {
                ShowMessage("Could not list the contacts");
                buttonSave.IsEnabled = false;
                return;
            }
            // The start task's contacts are read under the same workflow to serve as the default
            // list.
            if (!umodel.ReadOuter(newTask.WorkflowId, inStartTaskId, ref defaultContacts))
            {
                ShowMessage("Could not list the main (default) contacts");
                buttonSave.IsEnabled = false;
                return;
            }

            // save a copy of the old contact list to show cahnges made
            //
            for (int i = 0; i < oldContacts.Count; i++)
                newContacts.Add((UserAutomationContactDisplay)oldContacts[i].Clone());

            // put things on screen
            //
            textSubject.Text = newTask.MessageSubject;
            textMessage.Text = newTask.MessageBody;
            // The radio is set while started is false, so RadioUseMain_Checked returns without
            // acting; ReviewUseMainContacts is therefore called explicitly below.
            if (newTask.UseDefaultContactsInd)
                radioUseMainYes.IsChecked = true;
            else
                radioUseMainNo.IsChecked = true;
            // Because started is still false here, the PopulateScreen call inside this also copies
            // the task names from newTask into their text boxes.
            ReviewUseMainContacts();

            // get any messages
            //
            if (newContacts.Count == 0)
                ShowMessage("There are no contacts to be selected. You may add contacts from the Home page.");
            else
                ShowMessage("Double-click on a contact to select or unselect it");

            // startup trackers
            //
            textTaskName.Focus();
            // From here on the control handlers respond to user changes.
            started = true;
        }
        /// <summary>
        /// Click Save
        /// - Make sure data is in variables
        /// - Save the data and close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            // On any failure Save has already shown a message, and the dialog stays open.
            if (!Save())
                return;
            // A true DialogResult tells the caller that the save succeeded.
            DialogResult = true;
            Close();
        }
        /// <summary>
        /// Click Cancel
        /// - Close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // back to user
            //
            BeldaTec.Variables.dialogMessage = "Notification editing cancelled";
            // The cancel message is left in the shared dialogMessage for the caller to read.
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Instructions button
        /// </summary>
        /// <param name="sender"></param> Call object
        /// <param name="e"></param> Call arguments
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions ui = new Instructions(this, "rentetor-edit-task-notify");
            ui.Show();
        }
        /// <summary>
        /// Text task name
        /// - Prepare
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            // The trimmed name goes through PrepNameString. If the short name is still empty it is
            // filled from the full name; TextTaskShortName_LostFocus does the same the other way
            // round.
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());
            if (textTaskShortName.Text == "")
                textTaskShortName.Text = textTaskName.Text;
        }
        /// <summary>
        /// Text short name
        /// - Prepare
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextTaskShortName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());
            if (textTaskName.Text == "")
                textTaskName.Text = textTaskShortName.Text;
        }
        /// <summary>
        /// Grid double click
        /// - Find it
        /// - If not selected selected, else if selected unselect
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridSelection_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowMessage("", true);
            // The grid may show a filtered subset, so the clicked contact is then located in
            // newContacts by ContactId rather than by grid index.
            if (contactSelections.SelectedIndex < 0 || contactSelections.SelectedIndex >= newContacts.Count)
                return;
            int contactId = ((UserAutomationContactDisplay)contactSelections.SelectedItem).ContactId;
            //
            int index = 0;
            // For example, with newContacts ids [4, 7, 9] and the grid showing only id 9 at index
            // 0, the loop stops at index 2 and that entry is toggled; an id not in newContacts is
            // ignored.
            for (; index < newContacts.Count; index++)
            {
                if (newContacts[index].ContactId == contactId)
                    break;
            }
            if (index >= newContacts.Count)
                return;
            //
            if (newContacts[index].Selected)
                newContacts[index].Selected = false;
            else
                newContacts[index].Selected = true;

            // redisplay the contacts
            //
            PopulateScreen();
        }
        /// <summary>
        /// Clear all
        /// - Clear selected and radio buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            // started is cleared while the controls are reset, so the handlers triggered by these
            // changes return at once. The grid is rebuilt once afterwards.
            started = false;

            // Only the user's list is cleared; defaultContacts keep their flags.
            for (int index = 0; index < newContacts.Count; index++)
                newContacts[index].Selected = false;

            radioShowAll.IsChecked = true;
            textSearch.Text = "";
            checkBoxEmail.IsChecked = false;
            checkBoxText.IsChecked = false;
            checkBoxBeep.IsChecked = false;
            // An index of -1 clears the combo selection, which Save turns into SoundId -1.
            comboBoxBeep.SelectedIndex = -1;

            started = true;

            // populate
            PopulateScreen();
            textSearch.Focus();
        }
        /// <summary>
        /// Search text press key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the search text; other keys only edit it.
            if (e.Key == Key.Enter)
            {
                PopulateScreen();
                textSearch.Focus();
            }
        }
        /// <summary>
        /// Search button
        /// - Go search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateScreen();
            textSearch.Focus();
        }
        /// <summary>
        /// Clear search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateScreen();
            textSearch.Focus();
        }
        /// <summary>
        /// Show radio buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioShow_Checked(object sender, RoutedEventArgs e)
        {
            if (!started)
                return;
            PopulateScreen();
        }
        /// <summary>
        /// Use main contacts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioUseMain_Checked(object sender, RoutedEventArgs e)
        {
            if (!started)
                return;
            ReviewUseMainContacts();
        }
        /// <summary>
        /// Review main contacts
        /// </summary>
        private void ReviewUseMainContacts()
        {
            ShowMessage("", true);

            // see what kind to enable/disable
            //
            if (radioUseMainYes.IsChecked == true)
            {
                buttonSearch.IsEnabled = false;
                textSearch.Text = "";
                textSearch.IsEnabled = false;
                buttonSearchClear.IsEnabled = false;
                contactSelections.IsEnabled = false;
                ShowMessage("");
            }
            else
            {
                buttonSearch.IsEnabled = true;
                textSearch.IsEnabled = true;
                buttonSearchClear.IsEnabled = true;
                contactSelections.IsEnabled = true;
                // This note shows only while the user's own list is in use.
                ShowMessage("If not recipient is found, the notification will default to the job's main contacts");
            }

            // The grid is rebuilt from whichever list the radio now selects.
            PopulateScreen();
        }
        /// <summary>
        /// Check box beep changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBoxBeep_Changed(object sender, RoutedEventArgs e)
        {
            if (!started)
                return;

            ShowMessage("", true);
            ReviewCombobox();
        }
        /// <summary>
        /// Review the sound combo box
        /// </summary>
        private void ReviewCombobox()
        {
            // The sound combo and play button show only while sound notification is checked.
            // Hiding them keeps the current selection, which Save still reads into SoundId.
            if (checkBoxBeep.IsChecked == true)
            {
                comboBoxBeep.Visibility = Visibility.Visible;
                buttonBeep.Visibility = Visibility.Visible;
                if (comboBoxBeep.SelectedIndex < 0)
                    for (int i=0;i < soundList.Count;i++)
                    {
                        // With nothing selected, the first sound whose keyword is "bip" becomes
                        // the default; if no sound has it, the combo stays empty.
                        if (soundList[i].SoundKeyword == "bip")
                        {
                            comboBoxBeep.SelectedIndex = i;
                            break;
                        }
                    }
                return;
            }
            // Hidden rather than Collapsed, so the layout keeps their space.
            comboBoxBeep.Visibility = Visibility.Hidden;
            buttonBeep.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Click button to play selected sound
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBeep_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            int index = comboBoxBeep.SelectedIndex;
            if (index < 0 || index >= soundList.Count)
                return;
            // The combo index maps straight into soundList because both share an order;
            // out-of-range indexes, including -1, play nothing.
            SoundSongs.Play(soundList[index].SoundKeyword);
        }
        /// <summary>
        /// Populate the screen
        /// </summary>
        private void PopulateScreen()
        {
            // The name boxes are refilled from newTask only before startup completes, so later
            // rebuilds keep what the user typed.
            if (!started)
            {
                textTaskShortName.Text = newTask.TaskShortName;
                textTaskName.Text = newTask.TaskName;
            }
            // Each rebuild starts from an empty grid before either list is added.
            contactSelections.Items.Clear();

            // default list option
            //
            if (radioUseMainYes.IsChecked == true)
            {
                PopulateDefaultScreen();
                return;
            }
            PopulateUserScreen();
        }
        /// <summary>
        /// Populate the default workflow list
        /// </summary>
        private void PopulateDefaultScreen()
        {
            // Filters only by the show radios and never by search. When neither the selected nor
            // the not-selected radio is checked, every default contact is listed.
            foreach (UserAutomationContactDisplay contact in defaultContacts)
            {
                if (radioShowSelected.IsChecked == true && !contact.Selected)
                    continue;
                if (radioShowNotSelected.IsChecked == true && contact.Selected)
                    continue;
                contactSelections.Items.Add(contact);
            }
        }
        /// <summary>
        /// Populate a user list
        /// </summary>
        private void PopulateUserScreen()
        {
            // the search item?
            //
            string search = textSearch.Text.Trim();
            // Lower-cased once so the match below ignores case.
            search = search.ToLower();

            foreach (UserAutomationContactDisplay contact in newContacts)
            {
                // is it in our view list?
                //
                if (radioShowSelected.IsChecked == true && !contact.Selected)
                    continue;
                if (radioShowNotSelected.IsChecked == true && contact.Selected)
                    continue;

                // is in in our search list?
                //
                if (search != "")
                {
                    // Name, email and mobile are joined with spaces and searched as one string.
                    // For example, a search of " ABC " becomes "abc" and matches any contact whose
                    // email contains "abc". A search containing a space can span the end of one
                    // field and the start of the next.
                    string target = (contact.ContactName + " " + contact.EmailAddress + " " + contact.MobilePhone).ToLower();
                    if (target.IndexOf(search) < 0)
                        continue;
                }

                // its in our list
                //
                contactSelections.Items.Add(contact);
            }
        }
        /// <summary>
        /// Save the data
        /// </summary>
        /// <returns>saved</returns>
        private bool Save()
        {
            // prepare
            //
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());
            // Both names are prepared and written back to the boxes and to newTask before the
            // required checks. A name that is empty after trimming and preparation fails below.
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());
            newTask.TaskName = textTaskName.Text;
            newTask.TaskShortName = textTaskShortName.Text;
            if (newTask.TaskName == "")
            {
                ShowMessage("Task name is required");
                return false;
            }
            if (newTask.TaskShortName == "")
            {
                ShowMessage("Task short name is required");
                return false;
            }
            // The chained assignment trims the box text and stores the same value in newTask.
            newTask.MessageSubject = textSubject.Text = textSubject.Text.Trim();
            newTask.MessageBody = textMessage.Text = textMessage.Text.Trim();

            // defauls flag
            //
            if (radioUseMainYes.IsChecked == true)
                newTask.UseDefaultContactsInd = true;
            else
                newTask.UseDefaultContactsInd = false;

            // notify sources
            //
            if (checkBoxText.IsChecked == true)
                newTask.NotifyByTextInd = true;
            else
                newTask.NotifyByTextInd = false;
            if (checkBoxEmail.IsChecked == true)
                newTask.NotifyByEmailInd = true;
            else
                newTask.NotifyByEmailInd = false;
            if (checkBoxBeep.IsChecked == true)
                newTask.NotifyBySoundInd = true;
            else
                newTask.NotifyBySoundInd = false;
            // SoundId is taken from the combo even when sound is unchecked; -1 is stored for no
            // selection.
            if (comboBoxBeep.SelectedIndex < 0)
                newTask.SoundId = -1;
            else
                newTask.SoundId = soundList[comboBoxBeep.SelectedIndex].SoundId;

            // review
            //
            if (checkBoxEmail.IsChecked == true && newTask.MessageSubject == "")
            {
                ShowMessage("Message subject is required for Email notifications");
                return false;
            }
            // Email needs a subject and a body; text needs only a body. For example, text checked,
            // email unchecked, empty subject and body "Done" passes, but an empty body then fails
            // here.
            if ((newTask.NotifyByTextInd || checkBoxEmail.IsChecked == true) && newTask.MessageBody == "")
            {
                ShowMessage("Message content (body) is required for Text and Email notifications");
                return false;
            }

            // save task task
            //
            if (newTask.TaskId < 0 || !EditCompareTasks.Compare(Variables.dialogTask, newTask))
            {
                // The task is written before the contacts so that a new task already has the id
                // from Insert, which SaveContacts and DeleteContacts use as TaskId.
                if (!SaveTask())
                {
                    // After a failed write the Save button stays disabled, so the user can only
                    // cancel.
                    buttonSave.IsEnabled = false;
                    return false;
                }
            }

            // save the contacts
            //
            if (newTask.UseDefaultContactsInd)
            {
                // With the main contacts in use, the task's own notify rows are removed rather
                // than updated.
                if (!DeleteContacts())
                {
                    buttonSave.IsEnabled = false;
                    return false;
                }
            }
            else
            {
                if (!SaveContacts())
                {
                    buttonSave.IsEnabled = false;
                    return false;
                }
            }

            // done
            //
            return true;
        }
        /// <summary>
        /// Save the data post find
        /// </summary>
        private bool SaveTask()
        {
            // leave if nothing
            //
            if (newTask.TaskId >= 0 && EditCompareTasks.Compare(Variables.dialogTask, newTask))
                return true;

            // save task
            //
            Variables.dialogUpdated = true;
            string message;
            // newId starts as the current id. Insert replaces it for a new task; Update leaves it
            // as is.
            int newId = newTask.TaskId;
            //
            UserAutomationTaskReadWrite umodel = new UserAutomationTaskReadWrite();
            bool retn = false;
            // A negative TaskId marks a task not yet stored, so it is inserted; otherwise it is
            // updated.
            if (newTask.TaskId < 0)
                retn = umodel.Insert(newTask, ref newId, out message);
            else
                retn = umodel.Update(newTask, out message);
            // The returned message is shown on both success and failure; on success it is also
            // left in dialogMessage for the caller.
            ShowMessage(message);
            if (!retn)
                return false;
            BeldaTec.Variables.dialogMessage = message;
            //
            newTask.TaskId = newId;
            // The shared dialogTask is refreshed with a copy of the saved task, with its own
            // ReportFiles list. Later comparisons in Save and SaveTask are then made against what
            // was just written.
            Variables.dialogTask = (UserAutomationTaskModel)newTask.Clone();
            Variables.dialogTask.ReportFiles = new List<string>(newTask.ReportFiles);

            return true;
        }
        /// <summary>
        /// Save the data post find
        /// </summary>
        private bool DeleteContacts()
        {
            string saveQuery = "";
            // Uses its own connection and a named transaction for one DELETE of every notify row
            // for this company, workflow and task.
            using (SqlConnection conn = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                try
                {
                    // If opening fails, the generic message is shown, the error is logged
                    // silently, and nothing is deleted.
                    conn.Open();
                }
                catch (Exception excp)
                {
                    ShowMessage(msgSaveFailed);
                    LogMessage.Log(new LogMessageModel()
                    {
                        Location = myClass,
                        Message = excp.Message,
                        SilentInd = true,
                    });
                    return false;
                }

                SqlCommand cmd = conn.CreateCommand();
                SqlTransaction transaction = conn.BeginTransaction("DeleteNotifications");
                cmd.Connection = conn;
                cmd.Transaction = transaction;
                try
                {
                    cmd.CommandText =
                        "DELETE FROM [dbo].[UserAutomationNotify] " +
                        "WHERE [CompanyId] = @CompanyId " +
                        "AND [WorkflowId] = @WorkflowId " +
                        "AND [TaskId] = @TaskId; " ;
                    // The query text is kept so the log can include it if execution fails.
                    saveQuery = cmd.CommandText;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    cmd.Parameters.AddWithValue("@WorkflowId", newTask.WorkflowId);
                    cmd.Parameters.AddWithValue("@TaskId", newTask.TaskId);
                    // Deleting zero rows still counts as success; the transaction is committed and
                    // true returned.
                    cmd.ExecuteNonQuery();
                    transaction.Commit();
                    conn.Close();
                    return true;
                }
                catch (Exception excp)
                {
                    // Rollback undoes the delete before the error is shown and logged with the
                    // query.
                    transaction.Rollback();
                    conn.Close();
                    ShowMessage(msgSaveFailed);
                    LogMessage.Log(new LogMessageModel()
                    {
                        Location = myClass,
                        Message = excp.Message,
                        SilentInd = true,
                        Query = saveQuery,
                    });
                    return false;
                }

            }
        }
        /// <summary>
        /// Save the data post find
        /// </summary>
        private bool SaveContacts()
        {
            string message = "";

            // the list is there, but does not have any notify records (all are unselected).
            // allow the save button to mark one as selected and all as not
            //
            if (newContacts.Count != oldContacts.Count)
            {
                // newContacts was cloned from oldContacts entry by entry, and a differing count
                // breaks the index pairing used below. The save stops, and the cause is logged
                // silently.
                ShowMessage(msgSaveFailed);
                LogMessage.Log(new LogMessageModel()
                {
                    Location = myClass,
                    Message = "New/Old list count assertion failed",
                    SilentInd = true,
                });
                return false;
            }
            // With no contacts there is nothing to store.
            if (newContacts.Count == 0)
                return true;

            // check the id's
            //
            for (int i = 0; i < newContacts.Count; i++)
            {
                // Each pair must refer to the same contact, because changes are found by comparing
                // the entries at the same index.
                if (newContacts[i].ContactId != oldContacts[i].ContactId)
                {
                    ShowMessage(msgSaveFailed);
                    LogMessage.Log(new LogMessageModel()
                    {
                        Location = myClass,
                        Message = "New/Old contact assertion failed",
                        SilentInd = true,
                    });
                    return false;
                }
            }

            // just save the changed value
            //
            List<UserAutomationNotifyModel> collect = new List<UserAutomationNotifyModel>();
            for (int i = 0; i < newContacts.Count; i++)
            {
                // Only contacts whose Selected flag changed produce a record. For example, old [1
                // off, 2 on, 3 off] and new [1 on, 2 off, 3 off] give a record for 1 with Selected
                // true, one for 2 with Selected false, and none for 3.
                if (newContacts[i].Selected != oldContacts[i].Selected)
                {
                    UserAutomationNotifyModel newNotify = new UserAutomationNotifyModel();
                    newNotify.CompanyId = MMLibM.Variables.companyId;
                    newNotify.NotifyId = newContacts[i].NotifyId;
                    newNotify.ContactId = newContacts[i].ContactId;
                    newNotify.WorkflowId = newTask.WorkflowId;
                    // TaskId is read after SaveTask has run, so a newly inserted task's id is
                    // used.
                    newNotify.TaskId = newTask.TaskId;
                    newNotify.CreateId = MMLibM.Variables.userId;
                    newNotify.UpdateId = MMLibM.Variables.userId;
                    // The flags are known to differ here, so this amounts to copying the new
                    // Selected value.
                    if (newContacts[i].Selected == true && oldContacts[i].Selected == false)
                        newNotify.Selected = true;
                    else
                        newNotify.Selected = false;
                    collect.Add(newNotify);
                }
            }
            // With no changes nothing is written, and the save still succeeds.
            if (collect.Count == 0)
                return true;

            UserAutomationNotifyReadWrite umodel = new UserAutomationNotifyReadWrite();

            // save
            //
            if (!umodel.Insert(ref collect, out message))
            {
                // The message from Insert is shown on both failure and success.
                ShowMessage(message);
                return false;
            }
            ShowMessage(message);
            return true;
        }
        /// <summary>
        /// error picks the label colour: Firebrick when true (the default) and CadetBlue when
        /// false. A message that is empty after trimming hides the label, which is how callers
        /// clear it.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            labelStatusMsg.Content = "";
            if (!error)
                labelStatusMsg.Background = Brushes.CadetBlue;
            else
                labelStatusMsg.Background = Brushes.Firebrick;
            message = message.Trim();
            if (message == "")
                labelStatusMsg.Visibility = Visibility.Hidden;
            else
                labelStatusMsg.Visibility = Visibility.Visible;
            labelStatusMsg.Content = message;
        }
    }
}
