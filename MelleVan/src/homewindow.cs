/*
 * Runs the home window of a jobs-designer desktop app. The constructor hooks global exception
 * handlers, runs a startup check, loads preferences and fills the pending-jobs and submissions
 * lists. After the first render, it counts tasks and workflows and fills the two recent-item grids
 * from the automation database. Most buttons and menu items clear the status bar, then call a
 * shared action method or open another window; most of those hand-offs hide this window and set
 * isVisible to false. When the window is activated again with isVisible false, it rereads the
 * database and shows any message left for it in shared variables. Report rows are cached in lists
 * so the radio buttons can redraw without re-reading, and the two pop-out report windows are
 * remembered so each is opened only once while it stays open.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using forms = System.Windows.Forms;

using BeldaTec;
using MMLibD;
using MMLibL;
using MMLibM;
using Var = MMLibM.Variables;

namespace MelleVan
{
    /// <summary>
    /// Interaction logic for HomeWindow.xaml
    /// </summary>
    public partial class HomeWindow : MMLibM.WindowBase
    {
        /// <summary>
        /// Written into Var.traceLocale on construction and on every activation, and used as the
        /// Location of logged database errors.
        /// </summary>
        private const string myName = "HomeWindow";
        /// <summary>
        /// Set only at the very end of a successful constructor. Until then RadioReport_Checked
        /// ignores Checked events, which can fire while the XAML is loading, before the report
        /// lists and grids are ready.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Cleared by every path that hides this window to open another one. Window_Activated
        /// checks it to tell a plain focus change (true, nothing reloaded) from a return to this
        /// window (false, counts and grids reloaded).
        /// </summary>
        private bool isVisible = true;

        /// <summary>
        /// Working list filled by BuildPendingJobs from the job compiler. It is cleared and
        /// refilled on each build and is only read inside that method.
        /// </summary>
        private List<JobCompiledModel> compiledJobs = new List<JobCompiledModel>();
        /// <summary>
        /// Rows for the pending report. BuildPendingJobs fills it and DisplayPendingJobs copies it
        /// into the grid, so switching the UTC/local choice redraws without another read.
        /// </summary>
        private List<SysAutomationPendingModel> pendingReport = new List<SysAutomationPendingModel>();
        /// <summary>
        /// Cached job-log rows from BuildsubmissionsList. DisplaySubmissionsList filters and
        /// formats them on each redraw, for example when the abnormal-only radio is toggled.
        /// </summary>
        private List<SysAutomationJobReportModel> submissionsList = new List<SysAutomationJobReportModel>();

        /// <summary>
        /// Pop-out pending report window, or null. ButtonPendingPop_Click reuses it while it is
        /// non-null, and Window_Activated drops it once its closing flag is set.
        /// </summary>
        private ReportPendingJobs formPending = null;
        /// <summary>
        /// Pop-out submissions report window, or null. It may itself own a steps window
        /// (formSteps), which ButtonSubmittedPop_Click brings forward ahead of the report.
        /// </summary>
        private ReportSubmissions formSubmitted = null;

        /// <summary>
        /// contructor 
        /// </summary>
        public HomeWindow()
        {
            // The WinForms setup calls and both exception hooks come before InitializeComponent.
            // That way, failures while building the XAML or running the startup check reach the
            // handlers below.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Builds the XAML controls; every control field used below is null until this has run.
            InitializeComponent();

            // Shared trace location, also reset on every activation so it names this window again
            // after a child window has changed it.
            Var.traceLocale = myName;

            MMLibD.Variables.clientIsWindowsApp = true;

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            this.labelCopyright.Content = BeldaTec.Constants.copyright + "  -  All Rights Reserved";
            this.labelTrademark3.Content = "DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of DalraDor LLC";

            // The chained assignment writes the same title text into the shared pageTitle constant
            // and into this window's Title.
            this.Title = BeldaTec.Constants.pageTitle = "RenteTor: Jobs Designer";

            //  startup routine to validate the application settings db and connection strings
            StartupAppReturn startupReturn = new StartupApplicationMainDriver().LetsGo(
                this, "rentetor", "MelleVan", 1, 1, false, MMLibM.Constants.logFileCountLimit, 0);

            // A failed startup check stops construction here: the lists are never built and
            // started stays false. If no failed location was reported, a fixed placeholder is
            // shown in its place.
            if (startupReturn.ReturnStatus == false)
            {
                string description;

                // An empty FailedLocation is replaced by a fixed placeholder, so the message box
                // never ends in a bare trailing space.
                if (startupReturn.FailedLocation == "")
                    description = "(####)";
                else
                    description = startupReturn.FailedLocation;

                MMLibM.MessageBox.Show(this, "Application startup failed! Contact your administrator.  " + description);
                // Close is followed by return, so none of the database work below runs for a
                // window that failed to start.
                this.Close();
                return;
            }

            //  update the Constants from system preferences
            BeldaTec.Constants.automationConnectionString = MMLibM.DBFunctions.GetConnectionString("automation", "");

            // Runs after the connection string is set and before any list is built. The
            // preferences it applies from the shared preferences list come from the startup check
            // above.
            PreferencesStartup pStart = new PreferencesStartup();
            pStart.Update(MMLibM.Preferences.preferencesList);

            //  build pending jobs list
            BuildPendingJobs();
            // Each Build step fills its cached list and the matching Display step copies it into
            // its grid. Build must come first, or the grid shows the previous contents, which are
            // empty at this point.
            DisplayPendingJobs();

            //  build submissions list
            BuildsubmissionsList();
            DisplaySubmissionsList();

            // Hides the status bar: an empty message always sets Visibility to Hidden.
            ShowMessage("", true);

            // From here on, radio Checked events redraw the report grids.
            this.started = true;
        }
        /// <summary>
        /// Handler for exceptions on the WinForms message loop. It shows the message in a WinForms
        /// message box, writes it to the console and writes three lines to the activity log.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // The same suffix is appended in both handlers so the user is always pointed to the
            // log.
            string message = e.Exception.Message + " Please see application log and contact support.";
            Console.WriteLine(message);

            forms.MessageBox.Show(message, "Unhandled Thread Exception");

            LogToFile.LogActivity(message);
            LogToFile.LogActivity("An error was encountered; please contact support");
            LogToFile.LogActivity("*** Fatal Error ***");
        }
        /// <summary>
        /// Handler for exceptions no other code caught on any thread of the domain. It reports them
        /// the same way as the thread handler, reading the message from the ExceptionObject cast to
        /// Exception.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string message = (e.ExceptionObject as Exception).Message + " Please see application log and contact support.";
            Console.WriteLine(message);

            forms.MessageBox.Show(message, "Unhandled UI Exception");

            LogToFile.LogActivity(message);
            LogToFile.LogActivity("An error was encountered; please contact support");
            LogToFile.LogActivity("*** Fatal Error ***");
        }

        //  event handling

        /// <summary>
        /// restore this article's last-used windows screen position
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, after the constructor has set CenterScreen, so a restored position
            // takes the place of the centred one.
            UserRunConfig pConfig = new UserRunConfig();
            pConfig.Restore(this);
        }
        /// <summary>
        /// event handler for rendering
        /// </summary>
        private void Window_Rendered(object sender, EventArgs e)
        {
            // Runs after the first render, not in the constructor. The counts and recent grids are
            // read from the database only once the window is on screen, using the connection
            // string the constructor set.
            this.ReviewSchedule();
            this.PopulateGrids();
        }
        /// <summary>
        /// make helper forms go away when the main comes into focus 
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, including the first one and a return from a pop-out
            // report.
            this.mainImage.Focus();

            //  lets us know to stay on the same page/screen when the next page finishes (it will be this one)
            Var.GoHome = false;
            Var.traceLocale = myName;

            // Reading the closing flag is wrapped so that any exception on the report window also
            // drops the reference. Either way the next pop-out click builds a fresh report window.
            if (this.formSubmitted != null)
            {
                try
                {
                    if (this.formSubmitted.closing)
                    {
                        this.formSubmitted = null;
                    }
                }
                catch
                {
                    this.formSubmitted = null;
                }
            }
            // The pending report's closing flag is read without a try block; once it is set, the
            // next pending pop-out click creates a new report.
            if (this.formPending != null && this.formPending.closing)
            {
                this.formPending = null;
            }

            // Plain focus changes end here. The reload below only happens after a path that hid
            // this window and set isVisible to false.
            if (this.isVisible)
            {
                return;
            }

            // Reset first, so an activation during the reload below does not start a second
            // reload.
            this.isVisible = true;

            // Brings the window back onto a visible screen area before refreshing, because the
            // child window may have moved the shared coordinates.
            Display.NormalizeCoordinates(this);

            this.ReviewSchedule();

            this.PopulateGrids();

            // Shows whatever the returning window left in the shared message variables. The two
            // resets then make the next plain return show nothing; with an empty message the bar
            // is hidden whatever the error flag says.
            ShowMessage(Var.homeReturningMessage, Var.homeReturningError);
            Var.homeReturningMessage = "";
            Var.homeReturningError = true;
        }
        /// <summary>
        /// event handler for buttons and their keystrokes
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every key press is passed on, together with the release constants, to the shared key
            // checker.
            KeyCheck.DalraDor(BeldaTec.Constants.versionRelease, BeldaTec.Constants.applicationDate, "", e);
        }
        /// <summary>
        /// end the app if we are closing
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close, from the exit button, the menu or the title bar, goes through this one
            // shutdown call with exit code 0.
            Shutdown.ExitApplication(this, 0);
        }
        /// <summary>
        /// button exit application
        /// </summary>
        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Routes through Window_Closing, so the application ends rather than just this window.
            this.Close();
        }

        /// <summary>
        /// button "About"
        /// </summary>
        private void ButtonMenuAbout_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            BeldaTec.Menu.About(this);
        }
        /// <summary>
        /// button "DalraDor"
        /// </summary>
        private void ButtonMenuContactDalraDor_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            BeldaTec.Menu.ContactDalraDor(this);
        }
        /// <summary>
        /// button "Legal"
        /// </summary>
        private void ButtonMenuLegal_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            BeldaTec.Menu.Legal(this);
        }
        /// <summary>
        /// button "License"
        /// </summary>
        private void ButtonMenuLicense_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            BeldaTec.Menu.License(this);
        }
        /// <summary>
        /// button "DalraDor Corporation"
        /// </summary>
        private void ButtonMenuDalraDorWebsite_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            BeldaTec.Menu.DalraDorWebsite(this);
        }
        /// <summary>
        /// button "Privacy"
        /// </summary>
        private void ButtonMenuPrivacy_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            BeldaTec.Menu.Privacy(this);
        }
        /// <summary>
        /// The menu handlers below follow the same pattern as the buttons: clear the status bar,
        /// then call the shared action method, so the menu and the button always do the same thing.
        /// </summary>
        private void ButtonMenuNewTask_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonNewTask();
        }
        private void ButtonMenuEditTask_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonEditTask();
        }
        private void ButtonMenuNewWorkflow_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonNewWorkflow();
        }
        private void ButtonMenuEditWorkflow_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonEditWorkflow();
        }
        /// <summary>
        /// close down and exit the application
        /// </summary>
        private void ButtonMenuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void ButtonMenuWorkflowExport_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonWorkflowExport();
        }
        private void ButtonMenuWorkflowImport_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonWorkflowImport();
        }
        private void ButtonMenuWorkflowRestore_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonWorkflowRestore();
        }
        private void ButtonMenuCloneWorkflow_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonWorkflowClone();
        }
        private void ButtonMenuStartHere_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonStartHere();
        }
        private void ButtonMenuInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonInstructions();
        }
        private void ButtonMenuSpinOffLauncher_Click(object sender, RoutedEventArgs e)
        {
            // Spin-off items pass a fixed keyword to RunJobNow, which sets its own status message,
            // so these handlers do not clear it first.
            RunJobNow("mmautolauncher");
        }
        private void ButtonMenuSpinOffDashboard_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("selnotec");
        }
        private void ButtonMenuSpinOffReporter_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("evdenex");
        }
        private void ButtonMenuSpinOffService_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmautoservice");
        }
        private void ButtonMenuSpinOffAdmin_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("zalnetor");
        }
        private void ButtonMenuSpinOffIdleBird_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmidlebird");
        }
        private void ButtonMenuSpinOffIdleCar_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmidlecar");
        }
        private void ButtonMenuSpinOffIdleTime_Click(object sender, RoutedEventArgs e)
        {
            RunJobNow("mmidletime");
        }
        private void ButtonMenuToolsApplications_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ToolApplications();
        }
        private void ButtonMenuToolsContacts_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ToolContacts();
        }
        private void ButtonMenuToolsSetup_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ToolSetup();
        }

        /// <summary>
        /// button New Task
        /// </summary>
        private void ButtonNewTask_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonNewTask();
        }
        /// <summary>
        /// new task
        /// </summary>
        private void ButtonNewTask()
        {
            // Hide and the isVisible flag always go together, so that Window_Activated reloads
            // counts and grids when the designer hands control back.
            Hide();
            this.isVisible = false;

            // An id of -1 asks the designer for a new, blank task. The edit paths pass the id of
            // an existing row instead.
            TaskDesigner sc01 = new TaskDesigner(this, -1);
            Display.CloneWindowCoordinates(this, sc01);
            sc01.Show();
        }
        /// <summary>
        /// button Edit Task
        /// </summary>
        private void ButtonEditTask_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonEditTask();
        }
        /// <summary>
        /// edit task
        /// </summary>
        private void ButtonEditTask()
        {
            // Duplicates the clear done by the callers. This method is also reached from the menu,
            // so the clear happens on both routes.
            ShowMessage("", true);

            // The select dialog is modal; ShowDialog blocks until the user closes it, after which
            // SelectedWorkflowId is read.
            TaskSelectDialog sd = new TaskSelectDialog(this, "");
            Display.CenterDialogCoordinates(this, sd);
            sd.ShowDialog();

            // A negative id means nothing was chosen. The window then stays visible and no
            // designer opens.
            if (sd.SelectedWorkflowId < 0)
            {
                return;
            }

            Hide();
            this.isVisible = false;

            // Tasks are identified by a workflow id, the same id the select dialog returns for
            // workflows.
            TaskDesigner sc = new TaskDesigner(this, sd.SelectedWorkflowId);
            Display.CloneWindowCoordinates(this, sc);
            sc.Show();
        }
        private void SelectTask_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // Expects the clicked element's DataContext to be an IdNamePairModel, which holds for
            // the rows PopulateGrids adds to the task grid. The Id is used directly, with no
            // dialog in between.
            int id = ((IdNamePairModel)((FrameworkElement)sender).DataContext).Id;

            Hide();
            this.isVisible = false;

            TaskDesigner sc01 = new TaskDesigner(this, id);
            Display.CloneWindowCoordinates(this, sc01);
            sc01.Show();
        }
        /// <summary>
        /// button Workflow Menu
        /// </summary>
        private void ButtonWorkflowMenu_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            // Disables the whole main grid while the modal menu is up and re-enables it right
            // after, whatever the dialog returned.
            DisableMainMenu();

            WorkflowMenuDialog dlg = new WorkflowMenuDialog(this);
            Display.CenterDialogCoordinates(this, dlg);
            bool? result = dlg.ShowDialog();

            EnableMainMenu();

            // Only an explicit false ends the handler. A null result falls through to the switch
            // with whatever selection the dialog holds, and an unrecognised selection matches no
            // case and does nothing.
            if (result == false)
            {
                return;
            }

            string selection = dlg.selection;

            switch (selection)
            {
                case "WorkflowNew":
                    this.ButtonNewWorkflow();
                    break;
                case "WorkflowEdit":
                    this.ButtonEditWorkflow();
                    break;
                case "WorkflowExport":
                    this.ButtonWorkflowExport();
                    break;
                case "WorkflowImport":
                    this.ButtonWorkflowImport();
                    break;
                case "WorkflowRestore":
                    this.ButtonWorkflowRestore();
                    break;
                case "WorkflowClone":
                    this.ButtonWorkflowClone();
                    break;
                case "WorkflowRunOnce":
                    this.ButtonWorkflowRunOnce();
                    break;
            }
        }
        /// <summary>
        /// button New Workflow
        /// </summary>
        private void ButtonNewWorkflow_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonNewWorkflow();
        }
        /// <summary>
        /// new workflow
        /// </summary>
        private void ButtonNewWorkflow()
        {
            ShowMessage("", true);

            Hide();
            this.isVisible = false;

            WorkflowDesigner sc01 = new WorkflowDesigner(this, -1);
            Display.CloneWindowCoordinates(this, sc01);
            sc01.Show();
        }
        /// <summary>
        /// button Edit Workflow
        /// </summary>
        private void ButtonEditWorkflow_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonEditWorkflow();
        }
        /// <summary>
        /// edit workflow
        /// </summary>
        private void ButtonEditWorkflow()
        {
            ShowMessage("", true);

            WorkflowSelectDialog sd = new WorkflowSelectDialog(this, "");
            Display.CenterDialogCoordinates(this, sd);
            sd.ShowDialog();

            if (sd.SelectedWorkflowId < 0)
            {
                return;
            }

            Hide();
            this.isVisible = false;

            WorkflowDesigner sc = new WorkflowDesigner(this, sd.SelectedWorkflowId);
            Display.CloneWindowCoordinates(this, sc);
            sc.Show();
        }
        private void ButtonWorkflowExport()
        {
            ShowMessage("", true);

            // Export uses the same select-then-check-negative pattern as editing, but this window
            // is never hidden because no other window opens.
            WorkflowSelectDialog sd = new WorkflowSelectDialog(this, "");
            Display.CenterDialogCoordinates(this, sd);
            sd.ShowDialog();

            if (sd.SelectedWorkflowId < 0)
            {
                return;
            }

            UserAutomationExport sr = new UserAutomationExport();

            // Save runs only when Extract succeeds. Either way the last message written, from
            // Extract or from Save, is shown in the error colour.
            if (sr.Extract(sd.SelectedWorkflowId, out string filename, out UserAutomationImportExport ie, out string message))
            {
                // The export name is the workflow name with all spaces removed, then a dash, the
                // eight-digit date, a dash and the six-digit time. A workflow named "Daily Load"
                // therefore starts its export name with "DailyLoad-".
                string exportName = ie.Workflow.WorkflowName.Replace(" ", "") + DateTime.Now.ToString("-yyyyMMdd-HHmmss");
                sr.Save(filename, exportName, out message);
            }

            ShowMessage(message, true);
        }
        private void ButtonWorkflowImport()
        {
            ShowMessage("", true);

            UserAutomationImportExport ie = new UserAutomationImportExport();
            UserAutomationImport sr = new UserAutomationImport();

            // Read fills the empty import model. If it fails, its message is shown and nothing is
            // inserted.
            if (!sr.Read(ref ie, out string message))
            {
                ShowMessage(message, true);

                return;
            }

            // The new copy is inserted with the "COPY" tag. A failure with a negative new id stops
            // here. A failure that still returned an id shows the message in a box and then falls
            // through, opening the designer on that id.
            bool f = sr.Insert(ie, "COPY", out int newWorkflowId, out message);

            if (!f)
            {
                ShowMessage(message, true);

                if (newWorkflowId < 0)
                    return;

                MMLibM.MessageBox.Show(this, message);
            }

            Hide();
            this.isVisible = false;

            WorkflowDesigner sc = new WorkflowDesigner(this, newWorkflowId);
            Display.CloneWindowCoordinates(this, sc);
            sc.Show();
        }
        private void ButtonWorkflowRestore()
        {
            ShowMessage("", true);

            // Two models are used: ie_import is filled by Read and handed to Insert by ref, while
            // ie_export receives deep copies made before the insert. Update can then be given both
            // the inserted state and the data as read.
            UserAutomationImportExport ie_import = new UserAutomationImportExport();
            UserAutomationImportExport ie_export = new UserAutomationImportExport();
            UserAutomationRestore sr = new UserAutomationRestore();

            if (!sr.Read(ref ie_import, out string message))
            {
                ShowMessage(message, true);

                return;
            }

            // Each model is copied through its Clone method, one list at a time, so later changes
            // to ie_import do not reach the restore data in ie_export.
            ie_export.Workflow = ie_import.Workflow.Clone() as UserAutomationWorkflowModel;

            foreach (var item in ie_import.TaskList)
            {
                ie_export.TaskList.Add(item.Clone() as UserAutomationTaskModel);
            }

            foreach (var item in ie_import.ConnectList)
            {
                ie_export.ConnectList.Add(item.Clone() as UserAutomationConnectModel);
            }

            foreach (var item in ie_import.ReportList)
            {
                ie_export.ReportList.Add(item.Clone() as UserAutomationReportModel);
            }

            foreach (var item in ie_import.NotifyList)
            {
                ie_export.NotifyList.Add(item.Clone() as UserAutomationNotifyModel);
            }

            //  insert to database then update with restored data

            string toStatus = "WIP";
            // Insert takes ie_import by ref, so after this call that model may carry what the
            // insert wrote back, while ie_export still holds the copies taken before it.
            bool f = sr.Insert(ref ie_import, toStatus, out int newWorkflowId, out message);

            // On a failed Insert or Update with a non-negative id, the row created under
            // newWorkflowId is deleted before the message box. On the success path it is deleted
            // too, further down.
            if (!f)
            {
                ShowMessage(message, true);

                if (newWorkflowId < 0)
                    return;

                sr.Delete(newWorkflowId);

                MMLibM.MessageBox.Show(this, message);
                return;
            }

            f = sr.Update(ie_import, toStatus, ie_export, out message);

            if (!f)
            {
                ShowMessage(message, true);

                if (newWorkflowId < 0)
                    return;

                sr.Delete(newWorkflowId);

                MMLibM.MessageBox.Show(this, message);
                return;
            }

            // A positive result from Delete is treated as an error and errorMessage is shown. The
            // designer still opens afterwards, on the workflow id held in ie_export.
            if (sr.Delete(newWorkflowId) > 0)
            {
                MMLibM.MessageBox.Show(this, sr.errorMessage);
            }

            Hide();
            this.isVisible = false;

            WorkflowDesigner sc = new WorkflowDesigner(this, ie_export.Workflow.WorkflowId);
            Display.CloneWindowCoordinates(this, sc);
            sc.Show();
        }
        private void ButtonWorkflowClone()
        {
            ShowMessage("", true);

            // Cloning is an Extract followed by an Insert tagged "CLONE". The file name Extract
            // returns is ignored, because nothing is saved.
            WorkflowSelectDialog sd = new WorkflowSelectDialog(this, "");
            Display.CenterDialogCoordinates(this, sd);
            sd.ShowDialog();

            if (sd.SelectedWorkflowId < 0)
            {
                return;
            }

            UserAutomationExport exporter = new UserAutomationExport();
            UserAutomationImport importer = new UserAutomationImport();

            if (!exporter.Extract(sd.SelectedWorkflowId, out string filename, out UserAutomationImportExport ie, out string message))
            {
                ShowMessage(message, true);

                return;
            }

            bool f = importer.Insert(ie, "CLONE", out int newWorkflowId, out message);

            // As with import, a failed insert that still produced an id shows the message in a box
            // and then falls through, opening the designer on that id.
            if (!f)
            {
                ShowMessage(message, true);

                if (newWorkflowId < 0)
                    return;

                MMLibM.MessageBox.Show(this, message);
            }

            Hide();
            this.isVisible = false;

            WorkflowDesigner sc = new WorkflowDesigner(this, newWorkflowId);
            Display.CloneWindowCoordinates(this, sc);
            sc.Show();
        }
        private void ButtonWorkflowRunOnce()
        {
            ShowMessage("", true);

            WorkflowSelectDialog sd = new WorkflowSelectDialog(this, "");
            Display.CenterDialogCoordinates(this, sd);
            sd.ShowDialog();

            if (sd.SelectedWorkflowId < 0)
            {
                return;
            }

            Hide();
            this.isVisible = false;

            // Reached from the workflow menu and the tools menu alike. It opens a run-once window
            // on the chosen workflow instead of a designer.
            WorkflowRunOnce sc01 = new WorkflowRunOnce(this, sd.SelectedWorkflowId);
            Display.CloneWindowCoordinates(this, sc01);
            sc01.Show();
        }
        private void SelectWorkflow_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // Same DataContext contract as SelectTask_Click, but for rows in the workflow grid.
            // Those rows include single-task workflows too.
            int id = ((IdNamePairModel)((FrameworkElement)sender).DataContext).Id;

            Hide();
            this.isVisible = false;

            WorkflowDesigner sc01 = new WorkflowDesigner(this, id);
            Display.CloneWindowCoordinates(this, sc01);
            sc01.Show();
        }
        private void ButtonToolsMenu_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            DisableMainMenu();

            ToolsMenuDialog dlg = new ToolsMenuDialog(this);
            Display.CenterDialogCoordinates(this, dlg);
            bool? result = dlg.ShowDialog();
            EnableMainMenu();

            if (result == false)
            {
                return;
            }

            // The tools menu maps its own "ToolRunOnce" choice to the same run-once path as the
            // workflow menu.
            string selection = dlg.selection;

            switch (selection)
            {
                case "ToolApplications":
                    this.ToolApplications();
                    break;
                case "ToolContacts":
                    this.ToolContacts();
                    break;
                case "ToolSetup":
                    this.ToolSetup();
                    break;
                case "ToolRunOnce":
                    this.ButtonWorkflowRunOnce();
                    break;
            }
        }
        /// <summary>
        /// Each tool window gets this window as its owner argument and copies its position and
        /// size, so a later return re-triggers the reload in Window_Activated.
        /// </summary>
        private void ToolApplications()
        {
            Hide();
            this.isVisible = false;

            ToolsApplicationSelection sc = new ToolsApplicationSelection(this);
            Display.CloneWindowCoordinates(this, sc);
            sc.Show();
        }
        private void ToolContacts()
        {
            Hide();
            this.isVisible = false;

            ToolsContactSelection sc = new ToolsContactSelection(this);
            Display.CloneWindowCoordinates(this, sc);
            sc.Show();
        }
        private void ToolSetup()
        {
            Hide();
            this.isVisible = false;

            ToolsSetup sc01 = new ToolsSetup(this);
            Display.CloneWindowCoordinates(this, sc01);
            sc01.Show();
        }
        private void ButtonSpinOff_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            DisableMainMenu();

            SpinOffMenuDialog dlg = new SpinOffMenuDialog(this);
            Display.CenterDialogCoordinates(this, dlg);
            // The spin-off dialog's result is not read; the main grid is re-enabled once the modal
            // dialog closes.
            dlg.ShowDialog();

            EnableMainMenu();
        }
        private void ButtonServices_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the status message; no other window opens.
            ShowMessage("", true);
        }
        /// <summary>
        /// button instructions 
        /// </summary>
        private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonInstructions();
        }
        /// <summary>
        /// open pdf instructions to help if needed
        /// </summary>
        private void ButtonInstructions()
        {
            // Opens the instructions next to this window without hiding it, so isVisible stays
            // true and activation later reloads nothing.
            Instructions sc = new Instructions(this, "rentetor-design-instructions");
            sc.Show();
        }
        /// <summary>
        /// button start here
        /// </summary>
        private void ButtonStartHere_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);
            ButtonStartHere();
        }
        /// <summary>
        /// tutorial - please read
        /// </summary>
        private void ButtonStartHere()
        {
            // The wizard driver is set up before this window hides. The first wizard step is then
            // centred with dialog placement, but shown non-modally.
            WizardDriver sr = new WizardDriver();
            sr.Initialize(this, false);

            Hide();
            this.isVisible = false;

            Wizard01Start sc01 = new Wizard01Start(this, sr);
            Display.CenterDialogCoordinates(this, sc01);
            sc01.Show();
        }
        /// <summary>
        /// review what jobs we have set up to provide a logical response
        /// e.g., we can't disable what doesn't exist
        /// </summary>
        private void ReviewSchedule()
        {
            // If the count query fails, the buttons, labels and menus keep their current state.
            // The error has already been logged and shown by CountWorkflows.
            if (!this.CountWorkflows())
            {
                return;
            }

            // A zero count styles the edit button as ButtonClear and disables it, greys its label,
            // swaps the recent grid for its empty-state label and disables the menu entry. A
            // non-zero count reverses each of these steps.
            if (Variables.taskCount == 0)
            {
                this.buttonEditTask.Style = this.Resources["ButtonClear"] as Style;
                this.buttonEditTask.IsEnabled = false;

                this.labelEditTask.Foreground = Brushes.LightGray;
                this.labelEditTask.IsEnabled = false;

                this.labelRecentTask.Visibility = System.Windows.Visibility.Hidden;
                this.gridTask.Visibility = System.Windows.Visibility.Hidden;
                this.labelNoTask.Visibility = System.Windows.Visibility.Visible;

                this.menuEditTask.IsEnabled = false;
            }
            else
            {
                this.buttonEditTask.Style = this.Resources["ButtonPrimary"] as Style;
                this.buttonEditTask.IsEnabled = true;

                this.labelEditTask.Foreground = Brushes.Gray;
                this.labelEditTask.IsEnabled = true;

                this.labelRecentTask.Visibility = System.Windows.Visibility.Visible;
                this.gridTask.Visibility = System.Windows.Visibility.Visible;
                this.labelNoTask.Visibility = System.Windows.Visibility.Hidden;

                this.menuEditTask.IsEnabled = true;
            }

            // The workflow count includes single-task rows as well, so it is never below the task
            // count. With 2 tasks and no other workflows, the count is 2, and both sides stay
            // enabled.
            if (Variables.workflowCount == 0)
            {
                this.buttonEditWorkflow.Style = this.Resources["ButtonClear"] as Style;
                this.buttonEditWorkflow.IsEnabled = false;

                this.labelEditWorkflow.Foreground = Brushes.LightGray;
                this.labelEditWorkflow.IsEnabled = false;

                this.labelRecentWorkflow.Visibility = System.Windows.Visibility.Hidden;
                this.gridWorkflow.Visibility = System.Windows.Visibility.Hidden;
                this.labelNoWorkflow.Visibility = System.Windows.Visibility.Visible;

                // With no workflows, export and clone are disabled as well, because both start
                // from a selection among existing workflows.
                this.menuEditWorkflow.IsEnabled = false;
                this.menuWorkflowExport.IsEnabled = false;
                this.menuCloneWorkflow.IsEnabled = false;
            }
            else
            {
                this.buttonEditWorkflow.Style = this.Resources["ButtonPrimary"] as Style;
                this.buttonEditWorkflow.IsEnabled = true;

                this.labelEditWorkflow.Foreground = Brushes.Gray;
                this.labelEditWorkflow.IsEnabled = true;

                this.labelRecentWorkflow.Visibility = System.Windows.Visibility.Visible;
                this.gridWorkflow.Visibility = System.Windows.Visibility.Visible;
                this.labelNoWorkflow.Visibility = System.Windows.Visibility.Hidden;

                this.menuEditWorkflow.IsEnabled = true;
                this.menuWorkflowExport.IsEnabled = true;
                this.menuCloneWorkflow.IsEnabled = true;
            }
        }

        //  build and populate grids

        public bool CountWorkflows()
        {
            // Runs two COUNT queries on one open connection. The results go into the shared
            // counts, Variables.taskCount and Variables.workflowCount, which ReviewSchedule reads
            // right after this returns true.
            using (var cn = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                try
                {
                    cn.Open();

                    SqlCommand sc = cn.CreateCommand();

                    sc.Connection = cn;

                    // The command and its @CompanyId parameter are reused for both queries; only
                    // CommandText changes between them.
                    sc.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);

                    sc.CommandText =
                    "SELECT COUNT(1) FROM [dbo].[UserAutomationWorkflow] WHERE [CompanyId] = @CompanyId AND [SingleTaskInd] = 1; ";

                    // COUNT(1) returns a single row. The loop therefore sets taskCount once; if no
                    // row came back, the previous value would stay.
                    SqlDataReader sr = sc.ExecuteReader();

                    while (sr.Read())
                    {
                        Variables.taskCount = sr.GetInt32(0);
                    }

                    // The first reader must be closed before the second query runs, because the
                    // connection is used for both.
                    sr.Close();

                    sc.CommandText =
                    "SELECT COUNT(1) FROM [dbo].[UserAutomationWorkflow] WHERE [CompanyId] = @CompanyId; ";

                    // No SingleTaskInd filter here, so this count covers every workflow of the
                    // company, single-task ones included.
                    SqlDataReader sr2 = sc.ExecuteReader();

                    while (sr2.Read())
                    {
                        Variables.workflowCount = sr2.GetInt32(0);
                    }

                    sr2.Close();
                    cn.Close();

                    return true;
                }
                catch(Exception ex)
                {
                    // Logged with SilentInd set, and the user only sees a generic status message.
                    // Returning false makes ReviewSchedule leave the controls unchanged.
                    LogMessage.Log(new LogMessageModel() { Location = myName, Message = ex.Message, SilentInd = true });
                    ShowMessage("An error was encountered; please see the error log", true);

                    cn.Close();

                    return false;
                }
            }
        }
        private void PopulateGrids()
        {
            // ListSchedule returns rows newest first by UpdateDate, so the cap keeps the most
            // recently updated ones. With 14 workflows, the first 10 are shown and 4 are left out.
            int maxGridRows = 10;

            List<IdNamePairModel> taskInfo = new List<IdNamePairModel>();
            List<IdNamePairModel> workflowInfo = new List<IdNamePairModel>();

            // If the read fails, both grids keep the items they already had, because they are
            // cleared only after a successful read.
            if (!this.ListSchedule(ref taskInfo, ref workflowInfo))
            {
                return;
            }

            this.gridTask.Items.Clear();

            int count = 0;

            foreach (var row in taskInfo)
            {
                // Each row is copied into a new IdNamePairModel, and that copy becomes the
                // DataContext the Select*_Click handlers read the Id from.
                this.gridTask.Items.Add(new IdNamePairModel
                {
                    Id = row.Id,
                    Name = row.Name
                });

                count++;

                //  only show 10 or fewer
                if (count >= maxGridRows)
                {
                    break;
                }
            }

            this.gridWorkflow.Items.Clear();

            count = 0;

            foreach (var row in workflowInfo)
            {
                this.gridWorkflow.Items.Add(new IdNamePairModel
                {
                    Id = row.Id,
                    Name = row.Name
                });

                count++;

                //  only show 10 or fewer
                if (count >= maxGridRows)
                {
                    // Ending the method here stops the workflow loop just as break does in the
                    // task loop above, because nothing follows it.
                    return;
                }
            }
        }
        /// <summary>
        /// get recent workflows
        /// </summary>
        public bool ListSchedule(ref List<IdNamePairModel> taskInfo, ref List<IdNamePairModel> workflowInfo)
        {
            // Both lists are cleared first, so on a failed read they hold only the rows read
            // before the error.
            taskInfo.Clear();
            workflowInfo.Clear();

            using (var cn = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                try
                {
                    cn.Open();

                    SqlCommand sc = cn.CreateCommand();

                    sc.Connection = cn;

                    sc.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);

                    // Task rows are workflow rows with SingleTaskInd = 1, ordered newest first.
                    // The status columns feed the label built below; UpdateDate is used only for
                    // sorting.
                    sc.CommandText =
                        "SELECT [WorkflowId], [WorkflowName], [UpdateDate], [SingleTaskInd], [BuildFailedInd]," +
                        " [DraftInd], [CompletedInd], [SuspendedInd], [DisabledInd]" +
                        " FROM [dbo].[UserAutomationWorkflow] WHERE [CompanyId] = @CompanyId" +
                        " AND [SingleTaskInd] = 1" +
                        " ORDER BY [UpdateDate] DESC; ";

                    SqlDataReader sr = sc.ExecuteReader();

                    while (sr.Read())
                    {
                        string status;

                        // Columns are looked up by name, so the order of the SELECT list does not
                        // matter to the reads below.
                        bool DraftInd = sr.GetBoolean(sr.GetOrdinal("DraftInd"));
                        bool ProblemInd = sr.GetBoolean(sr.GetOrdinal("BuildFailedInd"));
                        bool CompletedInd = sr.GetBoolean(sr.GetOrdinal("CompletedInd"));
                        bool SuspendedInd = sr.GetBoolean(sr.GetOrdinal("SuspendedInd"));
                        bool DisabledInd = sr.GetBoolean(sr.GetOrdinal("DisabledInd"));

                        status = BeldaTec.Functions.DeriveJobStatus(DraftInd, ProblemInd, CompletedInd, SuspendedInd, DisabledInd);

                        // An empty derived status leaves the bare name. Any other status is added
                        // in parentheses: a status text S turns "Nightly" into "Nightly (S)".
                        if (status != "")
                            status = " (" + status + ")";

                        taskInfo.Add(new IdNamePairModel
                        {
                            Id = sr.GetInt32(sr.GetOrdinal("WorkflowId")),
                            Name = sr.GetString(sr.GetOrdinal("WorkflowName")) + status
                        });
                    }

                    sr.Close();

                    // Same columns with no SingleTaskInd filter, so the workflow list also shows
                    // single-task rows, marked in their label.
                    sc.CommandText =
                        "SELECT [WorkflowId], [WorkflowName], [UpdateDate], [SingleTaskInd], [BuildFailedInd]," +
                        " [DraftInd], [CompletedInd], [SuspendedInd], [DisabledInd]" +
                        " FROM [dbo].[UserAutomationWorkflow] WHERE [CompanyId] = @CompanyId" +
                        " ORDER BY [UpdateDate] DESC; ";

                    SqlDataReader sr2 = sc.ExecuteReader();

                    while (sr2.Read())
                    {
                        string status;

                        bool DisabledInd = sr2.GetBoolean(sr2.GetOrdinal("DisabledInd"));
                        bool SuspendedInd = sr2.GetBoolean(sr2.GetOrdinal("SuspendedInd"));
                        bool CompletedInd = sr2.GetBoolean(sr2.GetOrdinal("CompletedInd"));
                        bool DraftInd = sr2.GetBoolean(sr2.GetOrdinal("DraftInd"));
                        bool ProblemInd = sr2.GetBoolean(sr2.GetOrdinal("BuildFailedInd"));
                        bool SingleTaskInd = sr2.GetBoolean(sr2.GetOrdinal("SingleTaskInd"));

                        status = BeldaTec.Functions.DeriveJobStatus(DraftInd, ProblemInd, CompletedInd, SuspendedInd, DisabledInd);

                        // Single-task rows get a marker before the status. Empty status gives
                        // "Nightly (Single Task)"; status S gives "Nightly (Single Task, S)".
                        if (SingleTaskInd)
                        {
                            if (status == "")
                                status = "Single Task";
                            else
                                status = "Single Task, " + status;
                        }

                        if (status != "")
                            status = " (" + status + ")";

                        workflowInfo.Add(new IdNamePairModel
                        {
                            Id = sr2.GetInt32(sr2.GetOrdinal("WorkflowId")),
                            Name = sr2.GetString(sr2.GetOrdinal("WorkflowName")) + status
                        });
                    }

                    sr2.Close();
                    cn.Close();

                    return true;
                }
                catch(Exception ex)
                {
                    // Same error handling as CountWorkflows: a silent log entry, a generic status
                    // message, and false so PopulateGrids leaves the grids as they were.
                    LogMessage.Log(new LogMessageModel() { Location = myName, Message = ex.Message, SilentInd = true });
                    ShowMessage("An error was encountered; please see the error log", true);

                    cn.Close();

                    return false;
                }
            }
        }

        // build proper Submitted and Pending grids, display jobs and messages; refreshes when button pressed; scheduled may need scrolling

        /// <summary>
        /// disable main menu while working
        /// </summary>
        private void DisableMainMenu()
        {
            // Disables every control inside the main grid, buttons and menu alike, while a modal
            // menu dialog is open.
            this.gridWhole.IsEnabled = false;
        }
        /// <summary>
        /// re-enable main menu
        /// </summary>
        private void EnableMainMenu()
        {
            this.gridWhole.IsEnabled = true;
        }
        private void ButtonSubmittedPop_Click(object sender, RoutedEventArgs e)
        {
            this.ShowMessage("", true);

            // If the submissions report has its own steps window open, that steps window is
            // restored and focused instead of the report.
            if (this.formSubmitted != null && this.formSubmitted.formSteps != null)
            {
                if (this.formSubmitted.formSteps.WindowState == System.Windows.WindowState.Minimized)
                {
                    this.formSubmitted.formSteps.WindowState = System.Windows.WindowState.Normal;
                }

                this.formSubmitted.formSteps.Focus();

                return;
            }

            // Otherwise an existing report is restored if minimised and focused, so repeated
            // clicks never stack a second copy.
            if (this.formSubmitted != null)
            {
                if (this.formSubmitted.WindowState == System.Windows.WindowState.Minimized)
                {
                    this.formSubmitted.WindowState = System.Windows.WindowState.Normal;
                }

                this.formSubmitted.Focus();

                return;
            }

            // A new report is opened offset from this window's position. This window stays
            // visible, so isVisible is unchanged.
            this.formSubmitted = new ReportSubmissions(this);
            MMLibM.Display.OffsetWindowCoordinates(this, this.formSubmitted);
            this.formSubmitted.Show();
        }
        private void ButtonPendingPop_Click(object sender, RoutedEventArgs e)
        {
            this.ShowMessage("", true);

            // Same reuse rule as the submissions pop-out; the reference is dropped only in
            // Window_Activated once the report's closing flag is set.
            if (this.formPending != null)
            {
                if (this.formPending.WindowState == System.Windows.WindowState.Minimized)
                {
                    this.formPending.WindowState = System.Windows.WindowState.Normal;
                }

                this.formPending.Focus();

                return;
            }

            this.formPending = new ReportPendingJobs(this);
            MMLibM.Display.OffsetWindowCoordinates(this, this.formPending);
            this.formPending.Show();
        }
        private void ButtonRefreshReports_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("", true);

            // Each list is rebuilt from its data source before it is redrawn, so the grids show
            // fresh data rather than the cached rows.
            this.BuildPendingJobs();
            this.DisplayPendingJobs();
            this.BuildsubmissionsList();
            this.DisplaySubmissionsList();
        }
        private void RadioReport_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.started)
            {
                return;
            }

            this.ShowMessage("", true);

            // Only one report grid is visible at a time. The one being shown is redrawn from its
            // cached list, which also applies the current UTC/local and abnormal-only choices.
            if (this.radioReportPending.IsChecked == true)
            {
                this.gridPending.Visibility = System.Windows.Visibility.Visible;
                this.gridSubmitted.Visibility = System.Windows.Visibility.Hidden;
                this.DisplayPendingJobs();
            }
            else
            {   
                this.gridPending.Visibility = System.Windows.Visibility.Hidden;
                this.gridSubmitted.Visibility = System.Windows.Visibility.Visible;
                this.DisplaySubmissionsList();
            }
        }

        //  common functionality

        private void BuildPendingJobs()
        {
            this.compiledJobs.Clear();
            this.pendingReport.Clear();

            JobListCompiler sr = new JobListCompiler();

            // The compiler fills compiledJobs, which was cleared just above, so each build starts
            // from an empty list.
            sr.Build(-1, true, true, true, ref this.compiledJobs);

            for (int ix = 0; ix < this.compiledJobs.Count; ix++)
            {
                // Drafts and completed, suspended or disabled workflows are skipped, so only
                // active workflows reach the pending report.
                if (compiledJobs[ix].workflow.DraftInd
                    || compiledJobs[ix].workflow.CompletedInd
                    || compiledJobs[ix].workflow.SuspendedInd
                    || compiledJobs[ix].workflow.DisabledInd)
                {
                    //  we want actively running jobs only
                    continue;
                }

                // Schedule-triggered workflows are not added here; this loop only adds rows for
                // file, job and manual triggers.
                if (compiledJobs[ix].workflow.TriggerBy == "schedule")
                {
                    continue;
                }

                var model = new SysAutomationPendingModel();

                // Known trigger types get a display name. Any other value leaves TriggerByName at
                // the model's default.
                if (compiledJobs[ix].workflow.TriggerBy == "file")
                {
                    model.TriggerByName = "File Arrival";
                }
                else if (compiledJobs[ix].workflow.TriggerBy == "job")
                {
                    model.TriggerByName = "Ending Job";
                }
                else if (compiledJobs[ix].workflow.TriggerBy == "manual")
                {
                    model.TriggerByName = "Manual or Job";
                }

                // These rows carry the empty date as their run time, because event-triggered jobs
                // have no set run time.
                model.RunDateTime = MMLibD.Constants.emptyDate;
                model.TimeOffset = compiledJobs[ix].workflow.TimeOffset;
                model.WorkflowId = compiledJobs[ix].workflow.WorkflowId;
                model.WorkflowName = compiledJobs[ix].workflow.WorkflowName;

                this.pendingReport.Add(model);
            }

            //  merge the schedule information

            SysPendingReadWrite sr2 = new SysPendingReadWrite();

            // Reads into the same pendingReport list this loop has just filled, by ref.
            sr2.Read(-1, true, true, ref this.pendingReport);
        }
        private void DisplayPendingJobs()
        {
            // Also clears the status bar, so every pending redraw, including a radio toggle, hides
            // any earlier message.
            this.ShowMessage("", true);

            this.reportPending.Items.Clear();

            for (int ix = 0; ix < this.pendingReport.Count; ix++)
            {
                string shownTime;

                // The same UTC radio button sets the time column of both reports.
                if (this.radioSubmissionUTC.IsChecked == true)
                {
                    shownTime = this.pendingReport[ix].UTCDateTime;
                }
                else
                {
                    shownTime = this.pendingReport[ix].LocalDateTime;
                }

                string submitVia;

                // Both flags give the combined label and neither gives "N/A". For example,
                // ViaLauncherInd true with ViaWinServiceInd false shows "Launcher".
                if (this.pendingReport[ix].ViaLauncherInd && this.pendingReport[ix].ViaWinServiceInd)
                    submitVia = "Win Service or Launcher";
                else if (this.pendingReport[ix].ViaLauncherInd)
                    submitVia = "Launcher";
                else if (this.pendingReport[ix].ViaWinServiceInd)
                    submitVia = "Win Service";
                else
                    submitVia = "N/A";


                // Only the four displayed fields are copied into the new grid item; the cached row
                // itself is not added to the grid.
                this.reportPending.Items.Add(new SysAutomationPendingModel()
                {
                    TriggerByName = this.pendingReport[ix].TriggerByName,
                    ShowDateTime = shownTime,
                    WorkflowName = this.pendingReport[ix].WorkflowName,
                    SubmitVia = submitVia
                });
            }
        }

        private void BuildsubmissionsList()
        {
            this.submissionsList.Clear();

            SysAutomationJobLog sr = new SysAutomationJobLog();

            // The list was cleared above, so a failed read leaves it empty and the next redraw
            // shows no submissions, only the error message.
            if (!sr.Read(200, 0, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref this.submissionsList, -1, -1))
            {
                ShowMessage("An error was encountered; please see the error log", true);
                return;
            }
        }
        private void DisplaySubmissionsList()
        {
            this.reportSubmission.Items.Clear();

            for (int ix = 0; ix < this.submissionsList.Count; ix++)
            {
                // With the abnormal-only radio checked, rows whose Status is exactly "Ended" are
                // skipped. Of 5 rows with 3 "Ended", 2 are shown.
                if (this.radioStatusAbnormal.IsChecked == true && this.submissionsList[ix].Status == "Ended")
                {
                    continue;
                }

                string shownTime;

                if (this.radioSubmissionUTC.IsChecked == true)
                {
                    shownTime = this.submissionsList[ix].ShowUTCTime;
                }
                else
                {
                    shownTime = this.submissionsList[ix].ShowLocalTime;
                }

                // The same condition as the skip above, so every row that gets here is added.
                if (this.radioStatusAbnormal.IsChecked != true || this.submissionsList[ix].Status != "Ended")
                {
                    // AutomationJobLogId is copied into the grid item so that
                    // ButtonSubmissionDetails_Click can read it back from the row's DataContext.
                    this.reportSubmission.Items.Add(new SysAutomationJobReportModel()
                    {
                        ShowStartTime = shownTime,
                        ShowLapsTime = this.submissionsList[ix].ShowLapsTime,
                        WorkflowName = this.submissionsList[ix].WorkflowName,
                        SubmittedVia = this.submissionsList[ix].SubmittedVia,
                        Status = this.submissionsList[ix].Status,
                        TriggeredBy = this.submissionsList[ix].TriggeredBy,
                        Message = this.submissionsList[ix].Message,
                        AutomationJobLogId = this.submissionsList[ix].AutomationJobLogId
                    });
                }
            }
        }
        private void ButtonSubmissionDetails_Click(object sender, RoutedEventArgs e)
        {
            // Both values come from the grid item built in DisplaySubmissionsList, so the cast
            // holds for clicks on submission rows.
            int LogId = ((SysAutomationJobReportModel)((FrameworkElement)sender).DataContext).AutomationJobLogId;
            string WorkflowName = ((SysAutomationJobReportModel)((FrameworkElement)sender).DataContext).WorkflowName;

            // Unlike the pop-out report, the steps view takes this window's place, so it is hidden
            // and reloads on return.
            this.Hide();
            this.isVisible = false;

            var sr = new ReportSubmissionSteps(this, LogId, WorkflowName, false);
            MMLibM.Display.CloneWindowCoordinates(this, sr);
            sr.Show();
        }
        /// <summary>
        /// run jobs now
        /// </summary>
        private void RunJobNow(string keyword)
        {
            ShowMessage("Please wait...", true);

            SpinOffs spin = new SpinOffs();

            // The spin-off's own message is shown either way: in the normal colour on success and
            // in the error colour on failure.
            if (spin.SpinMine(keyword, out string message, out string location))
            {
                ShowMessage(message, false);
                return;
            }

            ShowMessage(message, true);

            return;
        }
        /// <summary>
        /// status messages
        /// </summary>
        private void ShowMessage(string message, bool error = true)
        {
            // The content is cleared before the background and visibility are set, and written
            // again at the end.
            this.labelStatusMsg.Content = "";

            // The colour is chosen even for an empty message. The error default means most
            // callers, which pass true, show their text in Firebrick.
            if (!error)
                this.labelStatusMsg.Background = Brushes.CadetBlue;
            else
                this.labelStatusMsg.Background = Brushes.Firebrick;

            // The message is trimmed, so text of only spaces also hides the bar. ShowMessage("
            // Saved ", false) shows "Saved" in CadetBlue.
            message = message.Trim();

            if (message == "")
                this.labelStatusMsg.Visibility = System.Windows.Visibility.Hidden;
            else
                this.labelStatusMsg.Visibility = System.Windows.Visibility.Visible;

            this.labelStatusMsg.Content = message;
        }
    }
}
