/*
 * Loads the user's preferences into a tabbed setup window, lets the user edit them, and writes
 * back only the entries whose values changed. Window_Rendered reads the stored list into oldList,
 * copies each entry into newList in the same order, resets the controls to defaults and then
 * passes every keyword and value through ImportPreferences into its control. On Save, Validate
 * runs the per-tab validators, which trim and check their fields and push each value back into
 * newList through ExportPreferences. Save then compares newList with oldList index by index,
 * writes the changed entries and hands newList to the startup preferences. The started flag keeps
 * the radio-button handlers quiet while code, not the user, is setting the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MMLibD;
using MMLibM;
using MMLibW;

namespace BeldaTec {
    public partial class ToolsSetup:WindowBase {
        // Standard instance variables used in data collection by most Windows parameters
        private const string myClass = "ToolsSetup";
        /// <summary>
        /// Window_Activated returns at once while this is true, and sets it back to true after it
        /// refreshes the trace locale and clears the status message.
        /// </summary>
        private bool isVisible = true; // Visible because focus event work
        /// <summary>
        /// Stays false until Window_Rendered has filled every control, and the reset and clear
        /// buttons set it to false around their work. The Checked handlers return early while it is
        /// false, so setting a radio button from code does not blank file names or open the folder
        /// dialog.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// The window that opened this one; ReturnToParent copies this window's position to it and
        /// shows it again, so it must not be null.
        /// </summary>
        private System.Windows.Window inParent;
        /// <summary>
        /// True while the plain textPassword box is visible and false while the masked passwordBox
        /// is; the key and label handlers use it to pick which control gets focus.
        /// </summary>
        private bool showingPassword = false;
        /// <summary>
        /// Set by ExportPreferences when a keyword is not in newList. Validate clears it first and
        /// checks it after every validator has run, so several missing keywords add up to one
        /// failure.
        /// </summary>
        private bool fatalError = false;
        /// <summary>
        /// The preferences exactly as ReadAll returned them; Save uses them as the baseline to
        /// decide which entries changed.
        /// </summary>
        public List<PreferencesModel> oldList = new List<PreferencesModel>();
        /// <summary>
        /// Built from oldList in the same order, and the validators overwrite its Value fields;
        /// Save depends on index i meaning the same preference in both lists.
        /// </summary>
        public List<PreferencesModel> newList = new List<PreferencesModel>();
        /// <summary>
        /// Gathers the changed entries that Save hands to Write; it is appended to on each Save
        /// call and never cleared here.
        /// </summary>
        public List<PreferencesModel> preferencesList = new List<PreferencesModel>();
        public ToolsSetup(System.Windows.Window parent) {
            InitializeComponent();
            // The trace locale is set before anything else runs so that later logging from this
            // window is tagged with this class name.
            MMLibM.Variables.traceLocale = myClass; // Because this is first window data is shown
            Title = Constants.pageTitle;
            inParent = parent;
            sourceData.Content = "";
            sourceName.Content = MMLibM.Variables.traceLocale;
            // An empty message hides the status label, so the window opens with no banner.
            ShowMessage("", true);
        }

        // ANY NEW TAB PLACES must potentially share their data to the user preferences file as it is written out.
        // The matching routine is ImportPreferences
        private void Window_Rendered(object sender, EventArgs e) {
            // The two -1 arguments are passed to ReadAll as they stand. On failure the error is
            // shown, Save is disabled and started stays false, so the controls keep their
            // design-time state.
            UserPreferencesReadWrite loadUpPreferences = new UserPreferencesReadWrite();
            if(!loadUpPreferences.ReadAll(ref oldList, out string errorMsg, -1, -1)) {
                ShowMessage(errorMsg, true);
                buttonSave.IsEnabled = false;
                return;
            }
            // Each entry is cloned in list order, so newList lines up with oldList index by index,
            // as Save requires.
            foreach(PreferencesModel one in oldList) {
                PreferencesModel transferQuery = (PreferencesModel)one.Clone();
                newList.Add(transferQuery);
            }
            // Clear things out
            ClearEmail();
            ResetReports();
            ResetSubmission();
            // started is still false here, so the radio-button Checked handlers triggered by
            // ImportPreferences return without side effects.
            foreach(PreferencesModel one in newList) ImportPreferences(one.Keyword, one.Value);
            // Runs after the email fields are filled, so the test button reflects the loaded
            // sender address and password.
            ReviseTestButton();
            started = true;
        }

        // ANY NEW TAB PLACES must potentially share their data to the user preferences file as it is written out.
        // The matching routine is Save
        private void ImportPreferences(string keyword, string value) {
            // The keyword match is case-sensitive, and any keyword not listed is ignored. Yes/no
            // values are compared after ToLower, while the report type values are compared
            // exactly.
            switch(keyword) {
                case "LauncherPollingHours":
                    textLauncherPollingHours.Text = value;
                    break;
                case "LauncherPollingMinutes":
                    textLauncherPollingMinutes.Text = value;
                    break;
                case "LauncherPollingSeconds":
                    textLauncherPollingSeconds.Text = value;
                    break;
                case "LauncherRefreshHours":
                    textLauncherRefreshHours.Text = value;
                    break;
                case "LauncherRefreshMinutes":
                    textLauncherRefreshMinutes.Text = value;
                    break;
                case "LauncherRefreshSeconds":
                    textLauncherRefreshSeconds.Text = value;
                    break;
                case "ServicePollingHours":
                    textServicePollingHours.Text = value;
                    break;
                case "ServicePollingMinutes":
                    textServicePollingMinutes.Text = value;
                    break;
                case "ServicePollingSeconds":
                    textServicePollingSeconds.Text = value;
                    break;
                case "ServiceRefreshHours":
                    textServiceRefreshHours.Text = value;
                    break;
                case "ServiceRefreshMinutes":
                    textServiceRefreshMinutes.Text = value;
                    break;
                case "ServiceRefreshSeconds":
                    textServiceRefreshSeconds.Text = value;
                    break;
                case "SenderSMTPHost":
                    textSmtpHost.Text = value;
                    break;
                case "SenderSMTPPort":
                    textSmtpPort.Text = value;
                    break;
                case "SenderSMTPTimeout":
                    textSmtpTimeout.Text = value;
                    break;
                case "SenderEnableSSL":
                    // A value that is neither "true" nor "false" leaves both SSL radios as
                    // ClearEmail left them, unchecked. ValidateEmail then exports nothing for this
                    // keyword, so its value in newList stays as read.
                    if(value.ToLower() == "true") radioSslYes.IsChecked = true;
                    if(value.ToLower() == "false") radioSslNo.IsChecked = true;
                    break;
                case "SenderDefaultCredentials":
                    if(value.ToLower() == "true") radioDefaultCredentialsYes.IsChecked = true;
                    if(value.ToLower() == "false") radioDefaultlCredentialsNo.IsChecked = true;
                    break;
                case "SenderEmailAddress":
                    textSenderEmail.Text = value;
                    // The watermark label sits over the empty text box, so it is hidden as soon as
                    // there is a loaded address.
                    if(textSenderEmail.Text != "") labelSenderEmail.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case "SenderEmailPassword":
                    // The same value goes into both password controls so that they agree whichever
                    // one is visible.
                    textPassword.Text = value;
                    passwordBox.Password = value;
                    if(textPassword.Text != "") labelSenderPassword.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case "ReportingFolder":
                    textFileFolder.Text = value;
                    // An empty folder means the default location, so "" selects Yes and any path
                    // selects No; ValidateReporting writes "" back when Yes is chosen.
                    if(value == "") radioDefaultReportFolderYes.IsChecked = true;
                    else radioDefaultReportFolderNo.IsChecked = true;
                    break;
                case "JobsSubmissionFile":
                    textSubmissionReportFile.Text = value;
                    break;
                case "JobsSubmissionTime":
                    // Unlike the SSL case, any value other than "true", in any letter case,
                    // selects No.
                    if(value.ToLower() == "true") radioSubmissionTimeYes.IsChecked = true;
                    else radioSubmissionTimeNo.IsChecked = true;
                    break;
                case "JobsSubmissionType":
                    // None is checked first as the fallback. For example "XLSX" matches none of
                    // the exact comparisons, so None stays checked, and saving then stores "".
                    radioSubmissionNone.IsChecked = true;
                    if(value == "xlsx") radioSubmissionExcel.IsChecked = true;
                    if(value == "csv") radioSubmissionCSV.IsChecked = true;
                    if(value == "either") radioSubmissionEither.IsChecked = true;
                    break;
                case "JobsPendingFile":
                    textPendingReportFile.Text = value;
                    break;
                case "JobsPendingTime":
                    if(value.ToLower() == "true") radioPendingTimeYes.IsChecked = true;
                    else radioPendingTimeNo.IsChecked = true;
                    break;
                case "JobsPendingType":
                    radioPendingNone.IsChecked = true;
                    if(value == "xlsx") radioPendingExcel.IsChecked = true;
                    if(value == "csv") radioPendingCSV.IsChecked = true;
                    if(value == "either") radioPendingEither.IsChecked = true;
                    break;
                case "JobsSummaryFile":
                    textSummaryReportFile.Text = value;
                    break;
                case "JobsSummaryTime":
                    if(value.ToLower() == "true") radioSummaryTimeYes.IsChecked = true;
                    else radioSummaryTimeNo.IsChecked = true;
                    break;
                case "JobsSummaryType":
                    radioSummaryNone.IsChecked = true;
                    if(value == "xlsx") radioSummaryExcel.IsChecked = true;
                    if(value == "csv") radioSummaryCSV.IsChecked = true;
                    if(value == "either") radioSummaryEither.IsChecked = true;
                    break;
                case "ReportingCSVDelimeter":
                    // The custom-delimiter box is cleared and disabled first; only the fallback
                    // branch fills and enables it again.
                    textCSVDelimeter.Text = "";
                    textCSVDelimeter.IsEnabled = false;
                    if(value == "Tilde") radioCSVTilde.IsChecked = true;
                    else if(value == "Comma") radioCSVComma.IsChecked = true;
                    else if(value == "Semicolon") radioCSVSemicolon.IsChecked = true;
                    else if(value == "Tab") radioCSVTab.IsChecked = true;
                    else if(value == "Space") radioCSVSpace.IsChecked = true;
                    else {
                        // Any value that is not one of the five names counts as a custom
                        // delimiter. For example "|" checks Other and puts "|" in the text box,
                        // and an empty value checks Other with an empty box.
                        radioCSVOther.IsChecked = true;
                        textCSVDelimeter.Text = value;
                        textCSVDelimeter.IsEnabled = true;
                    }
                    break;
                case "ReportingCSVQualifier":
                    // Double is the fallback for every value except "Single" and "None".
                    radioCSVDouble.IsChecked = true;
                    if(value == "Single") radioCSVSingle.IsChecked = true;
                    if(value == "None") radioCSVNone.IsChecked = true;
                    break;
            }
        }

        // This gets control back if the child had its own window and has now ventured back here.
        private void Window_Activated(object sender, EventArgs e) {
            // Only acts once isVisible has been set to false; it then restores the trace locale
            // for this window and clears the message.
            if(isVisible) return;
            isVisible = true;
            MMLibM.Variables.traceLocale = myClass;
            ShowMessage("", true);
        }

        // Close via the "X" button
        private void Window_Closing(object sender, CancelEventArgs e) {
            // Closing from the title bar hides this window and brings the parent back; the close
            // is not cancelled.
            ReturnToParent();
        }

        // Close via the Cancel button
        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            ReturnToParent();
            Close();
        }

        private void ButtonInstructions_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Opens the help window for this setup topic without blocking, so this window stays
            // usable.
            Instructions popup = new Instructions(this, "rentetor-setup-options");
            popup.Show();
        }

        // Save is requested
        private void ButtonSave_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Validate selects each tab in turn and leaves the failing one selected with its
            // message, and the window stays open on any failure. Save only runs when every field
            // passes and every keyword was found in newList.
            if(!Validate()) return;
            if(!Save()) return;
            ReturnToParent();
            Close();
        }

        // Get back to the calling window
        private void ReturnToParent() {
            // Hidden first, then the position is copied to the parent before the parent is shown,
            // so the parent appears where this window was.
            Hide();
            Display.RestoreWindowCoordinates(this, inParent);
            inParent.Show();
        }

        ///  <summary>
        ///  Start of tab 1  -  Email Server Information
        ///  </summary>
        ///  <param name="sender"></param>
        ///  <param name="e"></param>
        private void LabelSenderEmail_MouseEnter(object sender, MouseEventArgs e) {
            // Moving the mouse over the watermark hides it and moves focus into the field under
            // it, so the user can type there at once.
            ShowMessage("");
            labelSenderEmail.Visibility = System.Windows.Visibility.Hidden;
            textSenderEmail.Focus();
        }
        /// <summary>
        /// Runs for each key. The test button is revised before the Return check, so it follows
        /// every keystroke; Return trims the address and moves on to whichever password control is
        /// visible.
        /// </summary>
        private void TextSenderEmail_Click(object sender, KeyEventArgs e) {
            ShowMessage("");
            ReviseTestButton();
            if(e.Key != Key.Return) return;
            textSenderEmail.Text = textSenderEmail.Text.Trim();
            if(showingPassword) textPassword.Focus();
            else passwordBox.Focus();
        }
        private void TextSenderEmail_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            // Trimmed on leaving the field; if nothing remains, the watermark shows again and the
            // test button is disabled.
            textSenderEmail.Text = textSenderEmail.Text.Trim();
            if(textSenderEmail.Text == "") {
                labelSenderEmail.Visibility = System.Windows.Visibility.Visible;
                ReviseTestButton();
            }
        }
        /// <summary>
        /// Gaining focus hides the watermark whether the field is empty or not.
        /// </summary>
        private void TextSenderEmail_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            labelSenderEmail.Visibility = System.Windows.Visibility.Hidden;
            ReviseTestButton();
        }
        // Text password field doesn't have its own label section
        private void LabelSenderPassword_MouseEnter(object sender, MouseEventArgs e) {
            ShowMessage("");
            labelSenderPassword.Visibility = System.Windows.Visibility.Hidden;
            if(showingPassword) textPassword.Focus();
            else passwordBox.Focus();
        }
        /// <summary>
        /// The masked box is updated on every key so the two password controls hold the same text;
        /// ReviseTestButton reads textPassword.
        /// </summary>
        private void TextPassword_Click(object sender, KeyEventArgs e) {
            ShowMessage("");
            passwordBox.Password = textPassword.Text;
            ReviseTestButton();
            if(e.Key != Key.Return) return;
            // On Return the password is trimmed, copied to the masked box again, and focus goes
            // back to the sender address.
            textPassword.Text = textPassword.Text.Trim();
            passwordBox.Password = textPassword.Text;
            textSenderEmail.Focus();
        }
        private void TextPassword_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            // Only the plain box is trimmed here; an empty result shows the watermark and disables
            // the test button.
            textPassword.Text = textPassword.Text.Trim();
            if(textPassword.Text == "") {
                labelSenderPassword.Visibility = System.Windows.Visibility.Visible;
                ReviseTestButton();
            }
        }
        private void TextPassword_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            labelSenderPassword.Visibility = System.Windows.Visibility.Hidden;
            ReviseTestButton();
        }
        /// <summary>
        /// The mirror of TextPassword_Click: the masked value is copied into textPassword on each
        /// key, because ReviseTestButton and ValidateEmail only read textPassword.
        /// </summary>
        private void PasswordBox_Click(object sender, KeyEventArgs e) {
            ShowMessage("");
            textPassword.Text = passwordBox.Password;
            ReviseTestButton();
            if(e.Key != Key.Return) return;
            passwordBox.Password = passwordBox.Password.Trim();
            textPassword.Text = passwordBox.Password;
            textSenderEmail.Focus();
        }
        private void PasswordBox_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            // Trimmed and copied to the plain box, so both controls agree after the masked box
            // loses focus.
            passwordBox.Password = passwordBox.Password.Trim();
            textPassword.Text = passwordBox.Password;
            if(passwordBox.Password == "") {
                labelSenderPassword.Visibility = System.Windows.Visibility.Visible;
                ReviseTestButton();
            }
        }
        private void PasswordBox_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            labelSenderPassword.Visibility = System.Windows.Visibility.Hidden;
            ReviseTestButton();
        }
        /// <summary>
        /// Switches to the masked view. PasswordBox has no public caret property, so its non-public
        /// Select method is called by reflection with start equal to the text length and length 0;
        /// for "abc" that is Select(3, 0), which puts the caret after the last character.
        /// </summary>
        private void ButtonPasswordHide_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            showingPassword = false;
            buttonPasswordHide.Visibility = System.Windows.Visibility.Hidden;
            buttonPasswordShow.Visibility = System.Windows.Visibility.Visible;
            passwordBox.Visibility = System.Windows.Visibility.Visible;
            textPassword.Visibility = System.Windows.Visibility.Hidden;
            passwordBox.Password = textPassword.Text;
            int caretIndex = textPassword.Text.Length;
            int selectionLength = 0;
            passwordBox.GetType().GetMethod("Select",
               BindingFlags.Instance | BindingFlags.NonPublic)
               .Invoke(passwordBox, new object[] { caretIndex, selectionLength });
            passwordBox.Focus();
        }
        /// <summary>
        /// Switches to the plain view, copies the masked value in and puts the caret at the end
        /// before focusing.
        /// </summary>
        private void ButtonPasswordShow_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            showingPassword = true;
            buttonPasswordHide.Visibility = System.Windows.Visibility.Visible;
            buttonPasswordShow.Visibility = System.Windows.Visibility.Hidden;
            passwordBox.Visibility = System.Windows.Visibility.Hidden;
            textPassword.Visibility = System.Windows.Visibility.Visible;
            textPassword.Text = passwordBox.Password;
            textPassword.CaretIndex = textPassword.Text.Length;
            textPassword.Focus();
        }
        /// <summary>
        /// The test button and the received-test choices are enabled only when the sender address,
        /// password and test address are all non-empty, and the method returns that result. Nothing
        /// is trimmed here, so a field holding only spaces counts as filled.
        /// </summary>
        private bool ReviseTestButton() {
            if(textSenderEmail.Text == "" || textPassword.Text == "" || textTestEmail.Text == "") {
                buttonTestEmail.IsEnabled = false;
                stackReceivedTest.IsEnabled = false;
                return false;
            }
            buttonTestEmail.IsEnabled = true;
            stackReceivedTest.IsEnabled = true;
            return true;
        }
        /// <summary>
        /// Only the test address is checked here; ReviseTestButton is not called.
        /// </summary>
        private void TextTestEmail_Click(object sender, KeyEventArgs e) {
            ShowMessage("");
            if(textTestEmail.Text == "") buttonTestEmail.IsEnabled = false;
            else buttonTestEmail.IsEnabled = true;
        }
        private void ButtonTestEmail_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            // The test address is trimmed, rejected if empty, then checked for format before any
            // server settings are read.
            textTestEmail.Text = textTestEmail.Text.Trim();
            if(textTestEmail.Text == "") {
                ShowMessage("Email address is missing", true);
                return;
            }
            if(!Validations.EmailAddress(textTestEmail.Text, out string errorMsg)) {
                ShowMessage(errorMsg, true);
                return;
            }
            // ValidateEmail also selects the email tab and writes the current email fields into
            // newList, so a test send updates the values a later Save compares.
            if(!ValidateEmail()) return;
            string host = textSmtpHost.Text;
            // A failed parse leaves 0. ValidateEmail accepts empty port and timeout fields, so
            // they reach SendTestMail as 0.
            int.TryParse(textSmtpPort.Text, out int port);
            int.TryParse(textSmtpTimeout.Text, out int timeout);
            // IsChecked is a nullable bool; comparing with true treats unchecked and null alike as
            // false.
            bool enableSSL = radioSslYes.IsChecked == true;
            bool useDefaultCredentials = radioDefaultCredentialsYes.IsChecked == true;
            string senderEmail = textSenderEmail.Text;
            string password = textPassword.Text;
            SendEmail mail = new SendEmail();
            if(!mail.SendTestMail(textTestEmail.Text,
                       "Email Test", "Testing email sender's credentials",
                        host, port, timeout, enableSSL, useDefaultCredentials,
                        senderEmail, password, out errorMsg))
                ShowMessage(errorMsg, true);
            else ShowMessage("An email was sent, so please verify receipt of it", true);
        }
        private void ButtonClearEmail_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            // started is dropped while the fields are cleared, in the same way as the other reset
            // buttons.
            started = false;
            ClearEmail();
            started = true;
            ShowMessage("Email sender parameters are cleared", true);
        }
        /// <summary>
        /// Clear out all email things, set up for default saving of email parameters
        /// The numeric fields pass validation and write zeroes upon save
        /// </summary>
        private void ClearEmail() {
            // All four SSL and credential radios end up unchecked. ValidateEmail then exports
            // neither SenderEnableSSL nor SenderDefaultCredentials, so those entries keep whatever
            // value newList already holds.
            textSmtpHost.Text = "";
            textSmtpPort.Text = "";
            textSmtpTimeout.Text = "";
            radioSslYes.IsChecked = false;
            radioSslNo.IsChecked = false;
            radioDefaultCredentialsYes.IsChecked = false;
            radioDefaultlCredentialsNo.IsChecked = false;
            textSenderEmail.Text = "";
            textPassword.Text = "";
            passwordBox.Password = "";
            textTestEmail.Text = "";
            radioReceivedYes.IsChecked = false;
            radioReceivedNo.IsChecked = false;
        }
        /// <summary>
        /// End of tab 1
        /// </summary>

        /// <summary>
        /// Start of tab 2  -  Report specifications
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        // Report folder lookup button was pressed
        private void ButtonLookupFolder_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Only when a folder was chosen is No checked, and started is false at that point so
            // RadioDefaultReportFolderNo_Checked does not open the dialog a second time.
            ShowMessage("");
            if(!LookupFolder()) return;
            started = false; // Prevents exploding to event logic
            radioDefaultReportFolderNo.IsChecked = true;
            started = true;
        }
        /// <summary>
        /// A user choosing No opens the folder dialog at once; cancelling it blanks the folder but
        /// leaves No checked.
        /// </summary>
        private void RadioDefaultReportFolderNo_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if(!started) return; // We're not ready yet
            ShowMessage("");
            if(!LookupFolder()) textFileFolder.Text = "";
        }
        /// <summary>
        /// Choosing the default location discards any custom path.
        /// </summary>
        private void RadioDefaultReportFolderYes_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if(!started) return; // We're not ready yet
            ShowMessage("");
            textFileFolder.Text = "";
        }
        /// <summary>
        /// Lookup custom file folder for report files
        /// </summary>
        private bool LookupFolder() {
            // Uses the Windows Forms folder dialog rooted at the desktop. Any result other than OK
            // returns false and leaves textFileFolder as it was.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.Desktop;
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.Description = "Select report file folder";
            System.Windows.Forms.DialogResult dialogResult = folderBrowserDialog.ShowDialog();
            if(dialogResult != System.Windows.Forms.DialogResult.OK) return false;
            textFileFolder.Text = folderBrowserDialog.SelectedPath;
            return true;
        }
        /// <summary>
        /// Casually reacting to radio button selection change
        /// </summary>
        private void RadioSubmission_Checked(object sender, System.Windows.RoutedEventArgs e) {
            // None blanks the file name. Any other choice restores the default name only when the
            // box is empty, so a custom name such as "MyJobs" survives a switch from csv to xlsx.
            if(!started) return; // Not ready yet
            if(radioSubmissionNone.IsChecked == true) textSubmissionReportFile.Text = "";
            else if(textSubmissionReportFile.Text == "") textSubmissionReportFile.Text = "JobsSubmissionReport";
        }
        private void RadioPending_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if(!started) return; // Not ready yet
            if(radioPendingNone.IsChecked == true) textPendingReportFile.Text = "";
            else if(textPendingReportFile.Text == "") textPendingReportFile.Text = "JobsPendingReport";
        }
        private void RadioSummary_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if(!started) return; // Not ready yet
            if(radioSummaryNone.IsChecked == true) textSummaryReportFile.Text = "";
            else if(textSummaryReportFile.Text == "") textSummaryReportFile.Text = "JobsSummaryReport";
        }
        /// <summary>
        /// started is false during the reset so the Checked handlers do not rewrite the file names
        /// or open the folder dialog.
        /// </summary>
        private void ButtonResetReports_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            started = false; // To stop event handlers
            ResetReports();
            started = true;
            ShowMessage("Reporting parameters are reset to defaults", true);
        }
        /// <summary>
        /// The custom delimiter box is only editable while Other is chosen.
        /// </summary>
        private void RadioCSVOther_Checked(object sender, System.Windows.RoutedEventArgs e) {
            if(!started) return; // Not ready yet
            ShowMessage("");
            textCSVDelimeter.IsEnabled = true;
        }
        /// <summary>
        /// Leaving Other clears and disables the custom text so that a stale value is not exported.
        /// </summary>
        private void RadioCSVOther_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            if(!started) return; // Not ready yet
            ShowMessage("");
            textCSVDelimeter.Text = "";
            textCSVDelimeter.IsEnabled = false;
        }
        /// <summary>
        /// Defaults are the default folder, the three standard report file names, time No, type
        /// either, comma delimiter and double-quote qualifier.
        /// </summary>
        private void ResetReports() {
            textFileFolder.Text = "";
            radioDefaultReportFolderYes.IsChecked = true;
            textSubmissionReportFile.Text = "JobsSubmissionReport";
            radioSubmissionTimeNo.IsChecked = true;
            radioSubmissionEither.IsChecked = true;
            textPendingReportFile.Text = "JobsPendingReport";
            radioPendingTimeNo.IsChecked = true;
            radioPendingEither.IsChecked = true;
            textSummaryReportFile.Text = "JobsSummaryReport";
            radioSummaryTimeNo.IsChecked = true;
            radioSummaryEither.IsChecked = true;
            // Checking Comma unchecks Other, but callers run this with started false, so
            // RadioCSVOther_Unchecked returns early; the next two lines clear and disable the box
            // directly.
            radioCSVComma.IsChecked = true;
            textCSVDelimeter.Text = "";
            textCSVDelimeter.IsEnabled = false;
            radioCSVDouble.IsChecked = true;
        }
        /// <summary>
        /// End of tab 2
        /// </summary>

        /// <summary>
        /// Start of tab 3  -  Monitoring
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonResetSubmission_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowMessage("");
            started = false; // To stop event handlers
            ResetSubmission();
            started = true;
            ShowMessage("Submission parameters are reset to defaults", true);
        }
        /// <summary>
        /// End of tab 3
        /// </summary>
        private void ResetSubmission() {
            // Launcher and Service fields get the same defaults, split into whole hours, minutes
            // and seconds; a default of 1:05:30 would give "1", "5" and "30".
            textLauncherPollingHours.Text = Preferences.defaultPolling.Hours.ToString();
            textLauncherPollingMinutes.Text = Preferences.defaultPolling.Minutes.ToString();
            textLauncherPollingSeconds.Text = Preferences.defaultPolling.Seconds.ToString();
            textLauncherRefreshHours.Text = Preferences.defaultRefresh.Hours.ToString();
            textLauncherRefreshMinutes.Text = Preferences.defaultRefresh.Minutes.ToString();
            textLauncherRefreshSeconds.Text = Preferences.defaultRefresh.Seconds.ToString();
            textServicePollingHours.Text = Preferences.defaultPolling.Hours.ToString();
            textServicePollingMinutes.Text = Preferences.defaultPolling.Minutes.ToString();
            textServicePollingSeconds.Text = Preferences.defaultPolling.Seconds.ToString();
            textServiceRefreshHours.Text = Preferences.defaultRefresh.Hours.ToString();
            textServiceRefreshMinutes.Text = Preferences.defaultRefresh.Minutes.ToString();
            textServiceRefreshSeconds.Text = Preferences.defaultRefresh.Seconds.ToString();
        }
        /// <summary>
        /// Validators run in the order General, Email, Reporting, Submission, and the first to
        /// return false stops the chain. Values already exported by earlier validators stay in
        /// newList even if a later one fails.
        /// </summary>
        private bool Validate() {
            ShowMessage("");
            fatalError = false;
            if(!ValidateGeneral()) return false;
            // The email content doesn't have to exist
            if(!ValidateEmail()) return false;
            if(!ValidateReporting()) return false;
            if(!ValidateSubmission()) return false;
            // ExportPreferences does not make a validator return false, so a missing keyword is
            // only caught here after all validators finished.
            if(fatalError) return false; // Accumulated issues are fatal
            return true;
        }

        /// <summary>
        /// Start of tab 4  -  General Setup
        /// </summary>
        /// <returns></returns>
        private bool ValidateGeneral() {
            // Selects the General tab and always passes.
            tabItemGeneral.IsSelected = true;
            return true;
        }
        /// <summary>
        /// End of tab 4
        /// </summary>

        /// <summary>
        /// Start of tab 3  -  Monitoring
        /// </summary>
        /// <returns></returns>
        private bool ValidateSubmission() {
            // Each of the twelve fields is trimmed and a blank becomes "00". Hours must be 0 to 23
            // and minutes and seconds 0 to 59, then the combined interval must be at least the
            // preference minimum and at most one day.
            tabItemSubmission.IsSelected = true;
            // Collected what is to be verified
            textLauncherPollingHours.Text = textLauncherPollingHours.Text.Trim();
            textLauncherPollingMinutes.Text = textLauncherPollingMinutes.Text.Trim();
            textLauncherPollingSeconds.Text = textLauncherPollingSeconds.Text.Trim();
            textLauncherRefreshHours.Text = textLauncherRefreshHours.Text.Trim();
            textLauncherRefreshMinutes.Text = textLauncherRefreshMinutes.Text.Trim();
            textLauncherRefreshSeconds.Text = textLauncherRefreshSeconds.Text.Trim();
            textServicePollingHours.Text = textServicePollingHours.Text.Trim();
            textServicePollingMinutes.Text = textServicePollingMinutes.Text.Trim();
            textServicePollingSeconds.Text = textServicePollingSeconds.Text.Trim();
            textServiceRefreshHours.Text = textServiceRefreshHours.Text.Trim();
            textServiceRefreshMinutes.Text = textServiceRefreshMinutes.Text.Trim();
            textServiceRefreshSeconds.Text = textServiceRefreshSeconds.Text.Trim();
            if(textLauncherPollingHours.Text == "") textLauncherPollingHours.Text = "00";
            if(textLauncherPollingMinutes.Text == "") textLauncherPollingMinutes.Text = "00";
            if(textLauncherPollingSeconds.Text == "") textLauncherPollingSeconds.Text = "00";
            if(textLauncherRefreshHours.Text == "") textLauncherRefreshHours.Text = "00";
            if(textLauncherRefreshMinutes.Text == "") textLauncherRefreshMinutes.Text = "00";
            if(textLauncherRefreshSeconds.Text == "") textLauncherRefreshSeconds.Text = "00";
            if(textServicePollingHours.Text == "") textServicePollingHours.Text = "00";
            if(textServicePollingMinutes.Text == "") textServicePollingMinutes.Text = "00";
            if(textServicePollingSeconds.Text == "") textServicePollingSeconds.Text = "00";
            if(textServiceRefreshHours.Text == "") textServiceRefreshHours.Text = "00";
            if(textServiceRefreshMinutes.Text == "") textServiceRefreshMinutes.Text = "00";
            if(textServiceRefreshSeconds.Text == "") textServiceRefreshSeconds.Text = "00";
            // Zero days and 24 hours, that is one full day.
            TimeSpan dayLimit = new TimeSpan(0, 24, 0, 0, 0);
            // Here we go
            if(!int.TryParse(textLauncherPollingHours.Text, out int hours) || hours < 0 || hours > 23) {
                ShowMessage("Invalid Launcher Polling Hours");
                return false;
            }
            if(!int.TryParse(textLauncherPollingMinutes.Text, out int minutes) || minutes < 0 || minutes > 59) {
                ShowMessage("Invalid Launcher Polling Minutes");
                return false;
            }
            if(!int.TryParse(textLauncherPollingSeconds.Text, out int seconds) || seconds < 0 || seconds > 59) {
                ShowMessage("Invalid Launcher Polling Seconds");
                return false;
            }
            // For "1", "30" and "0" the interval is 1:30:00, which passes if it is not below
            // Preferences.minPolling; "0", "0", "0" gives zero and fails unless the minimum is
            // zero.
            if(new TimeSpan(0, hours, minutes, seconds, 0) < Preferences.minPolling || new TimeSpan(0, hours, minutes, seconds, 0) > dayLimit) {
                ShowMessage("Invalid Launcher Polling interval");
                return false;
            }
            // The same three variables are reused for each group, so each interval check uses the
            // values just parsed for that group.
            if(!int.TryParse(textLauncherRefreshHours.Text, out hours) || hours < 0 || hours > 23) {
                ShowMessage("Invalid Launcher Refresh Hours");
                return false;
            }
            if(!int.TryParse(textLauncherRefreshMinutes.Text, out minutes) || minutes < 0 || minutes > 59) {
                ShowMessage("Invalid Launcher Refresh Minutes");
                return false;
            }
            if(!int.TryParse(textLauncherRefreshSeconds.Text, out seconds) || seconds < 0 || seconds > 59) {
                ShowMessage("Invalid Launcher Refresh Seconds");
                return false;
            }
            if(new TimeSpan(0, hours, minutes, seconds, 0) < Preferences.minRefresh || new TimeSpan(0, hours, minutes, seconds, 0) > dayLimit) {
                ShowMessage("Invalid Launcher Refresh interval");
                return false;
            }
            if(!int.TryParse(textServicePollingHours.Text, out hours) || hours < 0 || hours > 23) {
                ShowMessage("Invalid Service Polling Hours");
                return false;
            }
            if(!int.TryParse(textServicePollingMinutes.Text, out minutes) || minutes < 0 || minutes > 59) {
                ShowMessage("Invalid Service Polling Minutes");
                return false;
            }
            if(!int.TryParse(textServicePollingSeconds.Text, out seconds) || seconds < 0 || seconds > 59) {
                ShowMessage("Invalid Service Polling Seconds");
                return false;
            }
            if(new TimeSpan(0, hours, minutes, seconds, 0) < Preferences.minPolling || new TimeSpan(0, hours, minutes, seconds, 0) > dayLimit) {
                ShowMessage("Invalid Service Polling interval");
                return false;
            }
            if(!int.TryParse(textServiceRefreshHours.Text, out hours) || hours < 0 || hours > 23) {
                ShowMessage("Invalid Service Refresh Hours");
                return false;
            }
            if(!int.TryParse(textServiceRefreshMinutes.Text, out minutes) || minutes < 0 || minutes > 59) {
                ShowMessage("Invalid Service Refresh Minutes");
                return false;
            }
            if(!int.TryParse(textServiceRefreshSeconds.Text, out seconds) || seconds < 0 || seconds > 59) {
                ShowMessage("Invalid Service Refresh Seconds");
                return false;
            }
            if(new TimeSpan(0, hours, minutes, seconds, 0) < Preferences.minRefresh || new TimeSpan(0, hours, minutes, seconds, 0) > dayLimit) {
                ShowMessage("Invalid Service Refresh interval");
                return false;
            }
            // The trimmed text is exported, not the parsed numbers, so a blank field is stored as
            // "00" and "5" stays "5".
            ExportPreferences("LauncherPollingHours", textLauncherPollingHours.Text);
            ExportPreferences("LauncherPollingMinutes", textLauncherPollingMinutes.Text);
            ExportPreferences("LauncherPollingSeconds", textLauncherPollingSeconds.Text);
            ExportPreferences("LauncherRefreshHours", textLauncherRefreshHours.Text);
            ExportPreferences("LauncherRefreshMinutes", textLauncherRefreshMinutes.Text);
            ExportPreferences("LauncherRefreshSeconds", textLauncherRefreshSeconds.Text);
            ExportPreferences("ServicePollingHours", textServicePollingHours.Text);
            ExportPreferences("ServicePollingMinutes", textServicePollingMinutes.Text);
            ExportPreferences("ServicePollingSeconds", textServicePollingSeconds.Text);
            ExportPreferences("ServiceRefreshHours", textServiceRefreshHours.Text);
            ExportPreferences("ServiceRefreshMinutes", textServiceRefreshMinutes.Text);
            ExportPreferences("ServiceRefreshSeconds", textServiceRefreshSeconds.Text);
            return true;
        }
        /// <summary>
        /// End of tab 3
        /// </summary>

        /// <summary>
        /// Start of tab 1  -  Email Server Information
        /// </summary>
        /// <returns></returns>
        private bool ValidateEmail() {
            // Port and timeout may be empty; non-empty values must parse as non-negative integers.
            // "-5" and "abc" are rejected, while "" passes and is stored as "".
            tabItemEmail.IsSelected = true;
            // Collected what is to be verified
            textSmtpHost.Text = textSmtpHost.Text.Trim();
            textSmtpPort.Text = textSmtpPort.Text.Trim();
            textSmtpTimeout.Text = textSmtpTimeout.Text.Trim();
            textSenderEmail.Text = textSenderEmail.Text.Trim();
            textPassword.Text = textPassword.Text.Trim();
            // Here we go
            if(textSmtpPort.Text != "") if(!int.TryParse(textSmtpPort.Text, out int port) || port < 0) {
                    ShowMessage("Invalid SMTP port number", true);
                    return false;
                }
            if(textSmtpTimeout.Text != "") if(!int.TryParse(textSmtpTimeout.Text, out int timeout) || timeout < 0) {
                    ShowMessage("Invalid SMTP email timeout", true);
                    return false;
                }
            ExportPreferences("SenderSMTPHost", textSmtpHost.Text);
            ExportPreferences("SenderSMTPPort", textSmtpPort.Text);
            ExportPreferences("SenderSMTPTimeout", textSmtpTimeout.Text);
            // At most one value of each pair is exported; when neither radio is checked the stored
            // entry is left as it is.
            if(radioSslYes.IsChecked == true) ExportPreferences("SenderEnableSSL", "True");
            if(radioSslNo.IsChecked == true) ExportPreferences("SenderEnableSSL", "False");
            if(radioDefaultCredentialsYes.IsChecked == true) ExportPreferences("SenderDefaultCredentials", "True");
            if(radioDefaultlCredentialsNo.IsChecked == true) ExportPreferences("SenderDefaultCredentials", "False");
            // The password is read from textPassword, which the key and focus handlers keep in
            // step with the masked box.
            ExportPreferences("SenderEmailAddress", textSenderEmail.Text);
            ExportPreferences("SenderEmailPassword", textPassword.Text);
            return true;
        }
        /// <summary>
        /// End of tab 1
        /// </summary>

        /// <summary>
        /// Start of tab 2  -  Reporting
        /// </summary>
        /// <returns></returns>
        private bool ValidateReporting() {
            // This validator never fails; it only normalizes fields and exports them. With the
            // default folder chosen the folder is stored as "", which ImportPreferences reads back
            // as Yes.
            tabItemEmail.IsSelected = true;
            // Collected what is to be verified
            if(radioDefaultReportFolderYes.IsChecked == true) textFileFolder.Text = "";
            else textFileFolder.Text = textFileFolder.Text.Trim();
            textSubmissionReportFile.Text = textSubmissionReportFile.Text.Trim();
            textPendingReportFile.Text = textPendingReportFile.Text.Trim();
            textSummaryReportFile.Text = textSummaryReportFile.Text.Trim();
            // Here we go
            ExportPreferences("ReportingFolder", textFileFolder.Text);
            ExportPreferences("JobsSubmissionFile", textSubmissionReportFile.Text);
            // Lowercase "true" and "false" are written; ImportPreferences compares these
            // case-insensitively.
            if(radioSubmissionTimeYes.IsChecked == true) ExportPreferences("JobsSubmissionTime", "true");
            else ExportPreferences("JobsSubmissionTime", "false");
            // The type is tested in the order either, csv, xlsx; with none of them checked "" is
            // stored, which ImportPreferences reads back as None.
            if(radioSubmissionEither.IsChecked == true) ExportPreferences("JobsSubmissionType", "either");
            else if(radioSubmissionCSV.IsChecked == true) ExportPreferences("JobsSubmissionType", "csv");
            else if(radioSubmissionExcel.IsChecked == true) ExportPreferences("JobsSubmissionType", "xlsx");
            else ExportPreferences("JobsSubmissionType", "");
            ExportPreferences("JobsPendingFile", textPendingReportFile.Text);
            if(radioPendingTimeYes.IsChecked == true) ExportPreferences("JobsPendingTime", "true");
            else ExportPreferences("JobsPendingTime", "false");
            if(radioPendingEither.IsChecked == true) ExportPreferences("JobsPendingType", "either");
            else if(radioPendingCSV.IsChecked == true) ExportPreferences("JobsPendingType", "csv");
            else if(radioPendingExcel.IsChecked == true) ExportPreferences("JobsPendingType", "xlsx");
            else ExportPreferences("JobsPendingType", "");
            ExportPreferences("JobsSummaryFile", textSummaryReportFile.Text);
            if(radioSummaryTimeYes.IsChecked == true) ExportPreferences("JobsSummaryTime", "true");
            else ExportPreferences("JobsSummaryTime", "false");
            if(radioSummaryEither.IsChecked == true) ExportPreferences("JobsSummaryType", "either");
            else if(radioSummaryCSV.IsChecked == true) ExportPreferences("JobsSummaryType", "csv");
            else if(radioSummaryExcel.IsChecked == true) ExportPreferences("JobsSummaryType", "xlsx");
            else ExportPreferences("JobsSummaryType", "");
            // Other stores the trimmed custom text. An empty custom text is stored as "", which
            // ImportPreferences later treats as a custom delimiter, checking Other with an empty
            // box.
            if(radioCSVTilde.IsChecked == true) ExportPreferences("ReportingCSVDelimeter", "Tilde");
            else if(radioCSVComma.IsChecked == true) ExportPreferences("ReportingCSVDelimeter", "Comma");
            else if(radioCSVSemicolon.IsChecked == true) ExportPreferences("ReportingCSVDelimeter", "Semicolon");
            else if(radioCSVTab.IsChecked == true) ExportPreferences("ReportingCSVDelimeter", "Tab");
            else if(radioCSVSpace.IsChecked == true) ExportPreferences("ReportingCSVDelimeter", "Space");
            else if(radioCSVOther.IsChecked == true) ExportPreferences("ReportingCSVDelimeter", textCSVDelimeter.Text.Trim());
            // If no qualifier radio is checked, nothing is exported and the stored qualifier stays
            // as it was.
            if(radioCSVDouble.IsChecked == true) ExportPreferences("ReportingCSVQualifier", "Double");
            else if(radioCSVSingle.IsChecked == true) ExportPreferences("ReportingCSVQualifier", "Single");
            else if(radioCSVNone.IsChecked == true) ExportPreferences("ReportingCSVQualifier", "None");
            return true;
        }
        /// <summary>
        /// End of tab 2
        /// </summary>

        // ANY NEW TAB PLACES must potentially share their data to the user preferences file as it is written out.
        // The matching routine is ImportPreferences
        private void ExportPreferences(string keyword, string value) {
            // Searches from the end, so if a keyword appears twice only the last entry is updated.
            // Entries are only updated, never added.
            for(int i = newList.Count - 1; i >= 0; i--) {
                if(newList[i].Keyword == keyword) {
                    newList[i].Value = value;
                    return;
                }
            }
            // A keyword missing from newList disables Save, logs the problem silently, shows a
            // failure message and sets fatalError so Validate fails after the remaining validators
            // run.
            buttonSave.IsEnabled = false;
            LogMessageModel logMessage = new LogMessageModel();
            logMessage.Location = myClass;
            logMessage.Message = "Unexpected user preference missing in references for keyword '" + keyword + "'";
            logMessage.SilentInd = true;
            LogMessage.Log(logMessage);
            ShowMessage("Preferences saving failed!", true);
            fatalError = true;
        }

        /// <summary>
        /// Save was requested !!
        /// </summary>
        /// 
        private bool Save() {
            // Walks newList and reads oldList at the same index, relying on both being filled in
            // the same order by Window_Rendered.
            tabItemGeneral.IsSelected = true;
            for(int i = 0; i < newList.Count; i++) {
                // If any entry's application, executable or keyword differs between the two lists,
                // nothing is written, Save is disabled and the mismatch is logged silently.
                if(newList[i].ApplicationId != oldList[i].ApplicationId ||
                   newList[i].ExecutableId != oldList[i].ExecutableId ||
                   newList[i].Keyword != oldList[i].Keyword) {
                    buttonSave.IsEnabled = false;
                    LogMessageModel logMessage = new LogMessageModel();
                    logMessage.Location = myClass;
                    logMessage.Message = "Assertion failure";
                    logMessage.SilentInd = true;
                    LogMessage.Log(logMessage);
                    return false;
                }
                // An entry counts as changed when its value, disabled flag or subject id differs;
                // only changed entries are written, each cloned and given the current application
                // id.
                if((newList[i].Value != oldList[i].Value ||
                   newList[i].DisabledInd != oldList[i].DisabledInd ||
                   newList[i].PreferenceSubjectId != oldList[i].PreferenceSubjectId ||
                   newList[i].PreferenceSubjectId != oldList[i].PreferenceSubjectId)
                   || newList[i].PreferenceSubjectId != oldList[i].PreferenceSubjectId)
                {
                    PreferencesModel transfer = (PreferencesModel)newList[i].Clone();
                    transfer.ApplicationId = MMLibW.Variables.applicationId;
                    preferencesList.Add(transfer);
                }
            }
            // Write receives only the changed entries; on failure the error is shown and Save is
            // disabled, so the user can only cancel.
            UserPreferencesReadWrite preferencesWriter = new UserPreferencesReadWrite();
            if(!preferencesWriter.Write(preferencesList, out string errorMsg)) {
                ShowMessage(errorMsg, true);
                buttonSave.IsEnabled = false;
                return false;
            }
            // All saved, so notify the world
            PreferencesStartup preferences = new PreferencesStartup();
            // Update gets the whole newList, changed and unchanged entries alike.
            preferences.Update(newList);
            return true;
        }

        /// <summary>
        /// Hides the base ShowMessage. The error flag defaults to true, giving a Firebrick
        /// background, and false gives CadetBlue. The message is trimmed, and an empty one hides
        /// the label.
        /// </summary>
        new private void ShowMessage(string message, bool error = true) {
            // Content is cleared before the colour and visibility change, and the new text is set
            // last.
            labelStatusMsg.Content = "";
            if(!error) labelStatusMsg.Background = Brushes.CadetBlue;
            else labelStatusMsg.Background = Brushes.Firebrick;
            message = message.Trim();
            if(message == "") labelStatusMsg.Visibility = System.Windows.Visibility.Hidden;
            else labelStatusMsg.Visibility = System.Windows.Visibility.Visible;
            labelStatusMsg.Content = message;
        }
    }
}
