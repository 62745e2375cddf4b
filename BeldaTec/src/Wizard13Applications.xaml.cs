/*
 * Shows a wizard page that lists the user's automation applications from the BeldaTecExt data
 * layer and opens a modal edit dialog for a chosen entry or a new one. ReadApplications fills
 * ApplicationSelections under a wait cursor on load, after a dialog returns true, and when the
 * page is activated again after a dialog cleared isVisible. Back and Next go through the shared
 * WizardDriver. Exit, or a close from the window frame, hides this page and shows its parent.
 */
using MMLibM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using Forms = System.Windows.Forms;
using Data = BeldaTecExt;

namespace BeldaTec
{
    /// <summary>
    /// Functions to manage the Wizard13Applications window.
    /// </summary>
    public partial class Wizard13Applications : WindowBase
    {
        private Window inParent;
        private WizardDriver inWizardDriver;
        private bool isVisible = true;
        private bool started = false, ended = false;
        private const string myName = "Wizard13Applications";

        public Wizard13Applications(Window parent, WizardDriver wizardDriver)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myName;

            this.Title = MMLibW.Variables.executableName;
            inParent = parent;
            inWizardDriver = wizardDriver;

            sourceData.Content = "";
            sourceName.Content = MMLibM.Variables.traceLocale;

            progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;

            ShowMessage("", true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReadApplications();
            started = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            if(isVisible) return;

            isVisible = true;

            MMLibM.Variables.traceLocale = myName;
            ShowMessage("", true);
            ReadApplications();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close without Back, Next or Exit still hides this page and brings back the parent.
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
            // Clear any previous message
            ShowMessage("", true);

            // The clicked control's DataContext is the application row, and its AutomationAppId
            // chooses the record the dialog opens.
            int appId = ((Data.UserAutomationAppModel)((FrameworkElement)sender).DataContext).AutomationAppId;
            // Set before the dialog opens, so the page's next activation reruns the load and
            // clears the message.
            isVisible = false;

            ToolsApplicationEditDialog dlg = new ToolsApplicationEditDialog(this, appId);
            MMLibM.Display.CenterDialogCoordinates(this, dlg);
            var dlgResult = dlg.ShowDialog();
            // Only a true result from the modal dialog triggers an immediate reload; any other
            // result leaves the list untouched.
            if (dlgResult == true) ReadApplications();
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            // Clear any previous message
            ShowMessage("", true);

            isVisible = false;

            // -1 is passed in place of an AutomationAppId taken from a row.
            ToolsApplicationEditDialog dlg = new ToolsApplicationEditDialog(this, -1);
            MMLibM.Display.CenterDialogCoordinates(this, dlg);
            var dlgResult = dlg.ShowDialog();
            if (dlgResult == true) ReadApplications();
        }

        private void ReadApplications()
        {
            // The override applies the wait cursor across the whole application until it is reset
            // to null at the end of this method.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // DoEvents processes pending window messages so the wait cursor is drawn before the
            // read blocks the thread.
            Forms.Application.DoEvents();

            List<Data.UserAutomationAppModel> appList = new List<Data.UserAutomationAppModel>();
            Data.UserAutomationApp readHandler = new Data.UserAutomationApp();
            // -1 and an empty string are passed as the read arguments. On failure the old list
            // stays on screen and only a red message appears.
            if (!readHandler.Read(-1, ref appList, ""))
            {
                ShowMessage("Could not list the contacts", true);
            }
            else
            {
                // Clearing before adding keeps one entry per application across repeated reloads.
                ApplicationSelections.Items.Clear();
                foreach (Data.UserAutomationAppModel model in appList)
                    ApplicationSelections.Items.Add(model);
            }
            // The cursor is reset after both the success and the failure branch, so the normal
            // cursor returns either way.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// A message of only spaces counts as empty and hides the label rather than showing a blank
        /// bar.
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
