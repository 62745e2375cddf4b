/*
 * Adds a new automation application record or edits an existing one, chosen by whether the id
 * passed in is below zero. An existing record is read once the window has rendered and cloned into
 * two models: oldApp stays as read, and newApp takes the user's edits. Save runs ValidateApp,
 * which cleans the text boxes and copies them into newApp, then SaveApp, which skips the database
 * when no field differs from oldApp and otherwise inserts or updates. Both Cancel and a successful
 * save leave a message in Variables.dialogMessage and close with a matching DialogResult. Status
 * text goes through ShowMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Forms;
using BeldaTecExt;
using MMLibD;
using MMLibM;

namespace BeldaTec
{
    public partial class ToolsApplicationEditDialog : WindowBase
    {
        private Window inParent;

        /// <summary>
        /// Below zero means a new application is being added. Above zero names the record that
        /// Window_Rendered loads.
        /// </summary>
        private int inAutomationAppId;

        /// <summary>
        /// Set to true only after Window_Rendered has filled the screen without a read failure.
        /// </summary>
        private bool started = false;

        private const string myClass = "ToolsApplicationEditDialog";

        private string saveTraceLocale;

        /// <summary>
        /// Snapshot of the record as read, used by SaveApp to detect whether anything changed.
        /// </summary>
        private BeldaTecExt.UserAutomationAppModel oldApp = new BeldaTecExt.UserAutomationAppModel();

        /// <summary>
        /// Working copy that PopulateScreen displays, ValidateApp fills and SaveApp writes. For a
        /// new application both models stay as the empty instances created here.
        /// </summary>
        private BeldaTecExt.UserAutomationAppModel newApp = new BeldaTecExt.UserAutomationAppModel();

        public ToolsApplicationEditDialog(Window parent, int automationAppId)
        {
            InitializeComponent();
            MMLibM.Variables.traceLocale = ToolsApplicationEditDialog.myClass;
            // This copies the value the line above has just set.
            this.saveTraceLocale = MMLibM.Variables.traceLocale;
            this.inParent = parent;
            this.inAutomationAppId = automationAppId;
            this.Topmost = false;
            if (this.inAutomationAppId < 0)
            {
                this.labelTitle.Content = "Add Application";
            }
            // Empty text hides the status label until there is something to report.
            ShowMessage("", true);
            return;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
            return;
        }

        private void Window_Rendered(object sender, EventArgs e)
        {
            // The wait cursor is set and DoEvents lets it paint before the sleep and the database
            // read block the UI thread.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(300);
            if (this.inAutomationAppId > 0)
            {
                List<UserAutomationAppModel> userAutomationApps = new List<UserAutomationAppModel>();
                UserAutomationApp myUserAutomationApp = new UserAutomationApp();
                // The empty string is passed through to Read unchanged. On failure the screen is
                // left unpopulated and started stays false.
                if (myUserAutomationApp.Read(this.inAutomationAppId, ref userAutomationApps, "") == false)
                {
                    ShowMessage("Could not find the application", true);
                    Mouse.OverrideCursor = null;
                    return;
                }
                // A successful read is taken to have put the record first in the list. Cloning
                // gives two separate models, so edits to newApp cannot alter the oldApp snapshot.
                this.oldApp = (UserAutomationAppModel)userAutomationApps[0].Clone();
                this.newApp = (UserAutomationAppModel)userAutomationApps[0].Clone();
            }
            PopulateScreen();
            Mouse.OverrideCursor = null;
            System.Windows.Forms.Application.DoEvents();
            // Focus goes to the short name box after the cursor is reset.
            this.textShortName.Focus();
            this.started = true;
            return;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling still sets the message, worded for add or edit, before the dialog closes
            // with DialogResult false.
            if (this.inAutomationAppId < 0)
                Variables.dialogMessage = "Application adding cancelled";
            else
                Variables.dialogMessage = "Application editing cancelled";
            DialogResult = false;
            Close();
            return;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // A failed validation or save keeps the dialog open with its error message in the
            // status label. DialogResult true is set only after both steps succeed.
            if (SaveApplication() == false)
                return;
            DialogResult = true;
            Close();
            return;
        }

        private bool SaveApplication()
        {
            // Clears any earlier status before validation can post a new one.
            ShowMessage("", true);
            if (ValidateApp() == false)
                return false;
            if (SaveApp() == false)
                return false;
            return true;
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            MMLibM.Instructions myInstructions = new MMLibM.Instructions(this, "rentetor-edit-application");
            myInstructions.Show();
            return;
        }

        private void ButtonVerify_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed path is written back into the box, so the user sees exactly the text
            // that was checked.
            this.textCommandLine.Text = this.textCommandLine.Text.Trim();
            if (this.textCommandLine.Text == "")
                ShowMessage("There's no file to be verified", false);
            else if (System.IO.File.Exists(this.textCommandLine.Text) == false)
                ShowMessage("Warning, the file could not be verified!", true);
            else
            {
                string msg1 = "The file existance is verified";
                // The extension check ignores case, so "tool.EXE" counts as an exe. A file that
                // exists but has another extension is still reported in the information style.
                if (Path.GetExtension(this.textCommandLine.Text).ToLower() != ".exe")
                    msg1 += ", but it is not an 'exe' file";
                ShowMessage(msg1, false);
            }
            return;
        }

        private void textName_LostFocus(object sender, RoutedEventArgs e)
        {
            this.textName.Text = Stringing.PrepNameString(this.textName.Text.Trim());
            // An empty short name is filled from the cleaned full name; textShortName_LostFocus
            // does the same the other way round.
            if (this.textShortName.Text == "")
                this.textShortName.Text = this.textName.Text;
            return;
        }

        private void textShortName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            this.textShortName.Text = Stringing.PrepNameString(this.textShortName.Text.Trim());
            if (this.textName.Text == "")
                this.textName.Text = this.textShortName.Text;
            return;
        }

        private void ButtonLookup_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            OpenFileDialog myFileDialog = new OpenFileDialog();
            myFileDialog.Filter = "Application files (*.exe)|*.exe|All files (*.*)|*.*";
            myFileDialog.FilterIndex = 1;
            myFileDialog.RestoreDirectory = true;
            myFileDialog.Multiselect = true;
            // Cancelling the file picker leaves the command line as it was.
            if (myFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            // FileName replaces the whole command line with the chosen path.
            this.textCommandLine.Text = myFileDialog.FileName;
            return;
        }

        private void PopulateScreen()
        {
            ShowMessage("", true);
            this.textShortName.Text = this.newApp.ShortName;
            this.textName.Text = this.newApp.AutomationAppName;
            this.textDescription.Text = this.newApp.Description;
            // This joins the folder and file that ValidateApp split. For example, folder
            // "C:\Tools" and exec "app.exe" show as "C:\Tools\app.exe", while an empty folder
            // shows "app.exe" alone.
            if (this.newApp.CommandFolder == "")
                this.textCommandLine.Text = this.newApp.CommandExec;
            else
                this.textCommandLine.Text = this.newApp.CommandFolder + "\\" + this.newApp.CommandExec;
            this.textCommandParameters.Text = this.newApp.CommandParameters;
            this.textInstructions.Text = this.newApp.Instructions;
            if (this.newApp.DisabledInd == false)
                this.radioDisabledNo.IsChecked = true;
            else
                this.radioDisabledYes.IsChecked = true;
            return;
        }

        private bool SaveApp()
        {
            // When every saved field matches the snapshot, this returns success without calling
            // the database. In that case dialogMessage is not set, and the dialog still closes
            // with DialogResult true.
            if ((this.oldApp.AutomationAppName == this.newApp.AutomationAppName)
            && (this.oldApp.ShortName == this.newApp.ShortName)
            && (this.oldApp.CommandFolder == this.newApp.CommandFolder)
            && (this.oldApp.CommandExec == this.newApp.CommandExec)
            && (this.oldApp.CommandParameters == this.newApp.CommandParameters)
            && (this.oldApp.Description == this.newApp.Description)
            && (this.oldApp.Instructions == this.newApp.Instructions)
            && (this.oldApp.DisabledInd == this.newApp.DisabledInd)
            )
                return true;
            bool success = true;
            string errMsg = "";
            UserAutomationApp myUserAutomationApp = new UserAutomationApp();
            // The id sign chosen in the constructor picks Insert or Update.
            if (this.inAutomationAppId < 0)
                success = myUserAutomationApp.Insert(this.newApp, out errMsg);
            else
                success = myUserAutomationApp.Update(this.newApp, out errMsg);
            // The returned message is shown in the error style whatever the outcome, and on
            // success it is also copied into Variables.dialogMessage.
            ShowMessage(errMsg, true);
            if (success)
            {
                Variables.dialogMessage = errMsg;
            }
            return success;
        }

        private bool ValidateApp()
        {
            // Cleaned values are written back into the text boxes, so the checks below and the
            // saved record use the same text the user now sees.
            this.textShortName.Text = Stringing.PrepNameString(this.textShortName.Text.Trim());
            this.textName.Text = Stringing.PrepNameString(this.textName.Text.Trim());
            this.textDescription.Text = this.textDescription.Text.Trim();
            this.textCommandLine.Text = this.textCommandLine.Text.Trim();
            this.textCommandParameters.Text = this.textCommandParameters.Text.Trim();
            this.textInstructions.Text = this.textInstructions.Text.Trim();
            // The checks run in screen order and stop at the first failure, so only one message is
            // shown at a time.
            if (this.textName.Text == "")
            {
                ShowMessage("Application name is required", true);
                return false;
            }
            if (this.textShortName.Text == "")
            {
                ShowMessage("Application short name is required", true);
                return false;
            }
            // Lengths are measured after trimming: a 1,000-character description passes and 1,001
            // fails. Instructions allow up to 4,000 in the same way.
            if (this.textDescription.Text.Length > 1000)
            {
                ShowMessage("Description is too long; it must be at most 1,000 characters!", true);
                return false;
            }
            if (this.textCommandLine.Text == "")
            {
                ShowMessage("Application file name is required", true);
                return false;
            }
            if (this.textInstructions.Text.Length > 4000)
            {
                ShowMessage("Instructions size is too long; it must be at most 4,000 characters!", true);
                return false;
            }
            this.newApp.AutomationAppName = this.textName.Text;
            this.newApp.ShortName = this.textShortName.Text;
            this.newApp.Description = this.textDescription.Text;
            // The path is split for storage. "C:\Tools\app.exe" gives folder "C:\Tools" and exec
            // "app.exe", while a bare "app.exe" gives an empty folder.
            this.newApp.CommandFolder = Path.GetDirectoryName(this.textCommandLine.Text);
            this.newApp.CommandExec = Path.GetFileName(this.textCommandLine.Text);
            this.newApp.CommandParameters = this.textCommandParameters.Text;
            this.newApp.Instructions = this.textInstructions.Text;
            // IsChecked is a nullable bool, so only an explicit true marks the application
            // disabled; false or null keeps it enabled.
            if (this.radioDisabledYes.IsChecked == true)
                this.newApp.DisabledInd = true;
            else
                this.newApp.DisabledInd = false;
            return true;
        }

        private void ShowMessage(string message, bool error = true)
        {
            // Same styling rules as the menu dialog: blue for information, red for errors, and
            // hidden for empty text.
            this.labelStatusMsg.Content = "";
            if (error == false)
                this.labelStatusMsg.Background = Brushes.CadetBlue;
            else
                this.labelStatusMsg.Background = Brushes.Firebrick;
            message = message.Trim();
            if (message == "")
                this.labelStatusMsg.Visibility = Visibility.Hidden;
            else
                this.labelStatusMsg.Visibility = Visibility.Visible;
            this.labelStatusMsg.Content = message;
            return;
        }
    }
}
