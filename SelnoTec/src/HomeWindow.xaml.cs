/*
 * Main dashboard window for the automation database. The constructor runs application startup,
 * then fills the environment combo box from the shared database list, keeping a parallel list of
 * the matching entries. Refresh loads jobs, pending runs and recent submissions into in-memory
 * lists and then renders them. The search box and the UTC/local radio buttons re-render from those
 * lists without querying again. Pop-up report windows are kept in fields so that only one of each
 * is open and all are rebuilt on refresh. The window hides itself while a submission's steps are
 * shown and restores its status message when it is activated again.
 */
using BeldaTec;
using MMLibD;
using MMLibL;
using MMLibM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SelnoTec  // WPF
{
    public partial class HomeWindow : MMLibM.WindowBase
    {
        /// <summary>
        /// Written to MMLibM.Variables.traceLocale in the constructor and again on every
        /// activation, so the shared trace locale points back here after another window has changed
        /// it.
        /// </summary>
        private const string myName = "HomeWindow";
        /// <summary>
        /// Set to false only when this window hides itself to show a submission's steps;
        /// Window_Activated uses it to tell a return from that window apart from an ordinary
        /// activation.
        /// </summary>
        private bool isVisible = true;
        /// <summary>
        /// Stays false until the constructor has finished, so the radio button handlers ignore
        /// Checked events raised while the XAML is still loading, before the lists and grids are
        /// ready.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// Holds only the automation SQL Server entries, in the same order as the items in
        /// comboBoxEnvironment, so the combo's SelectedIndex is used directly as an index into this
        /// list.
        /// </summary>
        private List<DatabaseModel> databases = new List<DatabaseModel>();

        /// <summary>
        /// Raw data from the last Refresh; the Display methods filter these lists by the search
        /// text, so searching or switching UTC/local never queries the database again.
        /// </summary>
        private List<SysPendingSummaryModel> summaryList = new List<SysPendingSummaryModel>();
        private List<SysAutomationJobReportModel> submissionsList = new List<SysAutomationJobReportModel>();
        private List<JobCompiledModel> launcherJobs = new List<JobCompiledModel>();
        private List<JobCompiledModel> winServiceJobs = new List<JobCompiledModel>();
        private List<SysAutomationPendingModel> launcherPending = new List<SysAutomationPendingModel>();
        private List<SysAutomationPendingModel> winServicePending = new List<SysAutomationPendingModel>();

        /// <summary>
        /// One reference per pop-up report; a non-null value makes its pop button bring the
        /// existing window forward instead of opening a second copy, and Window_Activated sets it
        /// back to null once that window reports it is closing.
        /// </summary>
        private ReportJobsSummary formSummary;
        private ReportPendingJobs formPending;
        private ReportSubmissions formSubmitted;

        //------------------------------------------------------------
        // constructor
        //------------------------------------------------------------

        public HomeWindow()
        {
            // The WinForms settings and handlers are set up before InitializeComponent, so the two
            // exception handlers are in place before any XAML or startup code runs.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            InitializeComponent();

            // Tells shared libraries which window is active and that the client is a Windows
            // application, before the startup driver is called.
            MMLibM.Variables.traceLocale = myName;
            MMLibD.Variables.clientIsWindowsApp = true;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            labelCopyright.Content = BeldaTec.Constants.copyright + "  -  All Rights Reserved";
            labelTrademark.Content = "Larkspur Logo, 'Larkspur' and 'Larkspur Automation' are trademarks of Larkspur LLC";

            // The title string is assigned to BeldaTec.Constants.pageTitle and to this window's
            // Title in one statement.
            Title = BeldaTec.Constants.pageTitle = "Larkspur Automation: Dashboard";

            //----------

            StartupAppReturn startupReturn = new StartupApplicationMainDriver().LetsGo(this, "rentetor", "SelnoTec", 1, 1, false, MMLibM.Constants.logFileCountLimit, 0);
            // When startup fails the window closes at once; the return skips all database and
            // combo box setup, since none of it can run without a started application.
            if (!startupReturn.ReturnStatus)
            {
                string failedLocation;
                // An empty FailedLocation is replaced by a fixed marker, so the message always
                // ends with some location text.
                if (startupReturn.FailedLocation == "")
                {
                    failedLocation = "(####)";
                }
                else
                {
                    failedLocation = startupReturn.FailedLocation;
                }
                MMLibM.MessageBox.Show(this, "Application startup failed! Contact your administrator.  " + failedLocation);
                Close();
                return;
            }

            // Starts from the connection string for the "automation" keyword; once the combo box
            // selection changes, the selected environment's string replaces it.
            BeldaTec.Constants.automationConnectionString = MMLibM.DBFunctions.GetConnectionString("automation", "");

            // Applies the preferences that startup loaded into MMLibM.Preferences.preferencesList.
            PreferencesStartup p = new PreferencesStartup();
            p.Update(MMLibM.Preferences.preferencesList);

            //---

            // pull up a list for the admin database entries for the menu

            for (int i = 0; i < MMLibM.Variables.databases.Count; i++)
            {
                // Only entries whose keyword is "automation" and whose access method is
                // "sqlserver" become environments; each one is added to databases and to the combo
                // box together, which keeps the two lists in step.
                if (MMLibM.Variables.databases[i].Keyword == "automation" &&
                    MMLibM.Variables.databases[i].AccessMethod == "sqlserver")
                {
                    // The purpose is uppercased and written back into the shared entry, so later
                    // code that reads DatabasePurpose (e.g. mainDatabasePurpose on selection) gets
                    // the uppercase form; for example "uat" becomes "UAT" and is listed as "User
                    // Acceptance".
                    string purpose = MMLibM.Variables.databases[i].DatabasePurpose.ToUpper();
                    MMLibM.Variables.databases[i].DatabasePurpose = purpose;
                    // Any purpose other than DEV, UAT, PROD or ADMIN keeps the label "Other", and
                    // the entry is still added.
                    string description = "Other";
                    if (purpose == "DEV")
                    {
                        description = "Development";
                    }         
                    else if (purpose == "UAT")
                    {
                        description = "User Acceptance";
                    }
                    else if (purpose == "PROD")
                    {
                        description = "Production";
                    }
                    else if (purpose == "ADMIN")
                    {
                        description = "Administration";
                    }
                    databases.Add(MMLibM.Variables.databases[i]);
                    comboBoxEnvironment.Items.Add(description);                   
                }
            }
            // Selects the first environment listed, which is the first qualifying entry in the
            // shared database list.
            comboBoxEnvironment.SelectedIndex = 0;

            // Loads and shows every list before the window appears, then hides the status label
            // with an empty, non-error message.
            Refresh();

            ShowMessage("", true);

            textSearch.Focus();
            // From here on the radio button handlers act on their events.
            started = true;
        }

        //------------------------
        // catches all of the uncaptured / unknown exceptions that were not handled
        //------------------------

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Shows the exception message to the user and writes it plus two fixed lines to the
            // activity log; the handler does not rethrow or close the application.
            string message = e.Exception.Message + " Please see application log and contact support.";
            Console.WriteLine(message);
            System.Windows.Forms.MessageBox.Show(message, "Unhandled Thread Exception");
            LogToFile.LogActivity(message);
            LogToFile.LogActivity("An error was encountered; please contact support");
            LogToFile.LogActivity("*** Fatal Error ***");
            return;
        }

        //------------------------

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Same reporting as the thread handler, but for exceptions that reach the application
            // domain, with its own dialog caption.
            var ex = e.ExceptionObject as Exception;
            string message = ex.Message + " Please see application log and contact support.";
            Console.WriteLine(message);
            System.Windows.Forms.MessageBox.Show(message, "Unhandled UI Exception");
            LogToFile.LogActivity(message);
            LogToFile.LogActivity("An error was encountered; please contact support");
            LogToFile.LogActivity("*** Fatal Error ***");
        }

        //------------------------------------------------------------

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hands this window to UserRunConfig.Restore once the window has loaded.
            UserRunConfig r = new UserRunConfig();
            r.Restore(this);
        }

        //------------------------
        // track where they were
        //------------------------
        private void Window_Activated(object sender, EventArgs e)
        {
            // Each activation moves focus to the logo, clears the shared GoHome flag and sets the
            // trace locale back to this window.
            pageLogo.Focus();

            MMLibM.Variables.GoHome = false;
            MMLibM.Variables.traceLocale = myName;

            // Drops the reference to each pop-up report that has set its closing flag, so the next
            // pop button click creates a new window; if reading the flag throws, the reference is
            // dropped as well.
            if (formSummary != null)
            {
                try
                {
                    if (formSummary.closing == true)
                    {
                        formSummary = null;
                    }
                }
                catch
                {
                    formSummary = null;
                }
            }
            
            if (formPending != null)
            {
                try
                {
                    if (formPending.closing == true)
                    {
                        formPending = null;
                    }
                }
                catch
                {
                    formPending = null;
                }
            }
                
            if (formSubmitted != null)
            {
                try
                {
                    if (formSubmitted.closing == true)
                    {
                        formSubmitted = null;
                    }
                }
                catch
                {
                    formSubmitted = null;
                }
            }

            // this is the return 

            if (isVisible)
            {
                return;
            }

            isVisible = true;

            // Shows the message the other window left in the shared variables, then resets them to
            // an empty message with the error flag on, so the same message is not shown on the
            // next return.
            ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
            MMLibM.Variables.homeReturningMessage = "";
            MMLibM.Variables.homeReturningError = true;
        }

        //------------------------------------------------------------
        // exit processing
        //------------------------------------------------------------

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key pressed in the window is passed to MMLibM.KeyCheck along with the version
            // release and application date.
            MMLibM.KeyCheck.DalraDor(BeldaTec.Constants.versionRelease, BeldaTec.Constants.applicationDate, "", e);
            return;
        }

        /// <summary>
        /// Each close path ends here, including the exit buttons and the Close() after a failed
        /// startup, so the application shutdown always runs with code 0.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MMLibM.Shutdown.ExitApplication(this, 0);
            return;
        }

        //===========================================

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            // Opens the shared instructions window with the "rentetor-dashboard" key.
            MMLibM.Instructions i = new MMLibM.Instructions(this, "rentetor-dashboard");
            i.Show();
        }

        //------------------------------------------------------------

        private void ButtonMenuAbout_Click(object sender, RoutedEventArgs e)
        {
            // Each menu handler clears the status message before opening its BeldaTec.Menu dialog,
            // so an old error is not left next to the new dialog.
            ShowMessage("");
            BeldaTec.Menu.About(this);
        }

        private void ButtonMenuContactManyMind_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            BeldaTec.Menu.ContactDalraDor(this);
        }

        private void ButtonMenuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonMenuLegal_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            BeldaTec.Menu.Legal(this);
        }

        private void ButtonMenuLicense_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            BeldaTec.Menu.License(this);
        }

        private void ButtonMenuManyMindWebsite_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            BeldaTec.Menu.DalraDorWebsite(this);
        }

        private void ButtonMenuPrivacy_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            BeldaTec.Menu.Privacy(this);
        }

        //------------------------------------------------------------
        // process id set 
        //------------------------------------------------------------

        private void ComboBoxEnvironment_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Switching environment points the automation connection string and the shared
            // main-database variables at the chosen entry, then reloads every list from that
            // database.
            ShowMessage("");

            int index;
            index = comboBoxEnvironment.SelectedIndex;

            // databases[index] relies on the combo items and the databases list being added in the
            // same order in the constructor.
            BeldaTec.Constants.automationConnectionString = databases[index].ConnectionString;
            MMLibM.Variables.mainDatabaseServer = databases[index].DatabaseServer;
            MMLibM.Variables.mainDatabaseName = databases[index].DatabaseName;
            MMLibM.Variables.mainDatabasePurpose = databases[index].DatabasePurpose;

            Refresh();
        }

        //------------------------------------------------------------

        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            ShowMessage("");

            // Only the Return key runs a search; the text is trimmed first so surrounding spaces
            // do not stop a match.
            if (e.Key == Key.Return)
            {
                textSearch.Text = textSearch.Text.Trim();
                DisplaySummaryList();
                DisplayPendingJobs();
                DisplaySubmissionsList();
                textSearch.Focus();
            }
        }

        //------------------------------------------------------------

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // Trims the search text and re-renders all three lists from the data already loaded,
            // without querying again.
            textSearch.Text = textSearch.Text.Trim();
            DisplaySummaryList();
            DisplayPendingJobs();
            DisplaySubmissionsList();
            textSearch.Focus();
        }

        //------------------------
        // clear the text box
        //------------------------

        private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // With an empty search text, every Display method shows every loaded row.
            textSearch.Text = "";
            DisplaySummaryList();
            DisplayPendingJobs();
            DisplaySubmissionsList();
            textSearch.Focus();
        }

        //===========================================
        // routines
        //===========================================

        private void BuildLists()
        {
            // Counts failed loads; each step still runs after an earlier one fails, and the
            // decision is made once at the end.
            int check = 0;

            // All lists are emptied before loading, so results from a previous environment or
            // refresh are not kept.
            summaryList.Clear();

            launcherJobs.Clear();
            winServiceJobs.Clear();

            launcherPending.Clear();
            winServicePending.Clear();

            JobListCompiler jobCompiler = new JobListCompiler();

            // The launcher and service job lists come from the same Build call and differ only in
            // the last two flags.
            bool launcherJobsOk = jobCompiler.Build(-1, true, true, false, ref launcherJobs);
            if (!launcherJobsOk)
            {
                check++;
            }

            bool serviceJobsOk = jobCompiler.Build(-1, true, false, true, ref winServiceJobs);
            if (!serviceJobsOk)
            {
                check++;
            }

            SysPendingReadWrite p = new SysPendingReadWrite();

            bool summaryOk = p.Summary(ref summaryList);
            if (!summaryOk)
            {
                check++;
            }

            // Jobs not triggered by a schedule are turned into pending rows first; the same lists
            // are then passed to p.Read for the launcher and the service.
            BuildNonSchedulePendingJobs(launcherJobs, ref launcherPending);
            BuildNonSchedulePendingJobs(winServiceJobs, ref winServicePending);
            
            bool pendingLauncherOk = p.Read(-1, true, false, ref launcherPending);
            if (!pendingLauncherOk)
            {
                check++;
            }

            bool pendingServiceOk = p.Read(-1, false, true, ref winServicePending);
            if (!pendingServiceOk)
            {
                check++;
            }

            // On any failure both pending lists are emptied and an error is shown; summaryList and
            // the job lists keep whatever their calls left.
            if (check > 0)
            {
                launcherPending.Clear();
                winServicePending.Clear();

                ShowMessage("An error was encountered; please see the error log");
                return;
            }

            // Only the launcher list is checked; when it is empty, both pending lists are cleared
            // and a message says no schedule was found.
            if (launcherPending.Count == 0)
            {
                launcherPending.Clear();
                winServicePending.Clear();

                ShowMessage("Could not find any job schedule");
                return;
            }
        }

        //------------------------

        private void DisplaySummaryList()
        {
            // A row is skipped when removing the lowercased search text from its lowercased name
            // leaves the name unchanged, i.e. a case-insensitive substring test: search "load"
            // keeps "Nightly Load" because "nightly load" becomes "nightly " and differs.
            string search = textSearch.Text.ToLower();

            reportSummary.Items.Clear();

            for (int i = 0; i < summaryList.Count; i++)
            {
                if (search != "")
                {
                    string name = summaryList[i].WorkflowName.ToLower();
                    string check = name.Replace(search, "");
                    if (name == check)
                    {
                        continue;
                    }
                }
             
                reportSummary.Items.Add(summaryList[i]);
            }
        }

        //------------------------

        private void BuildNonSchedulePendingJobs(List<JobCompiledModel> jobs,
            ref List<SysAutomationPendingModel> pendings)
        {
            // Only active workflows qualify: not draft, completed, suspended or disabled, and not
            // triggered by "schedule".
            for (int i = 0; i < jobs.Count; i++)
            {
                if (jobs[i].workflow.DraftInd == false &&
                    jobs[i].workflow.CompletedInd == false &&
                    jobs[i].workflow.SuspendedInd == false &&
                    jobs[i].workflow.DisabledInd == false &&
                    jobs[i].workflow.TriggerBy != "schedule")
                {
                    SysAutomationPendingModel m = new SysAutomationPendingModel();
                    // Trigger codes "file", "job" and "manual" get display labels; any other code
                    // leaves TriggerByName unset.
                    if (jobs[i].workflow.TriggerBy == "file")
                    {
                        m.TriggerByName = "File Arrival";
                    }
                    else if (jobs[i].workflow.TriggerBy == "job")
                    {
                        m.TriggerByName = "Ending Job";
                    }
                    else if (jobs[i].workflow.TriggerBy == "manual")
                    {
                        m.TriggerByName = "Manual or Job";
                    }
                    // These rows have no scheduled time, so the run time is set to
                    // MMLibD.Constants.emptyDate.
                    m.RunDateTime = MMLibD.Constants.emptyDate;
                    m.TimeOffset = jobs[i].workflow.TimeOffset;
                    m.WorkflowId = jobs[i].workflow.WorkflowId;
                    m.WorkflowName = jobs[i].workflow.WorkflowName;
                    pendings.Add(m);
                }
            }
        }

        //------------------------

        private void DisplayPendingJobs()
        {
            string check;
            string time;
            // Both the launcher and the service grid are refilled on each call, whichever one is
            // visible, so switching the run radio only changes visibility.
            string search = textSearch.Text.ToLower();

            // launcher first --------------------

            reportPendingLauncher.Items.Clear();

            for (int i = 0; i < launcherPending.Count; i++)
            {
                if (search != "")
                {
                    string name = launcherPending[i].WorkflowName.ToLower();
                    check = name.Replace(search, "");
                    if (name == check)
                    {
                        continue;
                    }
                }
                // The pending radio chooses the UTC or local text of the stored time; the row
                // shown is a new model holding only the trigger label, that time and the name.
                if (radioPendingUTC.IsChecked == true)
                {
                    time = launcherPending[i].UTCDateTime;
                }
                else
                {
                    time = launcherPending[i].LocalDateTime;
                }

                SysAutomationPendingModel m = new SysAutomationPendingModel();
                m.TriggerByName = launcherPending[i].TriggerByName;
                m.ShowDateTime = time;
                m.WorkflowName = launcherPending[i].WorkflowName;
                reportPendingLauncher.Items.Add(m);
            }

            // the windows services ---------------------------

            reportPendingWinService.Items.Clear();

            // Same filter and time choice as the launcher loop above, for the service list.
            for (int i = 0; i < winServicePending.Count; i++)
            {
                if (search != "")
                {
                    string name = winServicePending[i].WorkflowName.ToLower();
                    check = name.Replace(search, "");
                    if (name == check)
                    {
                        continue;
                    }
                }
                if (radioPendingUTC.IsChecked == true)
                {
                    time = winServicePending[i].UTCDateTime;
                }
                else
                {
                    time = winServicePending[i].LocalDateTime;
                }


                SysAutomationPendingModel m = new SysAutomationPendingModel();
                m.TriggerByName = winServicePending[i].TriggerByName;
                m.ShowDateTime = time;
                m.WorkflowName = winServicePending[i].WorkflowName;
                reportPendingWinService.Items.Add(m);
            }
        }

        //------------------------

        private void BuildSubmissionsList()
        {
            SysAutomationJobLog a = new SysAutomationJobLog();
            // Reads the job log over the whole range from emptyDate to ultimateDate into
            // submissionsList; on failure only an error message is shown.
            bool ok = a.Read(200, 0, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref submissionsList, -1, -1);
            if (!ok)
            {
                ShowMessage("An error was encountered; please see the error log");
                return;
            }
        }

        //------------------------
        
        private void DisplaySubmissionsList()
        {
            string check;
            string time;
            // Uses the same substring filter as the other lists, with the submission radio
            // choosing UTC or local start time.
            string search = textSearch.Text.ToLower();

            reportSubmission.Items.Clear();

            for (int i = 0; i < submissionsList.Count; i++)
            {
                if (search != "")
                {
                    string name = submissionsList[i].WorkflowName.ToLower();
                    check = name.Replace(search, "");
                    if (name == check)
                    {
                        continue;
                    }
                }
                if (radioSubmissionUTC.IsChecked == true)
                {
                    time = submissionsList[i].ShowUTCTime;
                }
                else
                {
                    time = submissionsList[i].ShowLocalTime;
                }

                // The copied row keeps WorkflowId and AutomationJobLogId, which
                // ButtonSubmissionDetails reads from the clicked row's DataContext.
                SysAutomationJobReportModel m = new SysAutomationJobReportModel();
                m.ShowStartTime = time;
                m.ShowLapsTime = submissionsList[i].ShowLapsTime;
                m.WorkflowName = submissionsList[i].WorkflowName;
                m.SubmittedVia = submissionsList[i].SubmittedVia;
                m.Status = submissionsList[i].Status;
                m.TriggeredBy = submissionsList[i].TriggeredBy;
                m.Message = submissionsList[i].Message;
                m.WorkflowId = submissionsList[i].WorkflowId;
                m.AutomationJobLogId = submissionsList[i].AutomationJobLogId;
                reportSubmission.Items.Add(m);
            }
        }

        //------------------------------------------------------------

        private void RadioPending_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored until construction finishes; after that the run radio shows either the
            // service grid or the launcher grid and re-renders both pending lists.
            if (!started)
            {
                return;
            }

            ShowMessage("");

            if (radioRunService.IsChecked == true)
            {
                gridLauncher.Visibility = Visibility.Hidden;
                gridWinService.Visibility = Visibility.Visible;
            }
            else
            {
                gridLauncher.Visibility = Visibility.Visible;
                gridWinService.Visibility = Visibility.Hidden;
            }
            DisplayPendingJobs();
        }

        private void RadioSubmission_Checked(object sender, RoutedEventArgs e)
        {
            // After startup, switching the time radio re-renders the submissions list from data
            // already loaded.
            if (!started)
            {
                return;
            }

            ShowMessage("");

            DisplaySubmissionsList();
        }

        //===========================================
        // pop up list reports
        //===========================================

        private void ButtonSummaryPop_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // When the summary report is already open it is restored from minimized and focused; a
            // new one is offset from this window and shown.
            if (formSummary != null)
            {
                if (formSummary.WindowState == WindowState.Minimized)
                {
                    formSummary.WindowState = WindowState.Normal;
                }
                formSummary.Focus();
                return;
            }
            formSummary = new ReportJobsSummary(this);

            Display.OffsetWindowCoordinates(this, formSummary);
            formSummary.Show();
        }

        //------------------------

        private void ButtonPendingPop_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // Same single-instance handling as the summary pop-up, for the pending jobs report.
            if (formPending != null)
            {
                if (formPending.WindowState == WindowState.Minimized)
                {
                    formPending.WindowState = WindowState.Normal;
                }
                formPending.Focus();
                return;
            }
            formPending = new ReportPendingJobs(this);

            Display.OffsetWindowCoordinates(this, formPending);
            formPending.Show();
        }

        //------------------------

        private void ButtonSubmittedPop_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // When the submissions report has a steps window open, that steps window is restored
            // and focused instead of the report itself.
            if (formSubmitted != null)
            {
                if (formSubmitted.formSteps != null)
                {
                    if (formSubmitted.formSteps.WindowState == WindowState.Minimized)
                    {
                        formSubmitted.formSteps.WindowState = WindowState.Normal;
                    }
                    formSubmitted.formSteps.Focus();
                    return;
                }
                else
                {
                    if (formSubmitted.WindowState == WindowState.Minimized)
                    {
                        formSubmitted.WindowState = WindowState.Normal;
                    }
                    formSubmitted.Focus();
                    return;
                }
            }
            formSubmitted = new ReportSubmissions(this);

            Display.OffsetWindowCoordinates(this, formSubmitted);
            formSubmitted.Show();
        }

        //========================================================
        // refresh
        //========================================================

        private void ButtonRefreshReports_Click(object sender, RoutedEventArgs e)
        {
            // Reloads everything from the database, including any open pop-up reports.
            Refresh();
        }

        //========================================================
        // details
        //========================================================

        private void ButtonPendingDetails_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // this function is not functional due to positional clicks in 
            // the report.  the set of buttons are all the same in each place
            // and thus do not identify which one was actually clicked.  
            // this could all be moved to a DataGridTemplateColumn instead of 
            // button columns, but that would need to be a seperate project
            // to design and implement across the entire code base (miles and
            // miles of code).
        }

        private void ButtonSubmissionDetails_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");

            // The clicked button's DataContext is the row model built in DisplaySubmissionsList,
            // which supplies the log id and workflow name for the steps window.
            int automationJobLogId = ((SysAutomationJobReportModel)((FrameworkElement)sender).DataContext).AutomationJobLogId;
            string workflowName = ((SysAutomationJobReportModel)((FrameworkElement)sender).DataContext).WorkflowName;

            // This window is hidden and isVisible set to false before the steps window opens in
            // the same position, so the next activation shows the returning message.
            Hide();
            isVisible = false;

            ReportSubmissionSteps f = new ReportSubmissionSteps(this, automationJobLogId, workflowName, false);
            Display.CloneWindowCoordinates(this, f);
            f.Show();
        }

        //========================================================
        // client support functions
        //========================================================

        private void Refresh()
        {
            // Lists are built before they are displayed, and the submissions list is loaded before
            // its display, so each view renders fresh data.
            ShowMessage("");
            BuildLists();
            DisplaySummaryList();
            DisplayPendingJobs();
            BuildSubmissionsList();
            DisplaySubmissionsList();

            // Keeps the service grid's visibility in step with the run radio after a reload.
            gridWinService.Visibility = radioRunService.IsChecked == true ? Visibility.Visible : Visibility.Hidden;

            // Each open pop-up report rebuilds as well, so it shows data from the same environment
            // as this window.
            if (formSummary != null)
            {
                formSummary.RebuildReport();
            }
            if (formPending != null)
            {
                formPending.RebuildReport();
            }
            if (formSubmitted != null)
            {
                formSubmitted.RebuildReport();
            }
        }
        //------------------------------------------------------------
        // display the message on the page
        //------------------------------------------------------------

        private void ShowMessage(string message, bool error = true)
        {
            // Both the error and non-error forms set a background colour; a message that is empty
            // after trimming hides the label, which is how calls with "" clear an old status.
            labelStatusMsg.Content = "";

            if (!error)
            {
                labelStatusMsg.Background = Brushes.Gray;
            }
            else
            {
                labelStatusMsg.Background = Brushes.Firebrick;
            }

            message = message.Trim();
            if (message == "")
            {
                labelStatusMsg.Visibility = Visibility.Hidden;
            }
            else
            {
                labelStatusMsg.Visibility = Visibility.Visible;
            }
            labelStatusMsg.Content = message;
        }
    }
}
