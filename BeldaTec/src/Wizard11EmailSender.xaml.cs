/*
 * Shows one wizard page for the sender email address: it fills a text box from the stored user
 * preference and lets the user open a setup window to change it. Back and Next pass the step to
 * the shared WizardDriver and close this page. Exit, or a close from the window frame, hides the
 * page and shows the parent. Opening the setup window hides this page and clears isVisible, so the
 * next activation rereads the preference and shows any change.
 */
using MMLibM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BeldaTec
{
    /// <summary>
    /// Functions to manage the Wizard11EmailSender window.
    /// </summary>
    public partial class Wizard11EmailSender : WindowBase
    {
        private Window inParent;
        private WizardDriver inWizardDriver;
        /// <summary>
        /// Cleared while another window is shown in this page's place; Window_Activated reloads
        /// once on return and then sets it back.
        /// </summary>
        private bool isVisible = true;
        private bool started = false, ended = false;
        private const string myName = "Wizard11EmailSender";

        public Wizard11EmailSender(Window parent, WizardDriver wizardDriver)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myName;

            this.Title = MMLibW.Variables.executableName;
            inParent = parent;
            inWizardDriver = wizardDriver;

            sourceData.Content = "";
            sourceName.Content = MMLibM.Variables.traceLocale;

            // Fills the bar to the share of steps reached, counting the current step: with Maximum
            // 100, wizardCurrent 2 and wizardCount 5 it gives 100 * 3 / 5 = 60.
            progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;

            ShowMessage("", true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReadPreference();
            buttonEditEmail.Focus();
            started = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Activation fires on every switch back to this window, so the reload runs only after
            // ButtonEditEmail_Click has cleared isVisible.
            if(isVisible) return;

            isVisible = true;

            MMLibM.Variables.traceLocale = myName;
            ShowMessage("", true);
            ReadPreference();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close from the title bar or system menu arrives with ended still false, so the
            // parent is shown again; closes started by a button skip this.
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
            // ended is set first because Close raises Window_Closing, which would otherwise call
            // ReturnToParent a second time.
            ended = true;
            ReturnToParent();
            this.Close();
        }

        private void ReturnToParent()
        {
            this.Hide();
            inParent.Show();
        }

        private void ButtonEditEmail_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            this.Hide();
            isVisible = false;
            ToolsSetup toolsSetup = new ToolsSetup(this);
            MMLibM.Display.CloneWindowCoordinates(this, toolsSetup);
            toolsSetup.Show();
        }

        private void ReadPreference()
        {
            // The grey placeholder is written first, so a failed read or an empty stored value
            // leaves it in place.
            textSenderEmail.Text = "Sender's Email";
            textSenderEmail.Foreground = System.Windows.Media.Brushes.LightGray;

            PreferencesModel pref;
            UserPreferencesReadWrite prefReadWrite = new UserPreferencesReadWrite();
            string errorMsg;
            if(!prefReadWrite.ReadPreference(out pref, out errorMsg, "SenderEmailAddress", MMLibW.Variables.applicationId, MMLibW.Variables.executableId))
            {
                labelStatusMsg.Content = errorMsg;
                return;
            }
            // Only a non-empty stored address replaces the placeholder, and it is shown in black
            // to set it apart.
            if(pref.Value != "")
            {
                textSenderEmail.Text = pref.Value;
                textSenderEmail.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// error defaults to true and picks a red background, while false picks grey. Text that is
        /// empty after trimming hides the label instead of showing an empty coloured bar.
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
