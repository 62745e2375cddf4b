/*
 * Lets the user add or edit one process task in a WPF dialog and writes the result back through
 * UserAutomationTaskReadWrite. The constructor works on a copy of the given task, and
 * Window_Rendered then loads the application list from SQL Server, fills the fields and sets which
 * controls are shown. The index of the chosen application links the combo box, applicationList and
 * the help, assist and command-line controls, and each selection change refills the name and
 * description defaults. The Save, Next and Back buttons all run SaveJob, which validates the
 * fields and then saves. The result is handed back through DialogResult,
 * BeldaTec.Variables.dialogMessage, BeldaTec.Variables.dialogAction, Variables.dialogTask and
 * Variables.dialogUpdated.
 */
namespace MelleVan
{
    using Microsoft.Win32;
    using BeldaTec;
    using MMLibD;
    using MMLibL;
    using MMLibM;
    using MMLibIdle;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Button = System.Windows.Controls.Button;
    using Clipboard = System.Windows.Clipboard;
    using MessageBox = System.Windows.MessageBox;
    using Window = System.Windows.Window;
    using WindowsFormsApp = System.Windows.Forms.Application;
    using ComboBox = System.Windows.Controls.ComboBox;
    using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
    using ListBox = System.Windows.Controls.ListBox;
    using TextBox = System.Windows.Controls.TextBox;
    using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

    /// <summary>
    /// For (add to; edit of) a UserAutomationTaskModel 
    /// </summary>
    public partial class EditTaskProcessDialog : WindowBase
    {
        private Window inParent;
        /// <summary>
        /// Set once by the constructor; it chooses between the Back/Next pair and the single Save
        /// button.
        /// </summary>
        private bool inWizardMode;
        private const string myClass = "EditTaskProcessDialog";
        private string saveTraceLocale;
        /// <summary>
        /// Stays false until Window_Rendered has filled the screen. While it is false,
        /// ComboBoxApplication_Changed returns at once, so the selection made by PopulateScreen
        /// keeps the task's stored names and parameters instead of replacing them with application
        /// defaults.
        /// </summary>
        private bool started;

        /// <summary>
        /// Instructions text read from UserAutomationApps for the selected application, or empty
        /// when there is none. A non-empty value makes the help button visible, and
        /// ButtonAppHelp_Click then shows this text directly instead of looking up help by keyword.
        /// </summary>
        private string appInstructions = "";
        /// <summary>
        /// Kept in the same order as the combo box items, so a combo index is also an index into
        /// this list. Entry 0 is always the built-in lookup entry with AutomationAppId 0, followed
        /// by the database rows.
        /// </summary>
        private List<JobApplicationModel> applicationList = new List<JobApplicationModel>();
        /// <summary>
        /// Index into applicationList and the combo box; -1 means no application is selected, and
        /// most visibility checks test for that first.
        /// </summary>
        private int selectedApplicationIx = -1;

        /// <summary>
        /// The working copy that the dialog edits and saves; the task object passed in is not
        /// written to by this class.
        /// </summary>
        private UserAutomationTaskModel newTask = new UserAutomationTaskModel(); 

        /// <summary>
        /// constructor
        /// </summary>
        public EditTaskProcessDialog(Window parent, 
                                    UserAutomationTaskModel task,
                                    string workflowName,
                                    bool wizardMode)
        {
            InitializeComponent();

            // save to stack trace
            MMLibM.Variables.traceLocale = myClass;
            saveTraceLocale = MMLibM.Variables.traceLocale;

            inParent = parent;
            inWizardMode = wizardMode;

            // ReportFiles is given a new list with the same entries, so adding or removing report
            // files through newTask leaves task.ReportFiles unchanged.
            newTask = (UserAutomationTaskModel)task.Clone();
            newTask.ReportFiles = new List<string>(task.ReportFiles);

            labelWorkflowName.Content = workflowName;

            // get application button states
            buttonAppHelp.Visibility= Visibility.Hidden;
            buttonAppAssist.Visibility = Visibility.Hidden;

            if (inWizardMode == true)
            {
                buttonBack.Visibility = Visibility.Visible;
                buttonNext.Visibility = Visibility.Visible;
                buttonSave.Visibility = Visibility.Hidden;

                // Shown with the red error style, because the second argument is true.
                ShowMessage("Your changes will be saved when you click 'Back' or 'Next'",true);
            }
            else
            {
                buttonBack.Visibility = Visibility.Hidden;
                buttonNext.Visibility = Visibility.Hidden;
                buttonSave.Visibility = Visibility.Visible;
            }

            // set screen header
            if (newTask.TaskId < 0)
            {
                // A negative TaskId marks a task that has not yet been stored, and SaveTask
                // inserts it. For an existing task the title set in the XAML stays.
                labelTitle.Content = "Add New Process Task";
            }

            // clear message area
            ShowMessage("",true);
        }

