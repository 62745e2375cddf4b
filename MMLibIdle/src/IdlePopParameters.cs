/*
 * A modal dialog for a parameter string of up to three space-separated tokens: an exit code, a
 * time in seconds and an optional beep. The constructor picks a logo based on the keyword, splits
 * the incoming string into the fields and validates them. When the time is a minute or more, it
 * shows it as minutes and seconds. Save rebuilds the string, writing "?" for an empty exit code or
 * time and joining minutes and seconds into a total of 1 to 3600 seconds. It appends beep and
 * drops trailing "?" placeholders before handing outCommand back with DialogResult true.
 */
using System;

using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using Newtonsoft.Json;

using MMLibM;
using MMLibD;
using Variables = MMLibM.Variables;
using System.Collections.Generic;

namespace MMLibIdle
{
    /// <summary>
    /// Interaction logic for IdlePopParameters.xaml
    /// </summary>
    public partial class IdlePopParameters : WindowBase
    {
        Window inParent;
        const string myName = "IdlePopParameters";

        public bool outChanged = false;
        public string outMessage = "";
        public string outCommand = "";

        public IdlePopParameters(Window parent, string keyword, string parameters)
        {
            InitializeComponent();

            Variables.traceLocale = myName;
            ShowMessage("", true);
            inParent = parent;

            sourceData.Content = "";
            sourceName.Content = Variables.traceLocale;

            // logo
            Uri uri = new Uri("pack://application:,,,/MMLibIdle;Component/Images/Icons/MMIdleApps40.png");

            // The general apps icon is used unless the keyword matches one of the three names
            // exactly (case-sensitive).
            switch (keyword)
            {
                case "mmidlebird": uri = new Uri("pack://application:,,,/MMLibIdle;Component/Images/Applications/MMIdleBird40.png"); break;
                case "mmidlecar": uri = new Uri("pack://application:,,,/MMLibIdle;Component/Images/Applications/MMIdleCar40.png"); break;
                case "mmidletime": uri = new Uri("pack://application:,,,/MMLibIdle;Component/Images/Applications/MMIdleTime40.png"); break;
            }
            mmLogo.Source = new System.Windows.Media.Imaging.BitmapImage(uri);

            // exit code, minutes, seconds

            parameters = parameters.Trim();
            if (parameters == "") return;

            // Splits on spaces and NUL characters. Repeated spaces produce empty entries, which
            // are removed below. Example: "5  90" gives ["5","","90"], then ["5","90"].
            string[] segment = parameters.Split(new char[] { ' ', '\0' });
            if (segment.Length < 1) return;

            List<string> parts = segment.ToList();
            // Iterating backwards lets RemoveAt run without shifting entries that have not been
            // visited yet.
            for (int i = parts.Count -1; i >= 0; i--) if (parts[i] == "") parts.RemoveAt(i);
            
            // A "?" or "\" in a position is a placeholder and leaves that field empty.
            if (parts.Count > 0 && parts[0] != " " && parts[0] != "?" && parts[0] != "\\") textExitCode.Text = parts[0];
            // The second token is a total in seconds. It goes into textSeconds first and may be
            // split into minutes further down.
            if (parts.Count > 1 && parts[1] != "" && parts[1] != "?" && parts[1] != "\\") textSeconds.Text = parts[1];
            if (parts.Count > 2 && parts[2] != "" && parts[2] != "?" && parts[2] != "\\")
            {
                // The third token is accepted only as beep, in any case. Anything else shows an
                // error and leaves the box unchecked.
                if (parts[2].ToLower() == ("beep")) checkBoxBeeps.IsChecked = true;
                else ShowMessage("Invalid beeps argument");
            }
            
            int seconds = 0;
            int exitCode = 0;
            // Only the first failing check shows a message. After any failure, the minutes
            // conversion is skipped and the raw value stays in textSeconds.
            if(parts.Count > 3)
            {
                ShowMessage("There are too many parameters amd possible loss");
            }
            else if (textExitCode.Text != "" && !(int.TryParse(textExitCode.Text, out exitCode) && exitCode >= 0))
            {
                ShowMessage("Invalid exit code");
            }
            else if (textSeconds.Text != "" && !(int.TryParse(textSeconds.Text, out seconds) && seconds >= 1 && seconds <= 3600))
            {
                ShowMessage("Invalid time (seconds)");
            } 
            else
            {
                // Example: 150 seconds gives minutes 2, so the fields show 2 and 30. A value under
                // 60 stays in the seconds field and minutes stays empty.
                int minutes = seconds / 60;

                if(minutes > 0)
                {
                    int remainingSeconds = seconds - (minutes * 60);
                    textMinutes.Text = minutes.ToString();
                    textSeconds.Text = remainingSeconds.ToString();
                }
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ShowInTaskbar = false;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            outMessage = "Assist cancelled";
            DialogResult = false;
            this.Close();
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed values are written back so the checks below match what the user sees.
            textExitCode.Text = textExitCode.Text.Trim();
            textMinutes.Text = textMinutes.Text.Trim();
            textSeconds.Text = textSeconds.Text.Trim();

            outCommand = "";
            int exitCode = 0;

            // The "?" placeholder keeps the time in the second position when no exit code is
            // given.
            if(textExitCode.Text == "")
            {
                outCommand += "? ";
            }
            else if(!int.TryParse(textExitCode.Text, out exitCode) || exitCode < 0)
            {
                ShowMessage("Invalid exit code", true);
                return;
            } else
            {
                outCommand = outCommand + exitCode.ToString() + " ";
            }

            int minutes, seconds;
            // If both time fields are empty, the time slot becomes "?". If only one is empty, that
            // one counts as zero.
            if (textMinutes.Text == "" && textSeconds.Text == "")
            {
                outCommand += "? ";
            }
            else
            {
                if (textMinutes.Text == "")
                {
                    minutes = 0;
                } 
                else if (!int.TryParse(textMinutes.Text, out minutes) || minutes < 0)
                {
                    ShowMessage("Invalid minutes", true);
                    return;
                }

                if (textSeconds.Text == "")
                {
                    seconds = 0;
                }
                else if (!int.TryParse(textSeconds.Text, out seconds) || seconds < 0)
                {
                    ShowMessage("Invalid seconds", true);
                    return;
                }

                // exitCode is reused here to hold the total in seconds. Example: 2 minutes and 30
                // seconds gives 150. 61 minutes gives 3660, which is rejected below.
                exitCode = minutes * 60 + seconds;

                if (exitCode < 1)
                {
                    ShowMessage("Total time is invalie", true);
                    return;
                }
                else if (exitCode > 3600)
                {
                    ShowMessage("Total time exceeds 1 hour", true);
                    return;
                }
                else
                {
                    outCommand = outCommand + exitCode.ToString() + " ";
                }
            }

            // beep is always the third token, after the exit code and time or their placeholders.
            if (checkBoxBeeps.IsChecked == true) outCommand += "beep ";

            // If every field is empty and the box is unchecked, the result is the empty string,
            // not "? ?".
            if (textExitCode.Text == "" && textMinutes.Text == "" && textSeconds.Text == "" && checkBoxBeeps.IsChecked == false)
            {
                outCommand = "";
            }
            else
            {
                outCommand = outCommand.Trim();
            }

            // Each pass removes one trailing "?" together with the space before it. Two passes can
            // drop both placeholders. Example: "5 ?" becomes "5". A placeholder in the middle, as
            // in "? 90 beep", stays.
            if (outCommand.Length > 0 && outCommand.Substring(outCommand.Length - 1, 1) == "?") outCommand = outCommand.Substring(0, outCommand.Length - 2);
            if (outCommand.Length > 0 && outCommand.Substring(outCommand.Length - 1, 1) == "?") outCommand = outCommand.Substring(0, outCommand.Length - 2);

            outCommand = outCommand.Trim();

            // The dialog reports a change even when the result is empty.
            outChanged = true;
            outMessage = "";
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// An empty message hides the label. The error flag picks Firebrick, otherwise CadetBlue is
        /// used.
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
