/*
 * Shows a menu of icon buttons, each passing a fixed keyword to MMLibM.SpinOffs.SpinMine through
 * RunJobNow and showing the returned message in a status label. The constructor saves the global
 * MMLibM.Variables.traceLocale and replaces it with this class name, and the go-back handler puts
 * the saved value back before closing. ShowMessage is the one place that styles the status label:
 * blue for information, red for errors, and hidden when the text is empty.
 */
using System;
using System.Data.SqlTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BeldaTec
{
    public partial class SpinOffMenuDialog : WindowBase
    {
        private Window inParent;

        private const string myClass = "SpinOffMenuDialog";

        /// <summary>
        /// Trace locale that was in force before this dialog opened, written back by
        /// ButtonGoBack_Click.
        /// </summary>
        private string saveTraceLocale = "";

        public SpinOffMenuDialog(Window parent)
        {
            InitializeComponent();
            // The old value is read before the class name overwrites it; reversing these two lines
            // would make the restore put this dialog's own name back.
            this.saveTraceLocale = MMLibM.Variables.traceLocale;
            MMLibM.Variables.traceLocale = myClass;
            this.inParent = parent;
            this.Topmost = false;
            // The opening prompt uses the information style, so the label starts out blue and
            // visible.
            ShowMessage("Please click on an icon to run it", false);
            return;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;

            return;
        }

        private void ButtonGoBack_Click(object sender, RoutedEventArgs e)
        {
            // The locale is restored only on this path; closing the window another way leaves this
            // class name in the global setting.
            MMLibM.Variables.traceLocale = this.saveTraceLocale;
            this.Close();
            return;
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            MMLibM.Instructions myInstructions = new MMLibM.Instructions(this, "rentetor-spin-off");
            myInstructions.Show();
            return;
        }

        private void ButtonDesigner_Click(object sender, RoutedEventArgs e)
        {
            // The icon handlers differ only in the keyword they hand to RunJobNow.
            RunJobNow("mellevan");
            return;
        }

        private void ButtonDashboard_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("selnotec");
            return;
        }

        private void ButtonReporter_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("evdenex");
            return;
        }

        private void ButtonLauncher_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmautolauncher");
            return;
        }

        private void ButtonService_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmautoservice");
            return;
        }

        private void ButtonIdleBird_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmidlebird");
            return;
        }

        private void ButtonIdleCar_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmidlecar");
            return;
        }

        private void ButtonIdleTime_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmidletime");
            return;
        }

        private void ButtonAdmin_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("zalnetor");
            return;
        }

        private void ButtonBackup_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmdbbackup");
            return;
        }

        private void RunJobNow(string keyword)
        {
            // The wait text is set first, so the label holds it until SpinMine returns and the
            // result message replaces it.
            ShowMessage("Please wait...", false);
            MMLibM.SpinOffs mmSpinOffs = new MMLibM.SpinOffs();
            // SpinMine's return value only chooses the colour: the same errMsg is shown in blue on
            // success and in red on failure. The exeTagFile output is not read here.
            if (mmSpinOffs.SpinMine(keyword, out string errMsg, out string exeTagFile))
                ShowMessage(errMsg, false);
            else
                ShowMessage(errMsg, true);
            return;
        }

        private void ShowMessage(string message, bool error = true)
        {
            // The content is cleared before the colour and visibility change, so the old text
            // never shows with the new style.
            this.labelStatusMsg.Content = "";
            if (error == false)
                this.labelStatusMsg.Background = Brushes.CadetBlue;
            else
                this.labelStatusMsg.Background = Brushes.Firebrick;
            message = message.Trim();
            // Text made only of spaces trims to empty and hides the label. Hidden still keeps the
            // label's layout space.
            if (message == "")
                this.labelStatusMsg.Visibility = Visibility.Hidden;
            else
                this.labelStatusMsg.Visibility = Visibility.Visible;
            this.labelStatusMsg.Content = message;
            return;
        }
    }
}
