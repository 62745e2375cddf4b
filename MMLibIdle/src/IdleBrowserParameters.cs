/*
 * A modal dialog for editing one free-text parameter string. The constructor trims the incoming
 * text, checks its double quotes and puts it in the text box. Save applies the same quote rule
 * again and hands the result to the caller through the public out fields, with DialogResult true.
 * Cancel sets DialogResult false and leaves outChanged false. The quote rule is: text that
 * contains a space gets wrapped in double quotes unless both ends are already quoted, and a quote
 * at only one end is reported as unbalanced.
 */
using System;

using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;

using MMLibM;
using MMLibD;
using Variables = MMLibM.Variables;

namespace MMLibIdle
{
    /// <summary>
    /// Interaction logic for IdleBrowserParameters.xaml
    /// </summary>
    public partial class IdleBrowserParameters : WindowBase
    {
        Window inParent;
        /// <summary>
        /// Written into Variables.traceLocale when the window is built and shown in sourceName.
        /// </summary>
        const string myName = "IdleBrowserParameters";

        /// <summary>
        /// The caller reads these fields after the dialog closes; only Save sets outChanged to
        /// true.
        /// </summary>
        public bool outChanged = false;
        public string outMessage = "";
        public string outCommand = "";

        public IdleBrowserParameters(Window parent, string keyword, string parameters)
        {
            InitializeComponent();

            Variables.traceLocale = myName;
            ShowMessage("", true);
            inParent = parent;

            sourceData.Content = "";
            sourceName.Content = Variables.traceLocale;

            parameters = parameters.Trim();
            // Empty input returns early and skips the quote checks, so the text box keeps its
            // designed content.
            if (parameters == "") return;

            bool addQuotes = false;
            if (parameters.IndexOf(" ") >= 0) addQuotes = true;

            // Text of one character is taken as it is, because its first and last characters are
            // the same character.
            if (parameters.Length >= 2)
            {
                // Example: input "a b with no closing quote is reported, yet it is still placed in
                // the box unchanged so the user can correct it.
                if ((parameters.Substring(0, 1) == "\"" && parameters.Substring(parameters.Length - 1, 1) != "\"") || (parameters.Substring(0, 1) != "\"" && parameters.Substring(parameters.Length - 1, 1) == "\""))
                {
                    ShowMessage("Parameter quotes are inbalanced", true);
                }
                else
                {
                    // Example: a b becomes "a b", and the blue info message tells the user the
                    // text was changed.
                    if (addQuotes && parameters.Substring(0, 1) != "\"" && parameters.Substring(parameters.Length - 1, 1) != "\"")
                    {
                        parameters = "\"" + parameters + "\"";
                        ShowMessage("Parameter quotes were added", false);
                    }
                }
            }
            textParameters.Text = parameters;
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
        private void ButtonClearParameters_Click(object sender, RoutedEventArgs e)
        {
            textParameters.Text = "";
        }
        private void ButtonCopyParameters_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(textParameters.Text);
        }
        private void ButtonPasteParameters_Click(object sender, RoutedEventArgs e)
        {
            textParameters.Text = Clipboard.GetText();
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed text is written back to the box, so every check below works on what the
            // user sees.
            textParameters.Text = textParameters.Text.Trim();

            bool addQuotes = false;
            if (textParameters.Text.IndexOf(" ") >= 0) addQuotes = true;

            if (textParameters.Text.Length >= 2)
            {
                // Branch order matters here. A pair of quotes on its own counts as empty, and text
                // quoted at both ends is accepted before the space rule, so "a b" is not wrapped
                // twice. Text with no space and no quotes matches no branch and passes unchanged.
                if (textParameters.Text == "\"\"") textParameters.Text = "";
                else if (textParameters.Text.Substring(0, 1) == "\"" && textParameters.Text.Substring(textParameters.Text.Length - 1, 1) == "\"")
                {
                    // no problem
                }
                else if (addQuotes && textParameters.Text.Substring(0, 1) != "\"" && textParameters.Text.Substring(textParameters.Text.Length - 1, 1) != "\"")
                {
                    textParameters.Text = "\"" + textParameters.Text + "\"";
                }
                else if (textParameters.Text.Substring(0, 1) == "\"" || textParameters.Text.Substring(textParameters.Text.Length - 1, 1) == "\"")
                {
                    ShowMessage("Parameter quotes are inbalanced", true);
                    return;
                }
            }

            // An empty string is a valid result and still counts as a change.
            outCommand = textParameters.Text;
            outChanged = true;
            outMessage = "";
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// With error true (the default) the label is Firebrick, otherwise CadetBlue. An empty or
        /// blank message hides the label.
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
