/*
 * A WPF dialog that edits how a workflow reports a failed start: by text, email or a chosen sound,
 * and to which contacts. The constructor clones the caller's workflow. Window_Rendered loads the
 * sounds and two contact lists and copies the workflow-level list into an editable one.
 * Double-clicks toggle Selected on that copy, and PopulateScreen redraws the grid from either the
 * default list or the filtered editable list. Back and Next call Save, which writes the workflow
 * only when it differs from Variables.dialogWorkflow, then deletes or rewrites the notify rows.
 * The started flag keeps control event handlers idle while controls are set in code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using MMLibM;
using MMLibD;
using BeldaTec;

namespace MelleVan
{
    /// <summary>
    /// Interaction logic for EditStartFailNotifyDialog.xaml
    /// </summary>
    public partial class EditStartFailNotifyDialog : WindowBase
    {
        // Variables
        private Window inParent;
        /// <summary>
        /// Working copy of the workflow. Save copies the control states into it and, after a
        /// successful write, republishes a clone of it as Variables.dialogWorkflow.
        /// </summary>
        private UserAutomationWorkflowModel newWorkflow = new UserAutomationWorkflowModel();
        /// <summary>
        /// A negative id means the workflow is not stored yet; Save then inserts it and receives
        /// the new id through the ref argument.
        /// </summary>
        private int inWorkflowId;
        /// <summary>
        /// Task id used to read the main (default) contacts; the workflow-level contacts are read
        /// with -1 instead.
        /// </summary>
        private int inStartTaskId = -1;
        private bool inWizardMode;
        private string saveTraceLocale;
        /// <summary>
        /// Stays false until Window_Rendered has finished, and again while ButtonClearAll_Click
        /// resets controls. Without it, setting radios and checkboxes in code would fire their
        /// handlers and redraw or re-review midway.
        /// </summary>
        private bool started;
        /// <summary>
        /// Contacts as read from the store, kept as the baseline. SaveContacts compares it index by
        /// index with newContacts, so both lists must keep the same count and order.
        /// </summary>
        private List<UserAutomationContactDisplay> oldContacts = new List<UserAutomationContactDisplay>();
        private List<UserAutomationContactDisplay> newContacts = new List<UserAutomationContactDisplay>();
        /// <summary>
        /// Main contacts of the start task; they are only displayed, and only when "use main
        /// contacts" is chosen.
        /// </summary>
        private List<UserAutomationContactDisplay> defaultContacts = new List<UserAutomationContactDisplay>();
        /// <summary>
        /// Filled in the same order as comboBoxBeep's items, so the combo's SelectedIndex indexes
        /// this list directly.
        /// </summary>
        private List<RefSoundModel> soundList = new List<RefSoundModel>();

        // Constants
        private const string myClass = "EditStartFailNotifyDialog";
        private const string msgSaveFailed = "Saving of notification failed";

        // Constructor
        public EditStartFailNotifyDialog(Window parent, int workflowId,
            UserAutomationWorkflowModel newWIP, bool wizardMode, int startTaskId)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myClass;
            // Copies the locale that was just set, so saveTraceLocale equals myClass.
            saveTraceLocale = MMLibM.Variables.traceLocale;
            inParent = parent;
            inWorkflowId = workflowId;
            inWizardMode = wizardMode;
            inStartTaskId = startTaskId;
            // The dialog edits a clone, so Cancel leaves the caller's object unchanged.
            newWorkflow = (UserAutomationWorkflowModel)newWIP.Clone();
            labelWorkflowName.Content = newWorkflow.WorkflowName;
            // An empty message hides the status label.
            ShowMessage("");
            return;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
            return;
        }

        /// <summary>
        /// Data is loaded here rather than in the constructor. The sounds come first so that
        /// ReviewCombobox can pick a default entry, and the radios are set before started becomes
        /// true.
        /// </summary>
        private void Window_Rendered(object sender, EventArgs e)
        {
            // Sounds
            SoundDBFunctions soundFunctions = new SoundDBFunctions();
            soundFunctions.Read(ref soundList);
            foreach (RefSoundModel sound in soundList)
            {
                // Only the names go into the combo; the ids and keywords stay in soundList at the
                // same index.
                comboBoxBeep.Items.Add(sound.SoundName);
            }

            // Populate
            if (newWorkflow.FailNotifyByTextInd) checkBoxText.IsChecked = true;
            if (newWorkflow.FailNotifyByEmailInd) checkBoxEmail.IsChecked = true;
            if (newWorkflow.FailNotifyBySoundInd)
            {
                checkBoxBeep.IsChecked = true;
                // Selects the stored sound by id. If no id matches, the index stays -1 and
                // ReviewCombobox then falls back to the "bip" entry.
                for (int i = 0; i < soundList.Count; i++)
                {
                    if (soundList[i].SoundId == newWorkflow.FailSoundId)
                    {
                        comboBoxBeep.SelectedIndex = i;
                        break;
                    }
                }
            }
            // Called directly because CheckBoxBeep_Changed ignores the events raised above while
            // started is false.
            ReviewCombobox();

            UserAutomationContactReadWrite functions = new UserAutomationContactReadWrite();
            // Task id -1 reads the workflow-level contacts. If either read fails, Back and Next
            // are disabled, so Cancel is the only way out and nothing can be saved.
            if (!functions.ReadOuter(newWorkflow.WorkflowId, -1, ref oldContacts))
            {
                ShowMessage("Could not list the contacts");
                buttonBack.IsEnabled = false;
                buttonNext.IsEnabled = false;
                return;
            }

            if (!functions.ReadOuter(newWorkflow.WorkflowId, inStartTaskId, ref defaultContacts))
            {
                ShowMessage("Could not list the main (default) contacts");
                buttonBack.IsEnabled = false;
                buttonNext.IsEnabled = false;
                return;
            }

            // Each contact is cloned, so toggling Selected in newContacts leaves oldContacts as
            // the unchanged baseline for SaveContacts.
            for (int i = 0; i < oldContacts.Count; i++)
            {
                newContacts.Add((UserAutomationContactDisplay)oldContacts[i].Clone());
            }

            if (newWorkflow.FailUseDefaultContactsInd) radioUseMainYes.IsChecked = true;
            else radioUseMainNo.IsChecked = true;
            // RadioUseMain_Checked returned early for the radio set above, so the review and first
            // grid fill happen here.
            ReviewUseMainContacts();
            if (newContacts.Count == 0)
            {
                ShowMessage("There are no contacts to be selected. You may add contacts from the Home page.");
            }
            else
            {
                ShowMessage("Double-click on a contact to select or unselect it");
            }
            mmLogo.Focus();
            // From here on, radio and checkbox events act.
            started = true;
            return;
        }

        /// <summary>
        /// Back and Next both save first. If Save fails, the dialog stays open with its message
        /// shown. The two buttons differ only in the dialogAction value left for the caller.
        /// </summary>
        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            if (!Save())
            {
                return;
            }
            BeldaTec.Variables.dialogAction = "Back";
            DialogResult = true;
            Close();
        }

        private void ButtonSaveNext_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            if (!Save())
            {
                return;
            }
            BeldaTec.Variables.dialogAction = "Next";
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel skips Save entirely, so no edits made in this dialog are written.
            BeldaTec.Variables.dialogMessage = "Notification editing cancelled";
            DialogResult = false;
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions instructions = new Instructions(this, "rentetor-edit-fail-notify");
            instructions.Show();
        }

        /// <summary>
        /// Toggles one contact's selection. The grid may be filtered, so its index does not match
        /// newContacts. The contact is found by ContactId instead; for example, with newContacts
        /// ids [5, 8, 9] and only 9 shown at grid index 0, the loop stops at x = 2.
        /// </summary>
        private void GridSelection_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowMessage("");
            if (contactSelections.SelectedIndex < 0) return;
            if (contactSelections.SelectedIndex >= newContacts.Count) return;

            UserAutomationContactDisplay selectedContact =
                (UserAutomationContactDisplay)contactSelections.SelectedItem;
            int selectedId = selectedContact.ContactId;
            int x = 0;
            for (x = 0; x < newContacts.Count; x++)
            {
                if (newContacts[x].ContactId == selectedId) break;
            }
            if (x >= newContacts.Count) return;

            if (newContacts[x].Selected)
            {
                newContacts[x].Selected = false;
            }
            else
            {
                newContacts[x].Selected = true;
            }
            // Redraws so that "show selected" and "show not selected" filters reflect the toggle
            // at once.
            PopulateScreen();
            return;
        }

        /// <summary>
        /// Unselects every contact and resets the filters and notify options. started is lowered so
        /// the radio and checkbox changes do not each trigger a redraw, and one PopulateScreen call
        /// is made at the end. The use-main radio is left as it is.
        /// </summary>
        private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            started = false;
            for (int i = 0; i < newContacts.Count; i++)
            {
                newContacts[i].Selected = false;
            }

            radioShowAll.IsChecked = true;
            textSearch.Text = "";
            checkBoxEmail.IsChecked = false;
            checkBoxText.IsChecked = false;
            checkBoxBeep.IsChecked = false;
            comboBoxBeep.SelectedIndex = -1;
            started = true;
            PopulateScreen();
            textSearch.Focus();
            return;
        }

        // Filters

        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same redraw as the Search button.
            if (e.Key == Key.Return) // Enter equivalent to clicking the Search button.
            {
                PopulateScreen();
                textSearch.Focus();
            }
            return;
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateScreen();
            textSearch.Focus();
            return;
        }

        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateScreen();
            textSearch.Focus();
            return;
        }

        private void RadioShow_Checked(object sender, RoutedEventArgs e)
        {
            if (!started) return;
            PopulateScreen();
            return;
        }

        private void RadioUseMain_Checked(object sender, RoutedEventArgs e)
        {
            if (!started) return;
            ReviewUseMainContacts();
            return;
        }

        /// <summary>
        /// Choosing the main contacts disables searching and the grid and clears the search text,
        /// so the default list is shown unfiltered by text. Choosing own contacts re-enables them
        /// and shows a hint.
        /// </summary>
        private void ReviewUseMainContacts()
        {
            ShowMessage("");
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
                ShowMessage("If not recipient is found, the notification will default to the job's main contacts");
            }
            PopulateScreen();
            return;
        }

        private void CheckBoxBeep_Changed(object sender, RoutedEventArgs e)
        {
            if (!started) return;

            ReviewCombobox();
            return;
        }

        /// <summary>
        /// Shows the sound combo and play button only while the sound checkbox is ticked. Hiding
        /// them does not clear the selection, so Save still stores the chosen sound id with the
        /// sound flag off. If nothing is selected, the first entry whose keyword is "bip" is
        /// picked; if there is none, the index stays -1.
        /// </summary>
        private void ReviewCombobox()
        {
            if (checkBoxBeep.IsChecked == true)
            {
                comboBoxBeep.Visibility = Visibility.Visible;
                buttonBeep.Visibility = Visibility.Visible;
                if (comboBoxBeep.SelectedIndex < 0)
                {
                    for (int i = 0; i < soundList.Count; i++)
                    {
                        if (soundList[i].SoundKeyword == "bip") // Default position
                        {
                            comboBoxBeep.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                comboBoxBeep.Visibility = Visibility.Hidden;
                buttonBeep.Visibility = Visibility.Hidden;
            }
            return;
        }

        private void ButtonBeep_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            // Guards against no selection or an index beyond soundList before playing.
            int x = comboBoxBeep.SelectedIndex;
            if (x < 0 || x >= soundList.Count) return;
            SoundSongs.Play(soundList[x].SoundKeyword);
            return;
        }

        /// <summary>
        /// Clears the grid first, so each call rebuilds it from one list: the default contacts or
        /// the user's own.
        /// </summary>
        private void PopulateScreen()
        {
            contactSelections.Items.Clear();
            if (radioUseMainYes.IsChecked == true)
            {
                PopulateDefaultScreen();
                return;
            }
            PopulateUserScreen();
            return;
        }

        /// <summary>
        /// The default list is filtered only by the show-selected/not-selected radios; the search
        /// text is ignored.
        /// </summary>
        private void PopulateDefaultScreen()
        {
            foreach (UserAutomationContactDisplay c in defaultContacts)
            {
                if (radioShowSelected.IsChecked == true)
                {
                    if (!c.Selected) continue;
                }
                if (radioShowNotSelected.IsChecked == true)
                {
                    if (c.Selected) continue;
                }
                contactSelections.Items.Add(c);
            }
            return;
        }

        private void PopulateUserScreen()
        {
            string filterString = textSearch.Text.Trim();
            filterString = filterString.ToLower();
            foreach (UserAutomationContactDisplay c in newContacts)
            {
                if (radioShowSelected.IsChecked == true)
                {
                    if (!c.Selected) continue;
                }
                if (radioShowNotSelected.IsChecked == true)
                {
                    if (c.Selected) continue;
                }
                // An empty filter after trimming lets every contact through.
                if (filterString != "")
                {
                    string compareString = c.ContactName + " " +
                        c.EmailAddress + " " +
                        c.MobilePhone;
                    compareString = compareString.ToLower();
                    if (compareString.IndexOf(filterString) < 0) continue;
                }
                contactSelections.Items.Add(c);
            }
            return;
        }

        /// <summary>
        /// Copies the controls into newWorkflow, then writes in two steps: the workflow row and
        /// then the contact rows. It returns false on the first failure, and the caller then keeps
        /// the dialog open.
        /// </summary>
        private bool Save()
        {
            bool returnBool;
            string returnMessage;

            if (radioUseMainYes.IsChecked == true)
            {
                newWorkflow.FailUseDefaultContactsInd = true;
            }
            else
            {
                newWorkflow.FailUseDefaultContactsInd = false;
            }

            if (checkBoxText.IsChecked == true)
            {
                newWorkflow.FailNotifyByTextInd = true;
            }
            else
            {
                newWorkflow.FailNotifyByTextInd = false;
            }

            if (checkBoxEmail.IsChecked == true)
            {
                newWorkflow.FailNotifyByEmailInd = true;
            }
            else
            {
                newWorkflow.FailNotifyByEmailInd = false;
            }

            if (checkBoxBeep.IsChecked == true)
            {
                newWorkflow.FailNotifyBySoundInd = true;
            }
            else
            {
                newWorkflow.FailNotifyBySoundInd = false;
            }

            // No sound selected is stored as FailSoundId -1.
            if (comboBoxBeep.SelectedIndex < 0)
            {
                newWorkflow.FailSoundId = -1;
            }
            else
            {
                newWorkflow.FailSoundId = soundList[comboBoxBeep.SelectedIndex].SoundId;
            }

            // When no difference is found, the workflow write is skipped and only the contact
            // step runs.
            if (EditCompareWorkflows.Compare(Variables.dialogWorkflow, newWorkflow))
            {
                // With no change to the workflow, only the contact step runs and its result
                // becomes Save's result.
                if (newWorkflow.FailUseDefaultContactsInd) return DeleteContacts();
                return SaveContacts();
            }

            // A changed workflow is marked as draft, and dialogUpdated tells the caller that
            // something was written.
            newWorkflow.DraftInd = true;
            Variables.dialogUpdated = true;

            UserAutomationWorkflowReadWrite write = new UserAutomationWorkflowReadWrite();
            if (inWorkflowId < 0)
            {
                // The insert returns the new id through inWorkflowId, which is then copied into
                // newWorkflow before the contact step needs it.
                returnBool = write.Insert(newWorkflow, ref inWorkflowId, out returnMessage, 0);
            }
            else
            {
                returnBool = write.Update(newWorkflow, out returnMessage);
            }
            // The store's message is shown on success as well as on failure.
            ShowMessage(returnMessage);
            if (!returnBool) return returnBool;
            BeldaTec.Variables.dialogMessage = returnMessage;
            newWorkflow.WorkflowId = inWorkflowId;
            // The clone becomes the new comparison baseline, so a repeated Save with no further
            // edits skips the workflow write.
            Variables.dialogWorkflow = (UserAutomationWorkflowModel)newWorkflow.Clone();

            // The main contacts replace any workflow-level selection, so the task -1 rows are
            // deleted. Otherwise only the changed selections are written.
            if (newWorkflow.FailUseDefaultContactsInd)
            {
                if (!DeleteContacts())
                {
                    // Two saves so we need to prevent cancellation
                    buttonBack.IsEnabled = false;
                    buttonNext.IsEnabled = false;
                    return false;
                }
            }
            else
            {
                if (!SaveContacts())
                {
                    // Two saves so we need to prevent cancellation
                    buttonBack.IsEnabled = false;
                    buttonNext.IsEnabled = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes every notify row for this company and workflow with TaskId -1 inside one
        /// transaction. An open failure or a command failure shows msgSaveFailed, logs silently and
        /// returns false.
        /// </summary>
        private bool DeleteContacts()
        {
            string sqlStmt = "";
            using (SqlConnection conn = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    ShowMessage(msgSaveFailed);
                    LogMessage.Log(new LogMessageModel() { Location = myClass,
                        Message = ex.Message, SilentInd = true});
                    return false;
                }
                SqlCommand cmd = conn.CreateCommand();
                SqlTransaction trans = conn.BeginTransaction("DeleteNotifications");
                cmd.Connection = conn;
                cmd.Transaction = trans;
                try
                {
                    cmd.CommandText = "DELETE FROM [dbo].[UserAutomationNotify] " +
                        "WHERE [CompanyId] = @CompanyId " +
                        "AND [WorkflowId] = @WorkflowId " +
                        "AND [TaskId] = -1; ";
                    // Keeps the statement text so the catch block can log it with the error.
                    sqlStmt = cmd.CommandText;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    cmd.Parameters.AddWithValue("@WorkflowId", newWorkflow.WorkflowId);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    conn.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // Rolls back before logging, so a failed delete leaves the rows as they were.
                    trans.Rollback();
                    conn.Close();
                    ShowMessage(msgSaveFailed);
                    LogMessage.Log(new LogMessageModel() { Location = myClass,
                        Message = ex.Message, SilentInd = true, Query = sqlStmt});
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes only the contacts whose selection changed since loading. The lists must match in
        /// count and ContactId at each index; a mismatch is logged and fails the save. An empty
        /// list succeeds with nothing written.
        /// </summary>
        private bool SaveContacts()
        {
            string returnMessage = "";
            if (newContacts.Count != oldContacts.Count)
            {
                ShowMessage(msgSaveFailed);
                LogMessage.Log(new LogMessageModel() { Location = myClass,
                    Message = "New/Old list count assertion failed", SilentInd = true});
                return false;
            }

            if (newContacts.Count == 0)
            {
                return true;
            }

            for (int i = 0; i < newContacts.Count; i++)
            {
                if (newContacts[i].ContactId != oldContacts[i].ContactId)
                {
                    ShowMessage(msgSaveFailed);
                    LogMessage.Log(new LogMessageModel()
                    {
                        Location = myClass,
                        Message = "New/Old contact assertion failed",
                        SilentInd = true
                    });
                    return false;
                }
            }

            // Example: old Selected [true, false, false] and new [true, true, false] give one
            // model, for index 1, with Selected true.
            List<UserAutomationNotifyModel> updateList = new List<UserAutomationNotifyModel>();
            for (int i = 0; i < newContacts.Count; i++)
            {
                if (newContacts[i].Selected != oldContacts[i].Selected)
                {
                    UserAutomationNotifyModel w = new UserAutomationNotifyModel();
                    w.CompanyId = MMLibM.Variables.companyId;
                    w.NotifyId = newContacts[i].NotifyId;
                    w.ContactId = newContacts[i].ContactId;
                    w.WorkflowId = newWorkflow.WorkflowId;
                    // -1 ties the rows to the workflow rather than to a task, matching the rows
                    // that DeleteContacts removes.
                    w.TaskId = -1;
                    w.CreateId = MMLibM.Variables.userId;
                    w.UpdateId = MMLibM.Variables.userId;
                    // true marks a newly selected contact; every other changed contact here was
                    // unselected and gets false.
                    if (newContacts[i].Selected && !oldContacts[i].Selected)
                    {
                        w.Selected = true;
                    }
                    else
                    {
                        w.Selected = false;
                    }
                    updateList.Add(w);
                }
            }

            if (updateList.Count == 0)
            {
                // No toggled contact differs from the baseline, so the store is not touched.
                return true; // Nothing to update
            }

            UserAutomationNotifyReadWrite write = new UserAutomationNotifyReadWrite();
            // The whole list of changes goes to the store in one call, and its message is shown on
            // success or failure.
            if (!write.Insert(ref updateList, out returnMessage))
            {
                ShowMessage(returnMessage);
                return false;
            }
            ShowMessage(returnMessage);
            return true;
        }

        /// <summary>
        /// error defaults to true, and every call in this dialog uses the default, so messages
        /// appear on the Firebrick background. Empty or whitespace-only text hides the label
        /// instead of showing an empty bar.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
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
            if (message == "")
            {
                labelStatusMsg.Visibility = Visibility.Hidden;
            }
            else
            {
                labelStatusMsg.Visibility = Visibility.Visible;
            }
            labelStatusMsg.Content = message;
            return;
        }
    }
}
