/*
 * Lists contacts, filtered by search text and sorted by date or otherwise depending on a radio
 * button, and opens an edit dialog for a chosen contact or a new one. While the dialog is open,
 * this window is disabled and flagged as not visible, and the next activation reloads the list.
 * That activation is the only refresh after editing, because the dialog result is ignored. Exiting
 * or closing hides this window and shows the parent window again.
 */
using BeldaTec;
using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using static BeldaTec.Constants;

namespace MelleVan
{
    public partial class ToolsContactSelection : WindowBase
    {
        private const string myClass = "ToolsContactSelection";
        private readonly Window inParent;
        /// <summary>
        /// False until the first render, so radio events during construction do not reload the
        /// list.
        /// </summary>
        private bool started;
        /// <summary>
        /// Cleared when an edit dialog opens, so Window_Activated reloads the list once when focus
        /// comes back.
        /// </summary>
        private bool isVisible = true;
        private List<UserAutomationContactDisplay> newContacts = new List<UserAutomationContactDisplay>();

        public ToolsContactSelection(Window parent)
        {
            InitializeComponent();

            MMLibM.Variables.traceLocale = myClass;
            Title = "RenteTor: Jobs Designer";
            inParent = parent;
        }

        private void Window_Rendered(object sender, EventArgs e)
        {
            PopulateSelectionList();
            textSearch.Focus();
            started = true;
        }

        /// <summary>
        /// This is the refresh path after ToolsContactEditDialog closes, because Select_Click and
        /// ButtonAdd_Click do not look at its result.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (!isVisible)
            {
                isVisible = true;
                MMLibM.Variables.traceLocale = myClass;
                PopulateSelectionList();
                textSearch.Focus();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // ButtonExit_Click calls ReturnToParent and then Close, which raises this event and
            // runs ReturnToParent again.
            ReturnToParent();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            ReturnToParent();
            Close();
        }

        private void ReturnToParent()
        {
            Hide();
            Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // The row's DataContext is the UserAutomationContactDisplay added by
            // PopulateSelectionList.
            int contactId = ((UserAutomationContactDisplay)((FrameworkElement)sender).DataContext).ContactId;
            gridWhole.IsEnabled = false;
            isVisible = false;
            ToolsContactEditDialog dialog = new ToolsContactEditDialog(this, contactId);
            Display.CenterDialogCoordinates(this, dialog);
            dialog.ShowDialog();
            gridWhole.IsEnabled = true;
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            gridWhole.IsEnabled = false;
            isVisible = false;
            // -1 opens the edit dialog for a new contact.
            ToolsContactEditDialog dialog = new ToolsContactEditDialog(this, -1);
            Display.CenterDialogCoordinates(this, dialog);
            dialog.ShowDialog();
            gridWhole.IsEnabled = true;
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions dialog = new Instructions(this, "rentetor-contact-management");
            dialog.Show();
        }

        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PopulateSelectionList();
                textSearch.Focus();
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            PopulateSelectionList();
            textSearch.Focus();
        }

        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            textSearch.Text = "";
            PopulateSelectionList();
            textSearch.Focus();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!started)
            {
                return;
            }

            PopulateSelectionList();
            textSearch.Focus();
        }

        /// <summary>
        /// The search text is passed as typed, without trimming, unlike the application list. If
        /// the read fails, the method returns silently before clearing, so the earlier rows remain.
        /// </summary>
        private void PopulateSelectionList()
        {
            bool byDate = false;

            // Only the date radio changes the request: byDate is true when it is checked and false
            // for any other choice.
            if (radioDate.IsChecked == true)
            {
                byDate = true;
            }

            UserAutomationContactReadWrite contactAccess = new UserAutomationContactReadWrite();

            if (!contactAccess.Read(textSearch.Text, ref newContacts, byDate))
            {
                return;
            }

            ContactSelections.Items.Clear();

            foreach (UserAutomationContactDisplay cont in newContacts)
            {
                ContactSelections.Items.Add(cont);
            }
        }
    }
}