        /// <summary>
        /// on load, turn taskbar visibility off
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // make invisible to taskbar
            ShowInTaskbar = false;
        }

        /// <summary>
        /// render logic
        /// </summary>
        private void Window_Rendered(object sender, EventArgs e)
        {
            // set cursor for busy
            Mouse.OverrideCursor = Cursors.Wait;        // display hourglass
            // Pumps the message loop so the wait cursor is actually shown before the blocking
            // database work below begins.
            WindowsFormsApp.DoEvents();                 // required to get hourglass to set
            // Holds the UI thread for 300 ms before loading starts.
            Thread.Sleep(300);

            // The order matters. PopulateScreen searches applicationList for the task's
            // AutomationAppId, so the list must be loaded first. SetApplicationVisibility then
            // reads the selectedApplicationIx that PopulateScreen sets.
            PopulateApplicationCombobox();
            PopulateScreen();
            SetApplicationVisibility();

            // reset cursor to standard pointer
            Mouse.OverrideCursor = null;                // display standard pointer
            WindowsFormsApp.DoEvents();                 // required to get hourglass to set

            textTaskName.Focus();
            // Set last, so that the SelectedIndex change made inside PopulateScreen has already
            // been ignored by ComboBoxApplication_Changed.
            started = true;
        }

        /// <summary>
        /// cancel (without saving)
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The cancel message depends on whether the task was new (negative TaskId) or
            // existing. DialogResult false tells the caller nothing was saved by this button.
            if (newTask.TaskId < 0)
            {
                BeldaTec.Variables.dialogMessage = "Process task adding cancelled";
            }
            else
            {
                BeldaTec.Variables.dialogMessage = "Process task editing cancelled";
            }

            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// instructions
        /// </summary>
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            Instructions displayInstructions = new Instructions(
                this,
                "rentetor-edit-process");
            // Opened with Show rather than ShowDialog, so the instructions window stays open while
            // the user keeps editing.
            displayInstructions.Show();
        }

        /// <summary>
        /// Show instructions for selected application
        /// </summary>
        private void ButtonAppHelp_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // With no application selected the click does nothing, apart from clearing the
            // message.
            if (selectedApplicationIx < 0)
            {
                return;
            }

            // Instructions stored in the database take precedence. They are shown under the
            // application name with an empty keyword.
            if (appInstructions != "")
            {
                Instructions displayInstructions = new Instructions(
                    this,
                    "",
                    applicationList[selectedApplicationIx].AutomationAppName,
                    appInstructions);
                displayInstructions.Show();
                return;
            }

            // Otherwise the help keyword is the executable file name without its extension. For
            // example, a CommandExec of "C:\Tools\report.exe" gives "report".
            string selectedAppKeyword = Path.GetFileNameWithoutExtension(applicationList[selectedApplicationIx].CommandExec);
            Instructions displayAppInstructions = new Instructions(
                this,
                selectedAppKeyword);
            displayAppInstructions.Show();
        }

        /// <summary>
        /// assisted parameter entry for the selected application
        /// </summary>
        private void ButtonAppAssist_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            if (selectedApplicationIx < 0)
            {
                return;
            }

            // idle application assist
            // not needed for all apps
            if (applicationList[selectedApplicationIx].ApplicationKeyword != "mmidle")
            {
                return;
            }

            string parameters = textParameters.Text;
            IdleAssistDriver driveAssist = new IdleAssistDriver();
            string message;
            // Drive receives the current parameters by ref. On success the edited string replaces
            // the text box; on failure the text is left as it was and the out message is shown as
            // an error.
            bool success = driveAssist.Drive(
                this, 
                applicationList[selectedApplicationIx].ExecutableKeyword, 
                ref parameters,
                out message);
            if (success == true)
            {
                textParameters.Text = parameters;
            }
            else
            {
                ShowMessage(message, true);
            }
        }

        /// <summary>
        /// verify the executable file
        /// </summary>
        private void ButtonVerify_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed path is written back into the box, so the user sees exactly what was
            // checked.
            textCommandLine.Text = textCommandLine.Text.Trim();

            if (textCommandLine.Text == "")
            {
                ShowMessage("There's no file to be verified", false);
                return;
            }

            // A path that is missing or cannot be reached is reported in the error style. The
            // other results below use the information style.
            if (File.Exists(textCommandLine.Text) == false)
            {
                ShowMessage("Warning, the file could not be verified!", true);
                return;
            }

            string msg = "The file existance is verified";
            // The extension is compared in lower case, so "RUN.EXE" also counts as an exe file.
            string ext = Path.GetExtension(textCommandLine.Text).ToLower();
            if (ext != ".exe")
            {
                msg += ", but it is not an 'exe' file";
            }

            ShowMessage(msg, false);
        }

        /// <summary>
        /// save the task
        /// </summary>
        private void ButtonSaveNext_Click(object sender, RoutedEventArgs e)
        {
            // If validation or the database write fails, the dialog stays open with the message
            // that SaveJob left on screen.
            if (SaveJob() == false)
            {
                return;
            }

            // dialogAction tells the caller which way to move; DialogResult true signals that the
            // save went through.
            BeldaTec.Variables.dialogAction = "Next";
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// save and go to previous screen
        /// </summary>
        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            if (SaveJob() == false)
            {
                return;
            }

            // Same save path as ButtonSaveNext_Click. Only the action string differs, so the
            // caller can step back.
            BeldaTec.Variables.dialogAction = "Back";
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Save the job Header
        /// </summary>
        private bool SaveJob()
        {
            ShowMessage("", true);

            // ValidateTask copies the screen values into newTask, so it must run before SaveTask
            // compares and writes that object.
            if (ValidateTask() == false)
            {
                return false;
            }

            if (SaveTask() == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fix up the name string
        /// </summary>
        private void TextTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // fix up and show
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());

            // A blank short name defaults to the cleaned full name. TextTaskShortName_LostFocus
            // does the reverse for a blank full name.
            if (textTaskShortName.Text == "")
            {
                textTaskShortName.Text = textTaskName.Text;
            }
        }

        /// <summary>
        /// Fix up the short name string
        /// </summary>
        private void TextTaskShortName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // fix up and show
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());

            if (textTaskName.Text == "")
            {
                textTaskName.Text = textTaskShortName.Text;
            }
        }

        /// <summary>
        /// Select application file 
        /// </summary>
        private void ButtonLookup_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            var dlg = new OpenFileDialog();
            dlg.Filter = "Application files (*.exe)|*.exe|All files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            // Several files may be picked, but FileName gives only the first one, and only that
            // one is placed in the command line.
            dlg.Multiselect = true; // multiple selection allowed
            // Cancelling the file dialog leaves the current command line unchanged.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            textCommandLine.Text = dlg.FileName;
        }

        /// <summary>
        /// react to combobox changes
        /// </summary>
        private void ComboBoxApplication_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the selection that PopulateScreen makes while the window is still loading.
            if (started == false)
            {
                return;
            }

            ShowMessage("", true);

            // Any change of selection throws away the previous instructions and the typed
            // parameters, because both belong to the previous application.
            appInstructions = "";
            textParameters.Text = "";
            selectedApplicationIx = comboBoxApplication.SelectedIndex;
            if (selectedApplicationIx >= 0)
            {
                // Entry 0 is the lookup entry and has no defaults, so the name and description
                // fields are emptied for the user to fill in.
                if (selectedApplicationIx == 0)
                {
                    textTaskShortName.Text = "";
                    textTaskName.Text = "";
                    textDescription.Text = "";
                }
                else
                {
                    // A catalogued application fills in its short name, name and description as
                    // starting values, replacing whatever the user had typed.
                    textTaskShortName.Text = applicationList[selectedApplicationIx].ShortName;
                    textTaskName.Text = applicationList[selectedApplicationIx].AutomationAppName;

                    textDescription.Text = applicationList[selectedApplicationIx].Description;

                    // get instructions (non-null)
                    if (applicationList[selectedApplicationIx].ApplicationId < 0 &&
                        applicationList[selectedApplicationIx].ExecutableId < 0)
                    {
                        // Instructions are only fetched when both ApplicationId and ExecutableId
                        // are negative. For other rows, help comes from the keyword lookup in
                        // ButtonAppHelp_Click.
                        PopulateApplicationInstructions(applicationList[selectedApplicationIx].AutomationAppId);
                    }
                }
            }

            // Must run after appInstructions and selectedApplicationIx are updated, because both
            // decide which controls are shown.
            SetApplicationVisibility();
        }

        /// <summary>
        /// clear out the selection (application type)
        /// </summary>
        private void ButtonAppClear_Click(object sender, RoutedEventArgs e)
        {
            // When a selection existed, setting the index to -1 raises
            // ComboBoxApplication_Changed. That also clears the parameters and instructions and
            // hides the dependent controls.
            comboBoxApplication.SelectedIndex = -1;
            textTaskShortName.Text = "";
            textTaskName.Text = "";
            textDescription.Text = "";
            textCommandLine.Text = "";
            textCommandBlank.Text = "";
        }

        /// <summary>
        /// Search for an application (custom)
        /// </summary>
        private void ButtonAppSearch_Click(object sender, RoutedEventArgs e)
        {
            // The whole grid is greyed and disabled while the modal search dialog is open, and
            // WholeEnable restores it afterwards.
            WholeDisable();

            // edit screen invocation
            EditTaskProcessSearchDialog dialog = new EditTaskProcessSearchDialog(this);
            Display.CenterDialogCoordinates(this, dialog);
            var isok = dialog.ShowDialog();
            WholeEnable();
            // A false result shows the search dialog's message and keeps the current selection.
            if (isok == false)
            {
                ShowMessage(dialog.dialogMessage, true);
                return;
            }

            int selectedAppId = dialog.selectedApplicationIx;
            // The value returned by the search is matched against AutomationAppId. FindIndex gives
            // -1 when nothing matches, which clears the selection. Any change of index runs
            // ComboBoxApplication_Changed and loads that application's defaults.
            comboBoxApplication.SelectedIndex = applicationList.FindIndex(a => a.AutomationAppId == selectedAppId);
        }

        /// <summary>
        /// Instructions for location selection
        /// </summary>
        private void ButtonAppInstruct_Click(object sender, RoutedEventArgs e)
        {
            Instructions newInstructions = new Instructions(
                this,
                "rentetor-app-selection");
            // Shown without blocking, like the other instruction windows.
            newInstructions.Show();
        }

        /// <summary>
        /// clear it out
        /// </summary>
        private void ButtonClearParameters_Click(object sender, RoutedEventArgs e)
        {
            textParameters.Text = "";
            textParametersBlank.Text = "";
        }

        /// <summary>
        /// copy it
        /// </summary>
        private void ButtonCopyParameters_Click(object sender, RoutedEventArgs e)
        {
            // Copies the whole parameter string, not just the selected text.
            Clipboard.SetText(textParameters.Text);
        }

        /// <summary>
        /// paste it
        /// </summary>
        private void ButtonPasteParameters_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the entire parameter box. When the clipboard holds no text, WPF returns an
            // empty string, so the box is cleared.
            textParameters.Text = Clipboard.GetText();
        }

        /// <summary>
        /// adjust for application selection
        /// </summary>
        private void SetApplicationVisibility()
        {
            // based on the selectedApplicationIx value 
            // and the selected application entry
            if (selectedApplicationIx >= 0 &&
                applicationList[selectedApplicationIx].AutomationAppId == 0)
            {
                // Only the lookup entry (AutomationAppId 0) lets the user type or browse for an
                // executable path.
                labelCommandLine.Foreground = Brushes.Navy;
                textCommandLine.IsEnabled = true;
                buttonLookup.IsEnabled = true;
                textCommandLine.Visibility = Visibility.Visible;
                textCommandBlank.Visibility = Visibility.Hidden;
            }
            else
            {
                // For a catalogued application, or no selection, the command line is disabled and
                // emptied. A path typed for the lookup entry is therefore dropped when the user
                // switches away from it.
                labelCommandLine.Foreground = Brushes.LightGray;
                textCommandLine.IsEnabled = false;
                buttonLookup.IsEnabled = false;
                textCommandLine.Text = "";
                textCommandLine.Visibility = Visibility.Hidden;
                textCommandBlank.Visibility = Visibility.Visible;
            }

            // parameters setup
            // normal parameter processing
            if (selectedApplicationIx < 0)
            {
                // With nothing selected, the parameter box is replaced by its blank placeholder.
                labelParameters.Foreground = Brushes.LightGray;
                textParameters.Visibility = Visibility.Hidden;
                textParametersBlank.Visibility = Visibility.Visible;
            }
            else
            {
                labelParameters.Foreground = Brushes.Navy;
                textParameters.Visibility = Visibility.Visible;
                textParametersBlank.Visibility = Visibility.Hidden;
            }

            // app help buttons
            if (appInstructions != "")
            {
                // Loaded instructions always make help available, whatever the rest of the entry
                // holds.
                buttonAppHelp.Visibility = Visibility.Visible;
            }
            else
            {
                if (selectedApplicationIx < 0)
                {
                    buttonAppHelp.Visibility = Visibility.Hidden;
                }
                else if (applicationList[selectedApplicationIx].AutomationAppId == 0)
                {
                    // The lookup entry has no help of its own.
                    buttonAppHelp.Visibility = Visibility.Hidden;
                }
                else if (applicationList[selectedApplicationIx].ApplicationId < 0 ||
                        applicationList[selectedApplicationIx].ExecutableId < 0)
                {
                    // Entries that are missing either reference id have no keyword-based help.
                    // They only get help when instructions were found above.
                    buttonAppHelp.Visibility = Visibility.Hidden;
                }
                else
                {
                    buttonAppHelp.Visibility = Visibility.Visible;
                }
            }

            // app idle help
            if (selectedApplicationIx < 0 ||
                applicationList[selectedApplicationIx].ExecutableKeyword == "" ||
                applicationList[selectedApplicationIx].AssistAvailInd == false)
            {
                // The assist button needs an executable keyword and AssistAvailInd set.
                // ButtonAppAssist_Click additionally requires the "mmidle" application keyword.
                buttonAppAssist.Visibility = Visibility.Hidden;
            }
            else
            {
                buttonAppAssist.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// fill in the application field
        /// </summary>
        private void PopulateApplicationCombobox()
        {
            // Both collections are cleared together so that their indexes stay aligned.
            comboBoxApplication.Items.Clear();
            applicationList.Clear();

            // put select entry in first
            JobApplicationModel item = new JobApplicationModel();
            // This entry exists only in memory. Its AutomationAppId of 0 is what
            // SetApplicationVisibility and ValidateTask use to recognise the manual-lookup choice.
            item.AutomationAppId = 0;
            item.AutomationAppName = "Lookup Application (search)";
            item.ExecutableKeyword = "";
            item.CommandFolder = "";
            item.CommandExec = "";
            item.CommandParameters = "";
            item.Description = "Lookup an application on a server or in a folder";
            item.AssistAvailInd = false;

            applicationList.Add(item);
            comboBoxApplication.Items.Add(item.AutomationAppName);

            // get the others
            string selectString =
                "SELECT B.[AutomationAppId] " +
                ",B.[ApplicationId] " +
                ",B.[ExecutableId] " +
                ",B.[CommandFolder] " +
                ",B.[CommandParameters] " +
                ",B.[Description] " +
                ",CASE(ISNULL(E.[ExecutableName], '')) WHEN '' THEN B.[AutomationAppName] " +
                      "ELSE E.[ExecutableName] END AS[AutomationAppName] " +
                ",CASE(ISNULL(E.[ShortName], '')) WHEN '' THEN B.[ShortName] " +
                      "ELSE E.[ShortName] END AS[ShortName] " +
                ",ISNULL(A.[ApplicationKeyword], '') AS[ApplicationKeyword] " +
                ",ISNULL(E.[ExecutableKeyword], '') AS[ExecutableKeyword] " +
                ",CASE(ISNULL(E.[FileOrURL], '')) WHEN '' THEN B.[CommandExec] " +
                      "ELSE E.[FileOrURL] END AS[CommandExec] " +
                ",ISNULL(E.[AssistAvailInd], 0) AS[AssistAvailInd] " +
                "FROM [dbo].[UserAutomationApps] B " +
                "LEFT OUTER JOIN [MMMain].[dbo].[RefApplication] A " +
                  "ON A.[ApplicationId] = B.[ApplicationId] " +
                "LEFT OUTER JOIN [MMMain].[dbo].[RefApplicationExecutable] E " +
                  "ON E.[ApplicationId] = B.[ApplicationId] " +
                 "AND E.[ExecutableId] = B.[ExecutableId] " +
                "WHERE B.[DisabledInd] = 0 " +
                "AND ISNULL(A.[DisabledInd], 0) = 0 " +
                "AND ISNULL(E.[DisabledInd], 0) = 0 " +
                "ORDER BY 1; ";

            // The query prefers the executable's name, short name and file from the reference
            // table when they are present and non-empty, and falls back to the UserAutomationApps
            // columns otherwise. The left joins keep apps with no reference rows, disabled rows at
            // every level are excluded, and results are ordered by AutomationAppId.
            using (SqlConnection conn = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                SqlCommand cmd = new SqlCommand(selectString, conn);
                cmd.Parameters.AddWithValue("@ApplicationKeyword", "rentetor");
                try
                {
                    conn.Open();
                    // Rows are appended in reader order right after the lookup entry. An exception
                    // part-way through leaves the rows already read in both the list and the combo
                    // box.
                    SqlDataReader r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        JobApplicationModel newItem = new JobApplicationModel();

                        // GetInt16 needs smallint columns. Any other column type throws, and the
                        // error is logged below.
                        newItem.AutomationAppId = r.GetInt16(r.GetOrdinal("AutomationAppId"));
                        newItem.ApplicationId = r.GetInt16(r.GetOrdinal("ApplicationId"));
                        newItem.ExecutableId = r.GetInt16(r.GetOrdinal("ExecutableId"));
                        newItem.AutomationAppName = r.GetString(r.GetOrdinal("AutomationAppName"));
                        newItem.ShortName = r.GetString(r.GetOrdinal("ShortName"));
                        newItem.ApplicationKeyword = r.GetString(r.GetOrdinal("ApplicationKeyword"));
                        newItem.ExecutableKeyword = r.GetString(r.GetOrdinal("ExecutableKeyword"));
                        newItem.CommandFolder = r.GetString(r.GetOrdinal("CommandFolder"));
                        newItem.CommandExec = r.GetString(r.GetOrdinal("CommandExec"));
                        newItem.CommandParameters = r.GetString(r.GetOrdinal("CommandParameters"));
                        newItem.Description = r.GetString(r.GetOrdinal("Description"));
                        newItem.AssistAvailInd = r.GetBoolean(r.GetOrdinal("AssistAvailInd"));

                        applicationList.Add(newItem);
                        comboBoxApplication.Items.Add(newItem.AutomationAppName);
                    }

                    // On an exception these closes are skipped, but the using block still disposes
                    // the connection.
                    r.Close();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    // Details go to the log under this class name; the user only sees a general
                    // message.
                    LogMessage.Log(new LogMessageModel()
                    {
                        Location = myClass,
                        Message = ex.Message,
                        SilentInd = false
                    });
                    ShowMessage("An error was encountered; please see the error log", true);
                }
            }
        }

        /// <summary>
        /// fill in the instructions
        /// </summary>
        private void PopulateApplicationInstructions(int automationAppId)
        {
            // Reset first, so that a missing row or a failed read leaves the help button driven by
            // the other rules.
            appInstructions = "";

            string selectString =
                "SELECT [Instructions] FROM [dbo].[UserAutomationApps] WHERE [AutomationAppId] = @AutomationAppId; ";

            using (SqlConnection conn = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                SqlCommand cmd = new SqlCommand(selectString, conn);
                cmd.Parameters.AddWithValue("@AutomationAppId", automationAppId);

                try
                {
                    conn.Open();
                    SqlDataReader r = cmd.ExecuteReader();
                    // When no row matches, appInstructions stays empty. If several matched, the
                    // last one read would win.
                    while (r.Read())
                    {
                        appInstructions = r.GetString(r.GetOrdinal("Instructions"));
                    }

                    r.Close();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    LogMessage.Log(new LogMessageModel()
                    {
                        Location = myClass,
                        Message = ex.Message,
                        SilentInd = false
                    });
                    ShowMessage("An error was encountered; please see the error log", true);
                }
            }
        }

        /// <summary>
        /// put stuff on the screen
        /// </summary>
        private void PopulateScreen()
        {
            textTaskShortName.Text = newTask.TaskShortName;
            textTaskName.Text = newTask.TaskName;
            textDescription.Text = newTask.Description;

            // A stored folder and file are joined for display. For example, "C:\Apps" and
            // "run.exe" show as "C:\Apps\run.exe". ValidateTask later splits the path back into
            // folder and file.
            if (newTask.CommandFolder == "")
            {
                textCommandLine.Text = newTask.CommandExec;
            }
            else
            {
                textCommandLine.Text = newTask.CommandFolder + "\\" + newTask.CommandExec;
            }

            textParameters.Text = newTask.CommandParameters;

            // Selects the entry whose AutomationAppId matches the task. With no match,
            // selectedApplicationIx stays -1 and nothing is selected. The index is set here
            // directly because the change handler is still suppressed by started.
            for (int i = 0; i < applicationList.Count; i++)
            {
                if (newTask.AutomationAppId == applicationList[i].AutomationAppId)
                {
                    selectedApplicationIx = i;
                    comboBoxApplication.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// save the header if anything was changed
        /// </summary>
        private bool SaveTask()
        {
            // skip save when nothing was changed
            if (EditCompareTasks.Compare(Variables.dialogTask, newTask) == true)
            {
                // When Compare reports newTask equal to the shared Variables.dialogTask, nothing
                // is written and the save counts as a success.
                return true;
            }

            // mark that something was updated
            Variables.dialogUpdated = true;

            // save change or new record
            bool retBool;
            string retMessage;
            // taskId is passed by ref to Insert to receive the new key; for Update it keeps the
            // existing TaskId, so the assignment after success works for both paths.
            int taskId = newTask.TaskId;
            UserAutomationTaskReadWrite writeTask = new UserAutomationTaskReadWrite();
            // A negative TaskId means insert, which fills taskId with the new key; otherwise the
            // existing row is updated.
            if (newTask.TaskId < 0)
            {
                retBool = writeTask.Insert(newTask, ref taskId, out retMessage);
            }
            else
            {
                retBool = writeTask.Update(newTask, out retMessage);
            }
            // The result message is shown in the error style whether the write succeeded or
            // failed.
            ShowMessage(retMessage, true);
            if (retBool == true)
            {
                // return the message
                BeldaTec.Variables.dialogMessage = retMessage;

                // update copies
                newTask.TaskId = taskId;

                // After a successful write, the shared copy becomes a fresh clone with its own
                // ReportFiles list. A second save without further edits then compares equal and is
                // skipped.
                Variables.dialogTask = (UserAutomationTaskModel)newTask.Clone();
                Variables.dialogTask.ReportFiles = new List<string>(newTask.ReportFiles);
            }

            return retBool;
        }

        /// <summary>
        /// check for gremlins
        /// </summary>
        private bool ValidateTask()
        {
            // Names are cleaned and written back to the screen before they are copied, so the user
            // sees the stored values.
            textTaskName.Text = Stringing.PrepNameString(textTaskName.Text.Trim());
            textTaskShortName.Text = Stringing.PrepNameString(textTaskShortName.Text.Trim());
            textDescription.Text = textDescription.Text.Trim();

            textCommandLine.Text = textCommandLine.Text.Trim();
            textParameters.Text = textParameters.Text.Trim();

            // transfer screen fields into new
            newTask.TaskName = textTaskName.Text;
            newTask.TaskShortName = textTaskShortName.Text;
            newTask.Description = textDescription.Text;

            // calc directory and file name
            if (textCommandLine.Text != "")
            {
                // Only a non-empty command line changes the stored folder and file. For catalogued
                // applications the box has been emptied by SetApplicationVisibility, so the task's
                // existing CommandFolder and CommandExec are kept.
                newTask.CommandFolder = Path.GetDirectoryName(textCommandLine.Text);
                newTask.CommandExec = Path.GetFileName(textCommandLine.Text);
            }

            newTask.CommandParameters = textParameters.Text;

            // Checks run in order and stop at the first failure. Fields have already been copied,
            // so a failed check still leaves newTask holding the screen values.
            if (newTask.TaskName == "")
            {
                ShowMessage("Task name is required", true);
                return false;
            }

            if (newTask.TaskShortName == "")
            {
                ShowMessage("Task short name is required", true);
                return false;
            }

            // The limit is inclusive: 1,000 characters pass and 1,001 are rejected.
            if (newTask.Description.Length > 1000)
            {
                ShowMessage("Description is too long; it must be at most 1,000 characters!", true);
                return false;
            }

            if (comboBoxApplication.SelectedIndex < 0)
            {
                ShowMessage("Selection of process application to be run is required", true);
                return false;
            }

            // The lookup entry has no executable of its own, so a file name must have been
            // entered.
            if (comboBoxApplication.SelectedIndex == 0 &&
                newTask.CommandExec == "")
            {
                ShowMessage("Application file name is required", true);
                return false;
            }

            // get the (valid) selected item
            if (comboBoxApplication.SelectedIndex >= 0)
            {
                selectedApplicationIx = comboBoxApplication.SelectedIndex;
                // The chosen application's id is copied into the task only after every check has
                // passed.
                newTask.AutomationAppId = applicationList[selectedApplicationIx].AutomationAppId;
            }

            return true;
        }

        /// <summary>
        /// turn on to indicate busy
        /// </summary>
        private void WholeDisable()
        {
            // Paired with WholeEnable. Together they bracket the modal search dialog.
            gridWhole.IsEnabled = false;
            gridWhole.Background = Brushes.LightGray;
        }

        /// <summary>
        /// turn off busy indication
        /// </summary>
        private void WholeEnable()
        {
            gridWhole.IsEnabled = true;
            gridWhole.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Shows/hides a message in the screen
        /// error = true (red, error), = false (blue, information)
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            // The colour is chosen before the text, with error defaulting to true (red). An empty
            // or whitespace-only message hides the label, whichever colour was set.
            labelStatusMsg.Content = "";

            if (error == false)
            {
                labelStatusMsg.Background = Brushes.CadetBlue;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }

            message = message.Trim();
            if (message == "")
            {
                // hide
                labelStatusMsg.Visibility = Visibility.Hidden;
            }
            else
            {
                // show
                labelStatusMsg.Visibility = Visibility.Visible;
            }
            labelStatusMsg.Content = message;
        }
    }
}
