/*
 * Shows the final wizard page, with a progress bar, two legal notice labels and the same Back,
 * Next and Exit buttons as the other pages. Back and Next pass the move to the WizardDriver before
 * closing. Exit, or a close from the window frame, hides the page and shows the parent.
 */
using MMLibM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BeldaTec
{
    /// <summary>
    /// Functions to manage the Wizard99End window.
    /// </summary>
    public partial class Wizard99End : WindowBase
    {
        private Window inParent;
        private WizardDriver inWizardDriver;
        /// <summary>
        /// isVisible guards the work done on reactivation. ended records that a button already
        /// chose the next window, so closing skips the return to the parent.
        /// </summary>
        private bool isVisible = true, ended = false;
        private const string myName = "Wizard99End";

        #region Initialization
        public Wizard99End(Window parent, WizardDriver wizardDriver)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = myName;

            this.Title = MMLibW.Variables.executableName;
            inParent = parent;
            inWizardDriver = wizardDriver;

            sourceData.Content = "";
            sourceName.Content = MMLibM.Variables.traceLocale;

            labelLegal1.Content = Constants.copyright + ". All Rights Reserved. ";
            labelLegal2.Content = "DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of DalraDor LLC. ";

            progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;
            // Focus is set here in the constructor, since this page has no Loaded handler.
            buttonNext.Focus();
        }
        #endregion Initialization

        #region UI Management
        private void Window_Activated(object sender, EventArgs e)
        {
            // On reactivation this page only restores the trace name, because it has no data to
            // reload.
            if (isVisible) return;

            isVisible = true;

            MMLibM.Variables.traceLocale = myName;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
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

        #endregion UI Management
    }
}
