/*
 * Main window of the administration tool. Its constructor installs process-wide exception
 * handlers, runs the startup driver, and then builds an environment list from the automation
 * entries in the shared Variables.databases that use SQL Server. The environment combo box and the
 * private databases list are filled in the same order, so the selected index picks the entry whose
 * connection details are copied into shared settings. Three report windows are kept as single
 * instances in nullable fields: buttons create them or bring them forward, an environment change
 * makes open ones rebuild, and activation forgets ones that are closing. Status text goes through
 * ShowMessage into one label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using MMLibL;
using MMLibM;
using MMLibD;
using BeldaTec;
using MessageBox = MMLibM.MessageBox;
using Application = System.Windows.Forms.Application;
using Variables = MMLibM.Variables;
using Menu = BeldaTec.Menu;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace ZalneTor
{
    public partial class HomeWindow : WindowBase
    {
        // constants
        private const string myName = "HomeWindow";

        // variables
        private bool started = false;
        /// <summary>
        /// Window_Activated shows the pending return message from Variables only while this is
        /// false, and then sets it back to true.
        /// </summary>
        private bool isVisible = true;
        /// <summary>
        /// Automation SQL Server entries, in the same order as the items in comboBoxEnvironment, so
        /// combo index i refers to databases[i].
        /// </summary>
        private List<DatabaseModel> databases = new();

        /// <summary>
        /// Each report window is opened at most once. Null means none is open, and Window_Activated
        /// resets a field to null once its window reports closing.
        /// </summary>
        ReportSubmissions? formSubmitted;
        ReportJobsSummary? formSummary;
        ReportPendingJobs? formPending;

        /// <summary>
        /// Order matters here: the error handlers go first, then the controls are created, then
        /// startup runs, and the environment list is filled only if startup succeeded.
        /// </summary>
        public HomeWindow()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Both handlers are registered before InitializeComponent, so failures in the rest of
            // this constructor are reported through them.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            InitializeComponent();

            // Window_Activated sets this again each time this window regains activation.
            Variables.traceLocale = myName;

            // Application data
            MMLibD.Variables.clientIsWindowsApp = true;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            labelCopyright.Content = BeldaTec.Constants.copyright + "  -  All Rights Reserved";
            labelTrademark.Content = "DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of DalraDor LLC";
            // Chained assignment: the same literal goes into BeldaTec.Constants.pageTitle and the
            // window Title.
            Title = BeldaTec.Constants.pageTitle = "RenteTor: Administraction";

            StartupAppReturn startupReturn = new StartupApplicationMainDriver().LetsGo(this, "rentetor", Constants.executableKeyword);
            // On failure the user sees the reported location, or the fixed marker when none is
            // given. The window then closes, and the return skips the database setup below.
            if (!startupReturn.ReturnStatus)
            {
                string failedLocation;
                if (startupReturn.FailedLocation == "") failedLocation = "(####)";
                else failedLocation = startupReturn.FailedLocation;
                MessageBox.Show(this, "Application startup failed! Contact your administrator.  " + failedLocation);
                Close();
                return;
            }

            // Initial connection string. It is replaced by the selected entry's string whenever
            // ComboBoxEnvironment_Changed runs.
            BeldaTec.Constants.automationConnectionString = DBFunctions.GetConnectionString("automation");
            // The loop is indexed because it writes the normalised purpose back into the shared
            // Variables.databases entry.
            for (int iDB = 0; iDB < Variables.databases.Count; iDB++)
            {
                if (Variables.databases[iDB].Keyword == "automation" && Variables.databases[iDB].AccessMethod == "sqlserver")
                {
                    // Purpose is uppercased before matching, so "uat" becomes "UAT" and maps to
                    // "User Acceptance". Any value not listed, such as "QA", gets "Other".
                    string purpose = Variables.databases[iDB].DatabasePurpose.ToUpper();
                    // The uppercase value stays in the shared entry, so mainDatabasePurpose set
                    // later is uppercase as well.
                    Variables.databases[iDB].DatabasePurpose = purpose;
                    string description = "Other";
                    switch (purpose)
                    {
                        case "DEV":
                            description = "Development";
                            break;
                        case "UAT":
                            description = "User Acceptance";
                            break;
                        case "PROD":
                            description = "Production";
                            break;
                        case "ADMIN":
                            description = "Administration";
                            break;
                    }
                    // The model and its label are added together, which keeps the index pairing
                    // that ComboBoxEnvironment_Changed relies on.
                    databases.Add(Variables.databases[iDB]);
                    comboBoxEnvironment.Items.Add(description);
                }
            }
            // Selects the first matching environment. When the selection-changed handler is
            // attached, this applies that entry's connection details.
            comboBoxEnvironment.SelectedIndex = 0;

            ShowMessage("");

            started = true;
            return;
        }

        /// <summary>
        /// Static handler for Windows Forms thread exceptions. It writes the message to the
        /// console, shows it in a box, and logs it with two fixed lines. It does not end the
        /// process itself.
        /// </summary>
        private static void Application_ThreadException(Object sender, ThreadExceptionEventArgs e)
        {
            string message = e.Exception.Message + " Please see application log and contact support.";
            Console.WriteLine(message);
            System.Windows.Forms.MessageBox.Show(message, "Unhandled Thread Exception");

            LogToFile.LogActivity(message);
            LogToFile.LogActivity("An error was encountered; please contact support");
            LogToFile.LogActivity("*** Fatal Error ***");
        }

        private static void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {

                // The same reporting as the thread handler, for exceptions that no code in the app
                // domain handled; ExceptionObject is cast to Exception to read its message.
                string message = (e.ExceptionObject as Exception).Message + " Please see application log and contact support.";
                Console.WriteLine(message);
                System.Windows.Forms.MessageBox.Show(message, "Unhandled UI Exception");

                LogToFile.LogActivity(message);
                LogToFile.LogActivity("An error was encountered; please contact support");
                LogToFile.LogActivity("*** Fatal Error ***");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the user's saved run configuration onto this window once it has loaded.
            UserRunConfig runConfig = new();
            runConfig.Restore(this);
            return;
        }

        /// <summary>
        /// Runs on every activation, for example when the user comes back from a report window. It
        /// focuses the logo, clears GoHome, restores traceLocale, and drops closed report windows
        /// before any return message is handled.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            pageLogo.Focus();
            Variables.GoHome = false;
            Variables.traceLocale = myName;
            if (formSummary != null)
            {
                try
                {
                    // Any exception while reading closing is treated as the window being gone, so
                    // the next button click creates a fresh one.
                    if (formSummary.closing) formSummary = null;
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
                    if (formPending.closing) formPending = null;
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
                    if (formSubmitted.closing) formSubmitted = null;
                }
                catch
                {
                    formSubmitted = null;
                }
            }

            if (isVisible) return;

            // we are returning
            isVisible = true;
            // Shows the message another window left behind, then resets it to empty and the error
            // flag to true. True matches ShowMessage's default, so the next return starts clean.
            ShowMessage(Variables.homeReturningMessage, Variables.homeReturningError);
            Variables.homeReturningMessage = "";
            Variables.homeReturningError = true;
            return;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key press goes to KeyCheck.DalraDor together with the release version and
            // application date.
            KeyCheck.DalraDor(BeldaTec.Constants.versionRelease, BeldaTec.Constants.applicationDate, "", e);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // inform Shutdown which window is closing
            Shutdown.ExitApplication(this);
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
            return;
        }

        private void ButtonInstructions_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Opened modeless with the topic key "rentetor-administration". A new Instructions
            // window is created on each click.
            Instructions instructions = new(this, "rentetor-administration");
            instructions.Show();
            return;
        }

        /// <summary>
        ///     Diplay About box.
        /// </summary>
        /// <param name="sender">standard</param>
        /// <param name="e">standard</param>
        /// <returns>n/a</returns>
        private void ButtonMenuAbout_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            Menu.About(this);
            return;
        }

        /// <summary>
        ///     Display MM email and other contact information.
        /// </summary>
        /// <param name="sender">standard</param>
        /// <param name="e">standard</param>
        /// <returns>n/a</returns>
        private void ButtonMenuContactDalraDor_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            Menu.ContactDalraDor(this);
            return;
        }

        /// <summary>
        ///     Exit program. Dispose objects.
        /// </summary>
        /// <param name="sender">standard</param>
        /// <param name="e">standard</param>
        /// <returns>n/a</returns>
        private void ButtonMenuExit_Click(
            object sender,
            RoutedEventArgs e)
        {
            Close();
            return;
        }

        /// <summary>
        ///     Displays Legal page.
        /// </summary>
        /// <param name="sender">standard</param>
        /// <param name="e">standard</param>
        /// <returns>n/a</returns>
        private void ButtonMenuLegal_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            Menu.Legal(this);
            return;
        }

        /// <summary>
        ///     Diplays License information for this software.
        /// </summary>
        /// <param name="sender">standard</param>
        /// <param name="e">standard</param>
        /// <returns>n/a</returns>
        private void ButtonMenuLicense_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            Menu.License(this);
            return;
        }

        /// <summary>
        ///     Diplays Privacy information for this software.
        /// </summary>
        /// <param name="sender">standard</param>
        /// <param name="e">standard</param>
        /// <returns>n/a</returns>
        private void ButtonMenuPrivacy_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            Menu.Privacy(this);
            return;
        }

        /// <summary>
        ///     Display MM website.
        /// </summary>
        /// <param name="sender">standard</param>
        /// <param name="e">standard</param>
        /// <returns>n/a</returns>
        private void ButtonMenuDalraDorWebsite_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            Menu.DalraDorWebsite(this);
            return;
        }

        /// <summary>
        /// Relies on the combo and databases order. For example, if databases holds DEV then PROD,
        /// picking "Production" at index 1 copies the PROD entry's connection string, server, name
        /// and purpose into the shared settings.
        /// </summary>
        private void ComboBoxEnvironment_Changed(
            object sender,
            SelectionChangedEventArgs e)
        {
            ShowMessage("");
            int index = comboBoxEnvironment.SelectedIndex;
            BeldaTec.Constants.automationConnectionString = databases[index].ConnectionString;
            Variables.mainDatabaseServer = databases[index].DatabaseServer;
            Variables.mainDatabaseName = databases[index].DatabaseName;
            Variables.mainDatabasePurpose = databases[index].DatabasePurpose;
            // Open reports rebuild right away so they show data from the newly selected
            // environment.
            if (formSummary != null) formSummary.RebuildReport();
            if (formPending != null) formPending.RebuildReport();
            if (formSubmitted != null) formSubmitted.RebuildReport();

            return;
        }

        private void ButtonJobsSummary_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            // If the summary is already open it is restored from minimized and focused instead of
            // opening a second copy.
            if(formSummary != null)
            {
                if(formSummary.WindowState == WindowState.Minimized) formSummary.WindowState = WindowState.Normal;
                formSummary.Focus();
                return;
            }
            // The new window gets this as its constructor argument. Its position is offset from
            // this window before it is shown modeless.
            formSummary = new(this);
            Display.OffsetWindowCoordinates(this, formSummary);
            formSummary.Show();
        }

        private void ButtonPendingJobs_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowMessage("");
            if(formPending != null)
            {
                if(formPending.WindowState == WindowState.Minimized) formPending.WindowState = WindowState.Normal;
                formPending.Focus();
                return;
            }
            // Same single-instance pattern as the jobs summary.
            formPending = new(this);
            Display.OffsetWindowCoordinates(this, formPending);
            formPending.Show();
        }

        private void ButtonSubmittedJobs_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
            // When the submitted-jobs report has its steps window open, the steps window is
            // brought forward instead of the report itself.
            if (formSubmitted != null && formSubmitted.formSteps != null)
            {
                if (formSubmitted.formSteps.WindowState == WindowState.Minimized) formSubmitted.formSteps.WindowState = WindowState.Normal;
                formSubmitted.formSteps.Focus();
                return;
            }
            if (formSubmitted != null)
            {
                if(formSubmitted.WindowState == WindowState.Minimized) formSubmitted.WindowState = WindowState.Normal;
                formSubmitted.Focus();
                return;
            }
            // Only reached when no submitted-jobs window is open.
            formSubmitted = new(this);
            Display.OffsetWindowCoordinates(this, formSubmitted);
            formSubmitted.Show();
        }

        private void ButtonDevToUat_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
        }

        private void ButtonUatToProd_Click(object sender, RoutedEventArgs e)
        {
            ShowMessage("");
        }

        /// <summary>
        /// Error is the default, so callers that pass only a message get the dark red background.
        /// Informational text needs error set to false, which gives gray.
        /// </summary>
        private void ShowMessage(
            string message,
            bool error = true)
        {
            labelStatusMsg.Content = "";

            if (!error)
            {
                labelStatusMsg.Background = Brushes.Gray;
            }
            else // bad news
            {
                labelStatusMsg.Background = Brushes.DarkRed;
            }

            // Text is trimmed before the visibility check, so "  " hides the label and leaves its
            // content empty. " Saved " shows as "Saved".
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
            return;
        }
    }
}
