/*
 * Shows a wizard page that lists the stored contacts and opens a modal edit dialog to change one
 * or to add one. ReadContacts fills the ContactSelections list on load, after a dialog returns
 * true, and when the page is activated again after a dialog cleared isVisible. Back and Next let
 * the WizardDriver take the step. Only a close not started by a button shows the parent again.
 */
using MMLibM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;

namespace BeldaTec
{
    /// <summary>
    /// Functions to manage the Wizard12EmailContacts window.
    /// </summary>
    public partial class Wizard12EmailContacts : WindowBase
    {
        private Window inParent;
        private WizardDriver inWizardDriver;
        private bool isVisible = true;
        private bool started = false, ended = false;
        private const string myName = "Wizard12EmailContacts";

        public Wizard12EmailContacts(Window parent, WizardDriver wizardDriver)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myName;

            this.Title = MMLibW.Variables.executableName;
            inParent = parent;
            inWizardDriver = wizardDriver;

            sourceData.Content = "";
            sourceName.Content = MMLibM.Variables.traceLocale;

            // With Maximum 10, wizardCurrent 0 and wizardCount 4, the bar shows 10 * 1 / 4 = 2.5,
            // so even the first page shows some progress.
            progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;

            ShowMessage("", true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReadContacts();
            started = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if(isVisible) return;

            isVisible = true;

            MMLibM.Variables.traceLocale = myName;
            ShowMessage("", true);
            ReadContacts();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // ended is false only when the window is closed without Back, Next or Exit; this
            // handler then hides the window and shows the parent.
            if (!ended) ReturnToParent();
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            inWizardDriver.SetupMovement(this, -1);
            ended = true;
            this.Close();
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            inWizardDriver.SetupMovement(this, 1);
            ended = true;
            this.Close();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            ended = true;
            ReturnToParent();
            this.Close();
        }

        private void ReturnToParent()
        {
            this.Hide();
            inParent.Show();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the contact row it sits in, so that row's
            // ContactId picks the record the dialog opens.
            int contactId = ((UserAutomationContactDisplay)((FrameworkElement)sender).DataContext).ContactId;
            // Cleared before the dialog opens, so the page's next activation after the dialog
            // closes clears the message and reloads the list.
            isVisible = false;

            ToolsContactEditDialog dlg = new ToolsContactEditDialog(this, contactId);
            MMLibM.Display.CenterDialogCoordinates(this, dlg);
            var dlgResult = dlg.ShowDialog();
            // ShowDialog blocks until the dialog closes. The list is reread here only when it
            // returns true; false or null leaves it as it is.
            if (dlgResult == true) ReadContacts();
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            isVisible = false;

            // -1 is passed in place of a ContactId taken from a row.
            ToolsContactEditDialog dlg = new ToolsContactEditDialog(this, -1);
            MMLibM.Display.CenterDialogCoordinates(this, dlg);
            var dlgResult = dlg.ShowDialog();
            if (dlgResult == true) ReadContacts();
        }

        private void ReadContacts()
        {
            List<UserAutomationContactDisplay> contactList = new List<UserAutomationContactDisplay>();
            UserAutomationContactReadWrite readHandler = new UserAutomationContactReadWrite();
            // On a failed read the displayed list is kept unchanged and only a red message is
            // shown.
            if (!readHandler.Read("", ref contactList, false))
            {
                ShowMessage("Could not list the contacts", true);
            }
            else
            {
                // Items are cleared first because ReadContacts runs more than once, and adding to
                // the old entries would repeat every contact.
                ContactSelections.Items.Clear();
                foreach (UserAutomationContactDisplay model in contactList)
                    ContactSelections.Items.Add(model);
            }
        }

        /// <summary>
        /// The background colour is set before the text so that errors and plain notices look
        /// different; text that is blank after trimming hides the label.
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            labelStatusMsg.Content = "";
            if(!error)
                labelStatusMsg.Background = System.Windows.Media.Brushes.Gray;
            else
                labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;

            message = message.Trim();
            if (message == "")
                labelStatusMsg.Visibility = Visibility.Hidden;
            else
                labelStatusMsg.Visibility = Visibility.Visible;
            labelStatusMsg.Content = message;
        }

    }
}
