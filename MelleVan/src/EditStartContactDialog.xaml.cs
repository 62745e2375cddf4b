/*
 * Lets the user choose which contacts of a workflow task get notified, and whether notification
 * goes by text, email or a sound, then saves those choices. The constructor works on a clone of
 * the incoming task and shows either Back/Next or Save depending on wizard mode. When the window
 * renders, it loads the sound list and the task's contacts, and copies those contacts into a
 * working list that double-clicks toggle and PopulateScreen filters into the grid. Back or Next
 * copies the control state into the task, saves the task if it is new or changed, then writes
 * notify records only for contacts whose selection differs from what was loaded.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelleVan
{
    public partial class EditStartContactDialog : WindowBase
    {
        private Window inParent;
        private bool inWizardMode;
        private const string myClass = "EditStartContactDialog";
        private string saveTraceLocale;
        /// <summary>
        /// Working copy of the task; the caller's task object is only read in the constructor, and
        /// all edits and saves go through this clone.
        /// </summary>
        private BeldaTec.UserAutomationTaskModel newTask = new BeldaTec.UserAutomationTaskModel();
        /// <summary>
        /// Contacts as read from the database, kept unchanged so SaveContacts can compare each
        /// entry with the same position in newContacts.
        /// </summary>
        private List<BeldaTec.UserAutomationContactDisplay> oldContacts = new List<BeldaTec.UserAutomationContactDisplay>();
        /// <summary>
        /// Clones of oldContacts in the same order, toggled by the user; SaveContacts relies on
        /// both lists having equal length and matching ContactId at every index.
        /// </summary>
        private List<BeldaTec.UserAutomationContactDisplay> newContacts = new List<BeldaTec.UserAutomationContactDisplay>();
        /// <summary>
        /// Filled once in Window_Rendered in the same order as the beep combo box items, so a combo
        /// SelectedIndex is used directly as an index into this list.
        /// </summary>
        private List<MMLibD.RefSoundModel> soundList = new List<MMLibD.RefSoundModel>();
        /// <summary>
        /// False until contacts are loaded and during ButtonClearAll_Click, so the radio and beep
        /// checkbox handlers ignore the change events that setting controls from code would raise.
        /// </summary>
        private bool started = false;

        private const string msgSaveFailed = "Saving of notification failed";

        public EditStartContactDialog(
            Window parent,
            BeldaTec.UserAutomationTaskModel task,
            string workflowName,
            bool wizardMode
            )
        {
            InitializeComponent();

            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;
            inParent = parent;
            inWizardMode = wizardMode;

            // Copy incoming job to new job to work with
            newTask = (BeldaTec.UserAutomationTaskModel)task.Clone();
            // Gives the working copy its own list object, so adding or removing report files on it
            // leaves the caller's list unchanged.
            newTask.ReportFiles = new List<string>(task.ReportFiles);

            labelWorkflowName.Content = workflowName;
            if (inWizardMode)
            {
                buttonBack.Visibility = Visibility.Visible;
                buttonNext.Visibility = Visibility.Visible;
                buttonSave.Visibility = Visibility.Collapsed;
                ShowMessage("Your changes will be saved when you click 'Back' or 'Next'");
            }
            else
            {
                buttonBack.Visibility = Visibility.Collapsed;
                buttonNext.Visibility = Visibility.Collapsed;
                buttonSave.Visibility = Visibility.Visible;
            }
            ShowMessage("");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keep this window out of the taskbar.
            ShowInTaskbar = false;
        }

        private void Window_Rendered(object sender, EventArgs e)
        {

            // Load sounds
            MMLibM.SoundDBFunctions sounds = new MMLibM.SoundDBFunctions();
            // Combo items are added in list order, which keeps combo index i and soundList[i]
            // aligned for ValidateJob, ButtonBeep_Click and ReviewCombobox.
            sounds.Read(ref soundList);
            foreach (MMLibD.RefSoundModel sound in soundList)
            {
                comboBoxBeep.Items.Add(sound.SoundName);
            }
            if (newTask.NotifyByTextInd)
            {
                checkBoxText.IsChecked = true;
            }
            if (newTask.NotifyByEmailInd)
            {
                checkBoxEmail.IsChecked = true;
            }
            // Setting IsChecked here raises CheckBoxBeep_Changed while started is still false, so
            // the handler does nothing and ReviewCombobox is called explicitly below.
            if (newTask.NotifyBySoundInd)
            {
                checkBoxBeep.IsChecked = true;
                // If the saved SoundId matches no loaded sound, SelectedIndex stays -1 and
                // ReviewCombobox falls back to the sound whose keyword is "bip", if one exists.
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

            // Load contacts for this automation
            BeldaTec.UserAutomationContactReadWrite IO =
                    new BeldaTec.UserAutomationContactReadWrite();
            bool rc = IO.ReadOuter(
                        newTask.WorkflowId,
                        newTask.TaskId,
                        ref oldContacts
                        );
            // On failure the method returns before started is set, so the show radio buttons and
            // the beep checkbox do not react after a failed contact load.
            if (!rc)
            {
                ShowMessage("Could not list the contacts");
                buttonSave.IsEnabled = false;
                return;
            }
            // Each working contact is a clone, so toggling Selected in newContacts leaves the
            // matching oldContacts entry as loaded.
            for (int i = 0; i < oldContacts.Count; i++)
            {
                newContacts.Add((BeldaTec.UserAutomationContactDisplay)oldContacts[i].Clone());
            }
            PopulateScreen();

            // Show messages
            if (newContacts.Count == 0)
            {
                ShowMessage("There are no contacts to be selected. You may add contacts from the Home page.");
            }
            else
            {
                ShowMessage("Double-click on a contact to select or unselect it");
            }
            textSearch.Focus();
            started = true;
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            if (!ValidateJob()) { return; }

            // Both navigation buttons are disabled before the save, so a repeated click cannot
            // start a second save while this one runs.
            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;

            bool rc = SaveJob();
            if (!rc)
            {
                return;
            }

            // The caller reads dialogAction to tell which way the wizard should move after a true
            // DialogResult.
            BeldaTec.Variables.dialogAction = "Back";
            DialogResult = true;
            Close();
        }

        private void ButtonSaveNext_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            if (!ValidateJob()) { return; }

            buttonBack.IsEnabled = false;
            buttonNext.IsEnabled = false;

            bool rc = SaveJob();
            if (!rc)
            {
                return;
            }

            BeldaTec.Variables.dialogAction = "Next";
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only a workflow with a positive id is passed to TidyUp; its result text is
            // discarded.
            if (newTask.WorkflowId > 0)
            {
                BeldaTec.UserAutomationWorkflowReadWrite workflowIO = new BeldaTec.UserAutomationWorkflowReadWrite();
                workflowIO.TidyUp(newTask.WorkflowId, out string unused);
            }

            BeldaTec.Variables.dialogMessage = "Workflow contacts editing cancelled";
            DialogResult = false;
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            MMLibM.Instructions instructs = new MMLibM.Instructions(this, "rentetor-edit-contact");
            instructs.Show();
        }

        private void GridSelection_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowMessage("");
            // The grid may show only a filtered subset, so its SelectedIndex is not a position in
            // newContacts; this check only rejects out-of-range values, and the contact is then
            // located by ContactId.
            if (contactSelections.SelectedIndex < 0 || contactSelections.SelectedIndex >= newContacts.Count)
            {
                return;
            }
            int key = ((BeldaTec.UserAutomationContactDisplay)contactSelections.SelectedItem).ContactId;
            int i = 0;
            for ( ; i < newContacts.Count; i++)
            {
                if (newContacts[i].ContactId == key)
                {
                    break;
                }
            }
            if (i >= newContacts.Count)
            {
                return;
            }

            if (newContacts[i].Selected)
            {
                newContacts[i].Selected = false;
            }
            else
            {
                newContacts[i].Selected = true;
            }
            // Rebuilding the grid applies the current filter again, so with "show selected"
            // active, unselecting a contact removes it from view.
            PopulateScreen();
        }

        private void ButtonClearAll_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            // Clearing started stops RadioShow_Checked and CheckBoxBeep_Changed from running for
            // each control reset below, and a single PopulateScreen runs at the end instead.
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
        }

        private void textSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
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
            if (!started)
            {
                return;
            }
            ShowMessage("");
            PopulateScreen();
        }

        private void CheckBoxBeep_Changed(object sender, RoutedEventArgs e)
        {
            if (!started)
            {
                return;
            }
            ShowMessage("");
            ReviewCombobox();
        }

        private void ReviewCombobox()
        {
            ShowMessage("");

            // IsChecked is a nullable bool, so comparing to true treats both false and the
            // indeterminate null state as unchecked.
            if (checkBoxBeep.IsChecked == true)
            {
                comboBoxBeep.Visibility = Visibility.Visible;
                buttonBeep.Visibility = Visibility.Visible;
                // A default sound is chosen only when nothing is selected yet, so a sound restored
                // from the task or picked by the user is kept.
                if (comboBoxBeep.SelectedIndex < 0)
                {
                    for (int s = 0; s < soundList.Count; s++)
                    {
                        if (soundList[s].SoundKeyword == "bip")
                        {
                            comboBoxBeep.SelectedIndex = s;
                            break;
                        }
                    }
                }
            }
            else
            {
                comboBoxBeep.Visibility = Visibility.Collapsed;
                buttonBeep.Visibility = Visibility.Collapsed;
            }
        }

        private void ButtonBeep_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            int entry = comboBoxBeep.SelectedIndex;
            // Guards against no selection (-1) as well as an index beyond the sound list.
            if (entry < 0 || entry >= soundList.Count)
            {
                return;
            }
            MMLibM.SoundSongs.Play(soundList[entry].SoundKeyword);
        }

        /// <summary>
        /// Rebuilds the grid from newContacts with two filters: the show-selected or
        /// show-not-selected radio, and a case-insensitive substring search.
        /// </summary>
        private void PopulateScreen()
        {
            // Load the grid
            string filter = textSearch.Text.Trim();
            filter = filter.ToLower();

            contactSelections.Items.Clear();
            foreach (BeldaTec.UserAutomationContactDisplay c in newContacts)
            {
                if (radioShowSelected.IsChecked == true && !c.Selected)
                {
                    continue;
                }
                if (radioShowNotSelected.IsChecked == true && c.Selected)
                {
                    continue;
                }
                if (filter != "")
                {
                    // Name, email and mobile are joined with spaces and lowercased; for example, a
                    // filter of "smi" matches a contact named "John Smith", and "0412" matches a
                    // mobile of "0412 555 000".
                    string test = (c.ContactName + " " + c.EmailAddress + " " + c.MobilePhone).ToLower();
                    if (test.IndexOf(filter) < 0)
                    {
                        continue;
                    }
                }
                contactSelections.Items.Add(c);
            }
        }

        /// <summary>
        /// As written it always returns true; it copies the three notify checkboxes and the chosen
        /// sound into newTask, using -1 as SoundId when no sound is selected, and sets
        /// UseDefaultContactsInd.
        /// </summary>
        private bool ValidateJob()
        {
            // Check notify
            if (checkBoxText.IsChecked == true)
            {
                newTask.NotifyByTextInd = true;
            }
            else
            {
                newTask.NotifyByTextInd = false;
            }
            if (checkBoxEmail.IsChecked == true)
            {
                newTask.NotifyByEmailInd = true;
            }
            else
            {
                newTask.NotifyByEmailInd = false;
            }
            if (checkBoxBeep.IsChecked == true)
            {
                newTask.NotifyBySoundInd = true;
            }
            else
            {
                newTask.NotifyBySoundInd = false;
            }
            if (comboBoxBeep.SelectedIndex < 0)
            {
                newTask.SoundId = -1;
            }
            else
            {
                // Relies on soundList and the combo items sharing the same order.
                newTask.SoundId = soundList[comboBoxBeep.SelectedIndex].SoundId;
            }

            newTask.UseDefaultContactsInd = true;
            return true;
        }

        /// <summary>
        /// The task is saved first because a new task only gets its TaskId from the insert, and
        /// every notify record built in SaveContacts carries newTask.TaskId.
        /// </summary>
        private bool SaveJob()
        {
            // Save to database
            if (newTask.TaskId < 0 || !EditCompareTasks.Compare(Variables.dialogTask, newTask))
            {
                bool rc = SaveTask();
                if (!rc)
                {
                    buttonSave.IsEnabled = false;
                    return false;
                }
            }

            bool rsp = SaveContacts();
            if (!rsp)
            {
                buttonSave.IsEnabled = false;
                return false;
            }
            return true;
        }

        private bool SaveTask()
        {
            // Check if anything has been updated
            if (
                    newTask.TaskId >= 0
                    &&
                    EditCompareTasks.Compare(Variables.dialogTask, newTask)
                )
            {
                return true;
            }
            // The caller is told that something changed before the write is attempted, so this
            // flag is set even when the insert or update then fails.
            Variables.dialogUpdated = true;

            bool rsp;
            string result;
            int id = newTask.TaskId;

            // Save data
            BeldaTec.UserAutomationTaskReadWrite IO = new BeldaTec.UserAutomationTaskReadWrite();
            if (newTask.TaskId < 0)
            {
                // On insert, id is passed by reference and receives the new key; on update it
                // keeps the existing TaskId.
                rsp = IO.Insert(newTask, ref id, out result);
            }
            else
            {
                rsp = IO.Update(newTask, out result);
            }
            newTask.TaskId = id;


            // Display a message
            ShowMessage(result);

            // Quit if failure
            if (!rsp)
            {
                return false;
            }

            // Pass back for caller
            BeldaTec.Variables.dialogMessage = result;
            newTask.TaskId = id;
            // Storing a clone as the new baseline means a later SaveJob comparing against it finds
            // no change and skips writing the task again.
            Variables.dialogTask = (BeldaTec.UserAutomationTaskModel)newTask.Clone();
            Variables.dialogTask.ReportFiles = new List<string>(newTask.ReportFiles);
            return true;
        }

        private bool SaveContacts()
        {
            string result = "";

            // Both lists were built in the same order from the same read, so any mismatch in count
            // or ContactId means they can no longer be paired, and nothing is written.
            if (newContacts.Count != oldContacts.Count)
            {
                ShowMessage(msgSaveFailed);
                MMLibM.LogMessage.Log(new MMLibD.LogMessageModel()
                {
                    Location = myClass,
                    Message = "New/Old list count assertion failed",
                    SilentInd = true
                });
                return false;
            }
            if (newContacts.Count == 0)
            {
                return true;
            }

            for (int i = 0; i < newContacts.Count; i++)
            {
                if (newContacts[i].ContactId !=  oldContacts[i].ContactId)
                {
                    ShowMessage(msgSaveFailed);
                    MMLibM.LogMessage.Log(new MMLibD.LogMessageModel()
                    {
                        Location = myClass,
                        Message = "New/Old contact assertion failed",
                        SilentInd = true
                    });
                    return false;
                }
            }

            List<BeldaTec.UserAutomationNotifyModel> toCommit = new List<BeldaTec.UserAutomationNotifyModel>();
            // Only contacts whose selection changed produce a record; for example, old [A
            // unselected, B selected] and new [A selected, B selected] yield one record, for A,
            // with Selected true.
            for (int i = 0; i < newContacts.Count; i++)
            {
                if (newContacts[i].Selected == oldContacts[i].Selected)
                {
                    continue;
                }
                BeldaTec.UserAutomationNotifyModel addNotify = new BeldaTec.UserAutomationNotifyModel()
                {
                    CompanyId = MMLibM.Variables.companyId,
                    NotifyId = newContacts[i].NotifyId,
                    ContactId = newContacts[i].ContactId,
                    WorkflowId = newTask.WorkflowId,
                    TaskId = newTask.TaskId,
                    CreateId = MMLibM.Variables.userId,
                    UpdateId = MMLibM.Variables.userId
                };
                // Since unchanged entries were already skipped, this is true for a newly selected
                // contact and false for a newly unselected one.
                if (newContacts[i].Selected && ! oldContacts[i].Selected)
                {
                    addNotify.Selected = true;
                }
                else
                {
                    addNotify.Selected = false;
                }
                toCommit.Add(addNotify);
            }

            // No call to the notify writer is made when nothing changed, and that counts as a
            // successful save.
            if (toCommit.Count == 0)
            {
                return true;
            }
            BeldaTec.UserAutomationNotifyReadWrite IO = new BeldaTec.UserAutomationNotifyReadWrite();
            bool rc = IO.Insert(ref toCommit, out result);
            if (!rc)
            {
                ShowMessage(result);
                return false;
            }
            ShowMessage(result);
            return true;
        }

        /// <summary>
        /// Every call in this dialog uses the default error flag, so messages show on the red
        /// Firebrick background; a message that is empty after trimming hides the label.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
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
                labelStatusMsg.Visibility = Visibility.Collapsed;
            }
            else
            {
                labelStatusMsg.Visibility = Visibility.Visible;
            }
            labelStatusMsg.Content = message;
        }
    }
}
