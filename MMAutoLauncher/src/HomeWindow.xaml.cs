/*
 * Runs a polling job launcher window. The constructor runs application startup, loads the
 * automation connection string and preferences, creates a SubmissionEngine and fills the
 * pending-job and submission lists. It then starts two dispatcher timers. The polling timer fires
 * at the preference interval: it records the poll time, may rebuild the engine's lists, and calls
 * the engine's dispatcher driver. The 200 ms clock timer updates the clock and a progress bar for
 * the current polling interval, and calls the engine's clock driver. The started, refreshBusy,
 * clockStarted and dispatcherStarted flags keep handlers from acting before setup ends or from
 * re-entering while a previous call is still running.
 */
using BeldaTec;
using MMLibD;
using MMLibL;
using MMLibM;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Windows = System.Windows;
using Constants = BeldaTec.Constants;
using Variables = MMLibM.Variables;
using System.Threading;
using System.Windows.Input;
using System.Windows.Documents;
using System.ComponentModel;

namespace MMAutoLauncher
{
////////////////////////////////////////////////////////////////////////////////

public partial class HomeWindow : MMLibM.WindowBase
{

/// <summary>
/// False until the constructor finishes and again while Refresh rebuilds the lists; the polling
/// tick and both radio handlers return at once while it is false.
/// </summary>
bool started = false;
bool isActive;
/// <summary>
/// Start point of the current polling interval, reset on each polling tick; the clock tick measures
/// progress-bar fill from it.
/// </summary>
DateTime lastPolled;
/// <summary>
/// Compared with the refresh-interval preference on each polling tick to decide whether Refresh
/// runs.
/// </summary>
DateTime lastRefresh;
SubmissionEngine submission;
/// <summary>
/// Keeps Refresh from re-entering when the button and a polling tick overlap.
/// </summary>
bool refreshBusy = false;
/// <summary>
/// Re-entry guards for the two tick handlers, needed because DoEvents inside the clock tick can
/// dispatch further ticks before the handler returns.
/// </summary>
bool clockStarted = false;
bool dispatcherStarted = false;
DispatcherTimer clockTimer;
DispatcherTimer dispatcherTimer;
/// <summary>
/// Filled by reference from the job log in BuildSubmissionsList and redrawn by
/// DisplaySubmissionsList.
/// </summary>
List<SysAutomationJobReportModel> submissionsList = new List<SysAutomationJobReportModel>();
string myClass = "HomeWindow";

////////////////////////////////////////////////////////////////////////////////

public HomeWindow()
{

// Exception handlers are attached before InitializeComponent and startup, so failures during setup
// reach them.
System.Windows.Forms.Application.EnableVisualStyles();
System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

InitializeComponent();
Variables.traceLocale = myClass;
MMLibD.Variables.clientIsWindowsApp = true;

this.WindowStartupLocation = global::System.Windows.WindowStartupLocation.CenterScreen;
labelCopyright.Content = Constants.copyright + "  -  All Rights Reserved";
labelTrademark.Content = @"DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of DalraDor LLC. ";
Title = BeldaTec.Constants.pageTitle = "RenteTor: Jobs Launcher";
// If startup reports failure, the window shows where it failed and closes; the return skips the
// rest of the setup.
StartupAppReturn startupReturn = new StartupApplicationMainDriver().LetsGo(this, "rentetor", "MMAutoLauncher", 1, 1, false, MMLibM.Constants.logFileCountLimit, 0);
if (startupReturn.ReturnStatus == false)
    {
    string failedLocation = null;
    // An empty failure location is replaced by a fixed placeholder, so the message never ends with
    // a bare separator.
    if (startupReturn.FailedLocation == "")
        {
        failedLocation = "(####)";
        } else
        {
        failedLocation = startupReturn.FailedLocation;
        }            
    MMLibM.MessageBox.Show(this, "Application startup failed! Contact your administrator.  " + failedLocation);
    Close();
    return;
    }
// The connection string and preferences are set up before the engine is created and before the
// polling interval preference is read below.
Constants.automationConnectionString = MMLibM.DBFunctions.GetConnectionString("automation", "");
new PreferencesStartup().Update(MMLibM.Preferences.preferencesList);
submission = new SubmissionEngine();

this.labelStatusMsg.Content = submission.retMessage;
DisplayPendingJobs();
BuildSubmissionsList();
DisplaySubmissionsList();

// Both times start now, so the progress bar starts empty and the first timed refresh waits a full
// refresh interval.
lastPolled = DateTime.Now;
labelLastPoll.Content = lastPolled.Hour.ToString("00") + ":" + lastPolled.Minute.ToString("00") + ":" + lastPolled.Second.ToString("00");
lastRefresh = DateTime.Now;
labelLastRefresh.Content = lastRefresh.Hour.ToString("00") + ":" + lastRefresh.Minute.ToString("00") + ":" + lastRefresh.Second.ToString("00");

// Polling timer, whose interval comes from the preference and can later be changed in the interval
// panel or by Refresh.
dispatcherTimer = new DispatcherTimer();
dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
dispatcherTimer.Interval = BeldaTec.Preferences.launcherPollingInterval;
dispatcherTimer.Start();
dispatcherTimer.IsEnabled = true;

clockTimer = new DispatcherTimer();
clockTimer.Tick += new EventHandler(ClockTimer_Tick);
// A 200 ms tick updates the seconds display and progress bar about five times a second and polls
// the engine's clock driver at the same rate.
clockTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
clockTimer.Start();
clockTimer.IsEnabled = true;

labelInterval.Content = dispatcherTimer.Interval.Hours.ToString("00") + ":" + dispatcherTimer.Interval.Minutes.ToString("00") + ":" + dispatcherTimer.Interval.Seconds.ToString("00");

// Starting state: both overlay panels hidden, polling active, so only the pause button is offered.
gridWinService.Visibility = Visibility.Collapsed;
gridInterval.Visibility = Visibility.Collapsed;
labelStatus.Content = "Active";
isActive = true;
buttonStart.Visibility = Visibility.Collapsed;

ShowMessage("");

// Set last so that radio Checked events raised while the window builds do nothing until the engine
// and lists exist.
started = true;
}

////////////////////////////////////////////////////////////////////////////////

private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
{

// Reports the exception message on the console and in a message box, then writes it and two fixed
// lines to the log file.
string msg = e.Exception.Message + " Please see application log and contact support.";
Console.WriteLine(msg);
System.Windows.Forms.MessageBox.Show(msg, "Unhandled Thread Exception");

LogToFile.LogActivity(msg);
LogToFile.LogActivity("An error was encountered; please contact support");
LogToFile.LogActivity("*** Fatal Error ***");
}

////////////////////////////////////////////////////////////////////////////////

private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
{
// Same reporting as the thread-exception handler, for exceptions raised anywhere in the
// application domain.
string msg = (e.ExceptionObject as Exception).Message + " Please see application log and contact support.";
Console.WriteLine(msg);
System.Windows.Forms.MessageBox.Show(msg, "Unhandled UI Exception");

LogToFile.LogActivity(msg);
LogToFile.LogActivity("An error was encountered; please contact support");
LogToFile.LogActivity("*** Fatal Error ***");
}

////////////////////////////////////////////////////////////////////////////////

private void Window_Loaded(object sender, RoutedEventArgs e)
{
// Restores the saved window settings once the window has loaded.
new MMLibM.UserRunConfig().Restore(this);
}

////////////////////////////////////////////////////////////////////////////////

private void Window_KeyDown(object sender, KeyEventArgs e)
{
// Every key press is passed with the release version and application date to the library key
// check.
MMLibM.KeyCheck.DalraDor(Constants.versionRelease, Constants.applicationDate, "", e);
}

////////////////////////////////////////////////////////////////////////////////

private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
{
// The polling timer is stopped before shutdown so no poll tick starts during exit.
dispatcherTimer.Stop();
MMLibM.Shutdown.ExitApplication(this, 0);
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonExit_Click(object sender, RoutedEventArgs e)
{
Close();
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonMenuAbout_Click(object sender, RoutedEventArgs e)
{
// Each menu handler clears the status message before opening its dialog.
ShowMessage("");
BeldaTec.Menu.About(this);
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonMenuContactDalraDor_Click(object sender, RoutedEventArgs e)
{
ShowMessage("");
BeldaTec.Menu.ContactDalraDor(this);
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonMenuExit_Click(object sender, RoutedEventArgs e)
{
Close();
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonMenuLegal_Click(object sender, RoutedEventArgs e)
{
ShowMessage("");
BeldaTec.Menu.Legal(this);
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonMenuLicense_Click(object sender, RoutedEventArgs e)
{
ShowMessage("");
BeldaTec.Menu.License(this);
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonMenuDalraDorWebsite_Click(object sender, RoutedEventArgs e)
{
ShowMessage("");
BeldaTec.Menu.DalraDorWebsite(this);
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonMenuPrivacy_Click(object sender, RoutedEventArgs e)
{
ShowMessage("");
BeldaTec.Menu.Privacy(this);
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
{
// Opens the instructions window for the launcher topic.
MMLibM.Instructions instructions = new MMLibM.Instructions(this, @"rentetor-launcher");
instructions.Show();
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonPause_Click(object sender, RoutedEventArgs e)
{
// Disabling the polling timer stops dispatcher polls only; the clock timer keeps running, so the
// progress bar and the engine's clock driver carry on while paused.
ShowMessage("");
dispatcherTimer.IsEnabled = false;
labelStatus.Content = "Paused";
labelStatus.Foreground = Brushes.DarkRed;
isActive = false;
buttonPause.Visibility = Visibility.Collapsed;
buttonStart.Visibility = Visibility.Visible;
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonStart_Click(object sender, RoutedEventArgs e)
{
ShowMessage("");
// Re-enabling the timer begins a new interval count for the next polling tick.
dispatcherTimer.IsEnabled = true;
labelStatus.Content = "Active";
labelStatus.Foreground = Brushes.Green;
isActive = true;
buttonPause.Visibility = Visibility.Visible;
buttonStart.Visibility = Visibility.Collapsed;
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonWinService_Click(object sender, RoutedEventArgs e)
{
// Only clears the status message.
ShowMessage("");
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
{
ShowMessage("");
Refresh();
}

////////////////////////////////////////////////////////////////////////////////

private void Refresh()
{
// Called from the refresh button and from the polling tick, so a second call during a rebuild is
// dropped.
if (refreshBusy)
    {
    return;
    }
refreshBusy = true;
// Clearing started blocks the radio handlers and polling ticks while the lists are rebuilt; the
// timer is also disabled until the new interval is applied.
started = false;
dispatcherTimer.IsEnabled = false;
// Rebuilds the engine's lists and redraws the pending jobs; the submissions list is only redrawn
// from the log entries already held, not read again.
submission.BuildLists();
this.labelStatusMsg.Content = submission.retMessage;
DisplayPendingJobs();
DisplaySubmissionsList();
gridWinService.Visibility = Visibility.Collapsed;
gridInterval.Visibility = Visibility.Collapsed;
// A refresh always leaves polling active, so refreshing while paused resumes polling.
labelStatus.Content = "Active";
labelStatus.Foreground = Brushes.Green;
isActive = true;
buttonStart.Visibility = Visibility.Collapsed; 
buttonPause.Visibility = Visibility.Visible;
// The interval is re-read from the preference and the timer re-enabled, which restarts the
// countdown to the next poll.
dispatcherTimer.Interval = BeldaTec.Preferences.launcherPollingInterval;
dispatcherTimer.IsEnabled = true;
labelInterval.Content = dispatcherTimer.Interval.Hours.ToString("00") + ":" + dispatcherTimer.Interval.Minutes.ToString("00") + ":" + dispatcherTimer.Interval.Seconds.ToString("00");
lastRefresh = DateTime.Now;
labelLastRefresh.Content = lastRefresh.Hour.ToString("00") + ":" + lastRefresh.Minute.ToString("00") + ":" + lastRefresh.Second.ToString("00");
refreshBusy = false;
started = true;
}

////////////////////////////////////////////////////////////////////////////////

private void RadioPending_Checked(object sender, RoutedEventArgs e)
{
// Checked fires while the window is still being built, before the engine exists, hence the started
// guard.
if (!started)
    {
    return;
    }
// The run-service choice swaps the visible pending panel; both panels are then redrawn with the
// chosen UTC or local times.
if (radioRunService.IsChecked == true)
    {
    gridLauncher.Visibility = Visibility.Collapsed;
    gridWinService.Visibility = Visibility.Visible;
    } else
    {
    gridLauncher.Visibility = Visibility.Visible;
    gridWinService.Visibility = Visibility.Collapsed;
    }
DisplayPendingJobs();
}

////////////////////////////////////////////////////////////////////////////////

private void RadioSubmission_Checked(object sender, RoutedEventArgs e)
{
if (!started)
    {
    return;
    }
DisplaySubmissionsList();
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonInterval_Click(object sender, RoutedEventArgs e)
{
// Whole days are folded into hours so a one-day interval shows as 24 in the hours box; for example
// 1.00:00:00 gives 1*24 + 0 = 24.
int hours = (dispatcherTimer.Interval.Days * 24) + dispatcherTimer.Interval.Hours;
textIntervalHours.Text = hours.ToString("00");
textIntervalMinutes.Text = dispatcherTimer.Interval.Minutes.ToString("00");
textIntervalSeconds.Text = dispatcherTimer.Interval.Seconds.ToString("00");
// Disabling the main grid makes the interval panel act as a modal overlay until OK succeeds or
// Cancel is pressed.
gridMain.IsEnabled = false;
gridInterval.Visibility = Visibility.Visible;
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonIntervalOK_Click(object sender, RoutedEventArgs e)
{
// Blank boxes count as zero, so entering only seconds "30" gives 00:00:30.
textIntervalHours.Text = textIntervalHours.Text.Trim();
textIntervalMinutes.Text = textIntervalMinutes.Text.Trim();
textIntervalSeconds.Text = textIntervalSeconds.Text.Trim();

if (textIntervalHours.Text == "")
    {
    textIntervalHours.Text = "00";
    }

if (textIntervalMinutes.Text == "")
    {
    textIntervalMinutes.Text = "00";
    }

if (textIntervalSeconds.Text == "")
    {
    textIntervalSeconds.Text = "00";
    }

// Hours may be 0 to 24, minutes and seconds 0 to 59; any field that fails to parse or is out of
// range leaves the panel open with a message.
if ((int.TryParse(textIntervalHours.Text, out int hours) == false) || (hours < 0) || (hours > 24))
    {
    labelIntervalMessage.Content = "Invalid hours!";
    return;
    }


if ((int.TryParse(textIntervalMinutes.Text, out int minutes) == false) || (minutes < 0) || (minutes > 59))
    {
    labelIntervalMessage.Content = "Invalid minutes!";
    return;
    }

if ((int.TryParse(textIntervalSeconds.Text, out int seconds) == false) || (seconds < 0) || (seconds > 59))
    {
    labelIntervalMessage.Content = "Invalid seconds!";
    return;
    }

// Exactly 24:00:00 is the largest interval; 24:00:01 or 24:01:00 is rejected.
if (hours == 24)
    {
    if ((minutes > 0) || (seconds > 0))
        {
        labelIntervalMessage.Content = "Interval is more than 24 hours!";
        return;
        }
    }
// The smallest interval is 10 seconds: 00:00:09 is rejected, 00:00:10 and 00:01:00 are accepted.
if ((hours == 0) && (minutes == 0) && (seconds < 10))
    {
    labelIntervalMessage.Content = "Interval must be at least 10 seconds!";
    return;
    }

// The new interval is written to the preference as well as the timer, so later refreshes keep it;
// an hours value of 24 becomes a TimeSpan of one day.
BeldaTec.Preferences.launcherPollingInterval = new TimeSpan(0, hours, minutes, seconds, 0);
dispatcherTimer.Interval = BeldaTec.Preferences.launcherPollingInterval;
labelInterval.Content = dispatcherTimer.Interval.Hours.ToString("00") + ":" + dispatcherTimer.Interval.Minutes.ToString("00") + ":" + dispatcherTimer.Interval.Seconds.ToString("00");
gridInterval.Visibility = Visibility.Collapsed;
gridMain.IsEnabled = true;
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonIntervalCancel_Click(object sender, RoutedEventArgs e)
{
// Cancel discards the typed values and leaves the timer interval unchanged.
gridInterval.Visibility = Visibility.Collapsed;
gridMain.IsEnabled = true;
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonPendingDetails_Click(object sender, RoutedEventArgs e)
{
}

////////////////////////////////////////////////////////////////////////////////

private void ButtonSubmissionDetails_Click(object sender, RoutedEventArgs e)
{
}

////////////////////////////////////////////////////////////////////////////////

private void DisplayPendingJobs()
{
// Both pending lists are rebuilt from the engine's launcher and service lists, copying trigger
// name and workflow name with either the UTC or local time string chosen by the pending radio.
ShowMessage("");
reportPendingLauncher.Items.Clear();
string showDateTime;
for (int lp = 0; lp < submission.launcherPending.Count; lp++)
    {
    if (radioPendingUTC.IsChecked == true)
        {
        showDateTime = submission.launcherPending[lp].UTCDateTime;
        } else
        {
        showDateTime = submission.launcherPending[lp].LocalDateTime;
        }
    reportPendingLauncher.Items.Add(new SysAutomationPendingModel() { TriggerByName = submission.launcherPending[lp].TriggerByName, ShowDateTime = showDateTime, WorkflowName = submission.launcherPending[lp].WorkflowName });
    }
reportPendingWinService.Items.Clear();
for (int lp = 0; lp < submission.winServicePending.Count; lp++)
    {
    if (radioPendingUTC.IsChecked == true)
        {
        showDateTime = submission.winServicePending[lp].UTCDateTime;
        }
    else
        {
        showDateTime = submission.winServicePending[lp].LocalDateTime; 
        }
    reportPendingWinService.Items.Add(new SysAutomationPendingModel() { TriggerByName = submission.winServicePending[lp].TriggerByName, ShowDateTime = showDateTime, WorkflowName = submission.winServicePending[lp].WorkflowName });
    }
}

////////////////////////////////////////////////////////////////////////////////

private void BuildSubmissionsList()
{
// Reads job log entries over the full date range from the empty date to the ultimate date into
// submissionsList; on failure the list is left as the read left it and an error message is shown.
if (!new SysAutomationJobLog().Read(200, 0, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref submissionsList, -1, -1))
    {
    ShowMessage("An error was encountered; please see the error log");
    }
}

////////////////////////////////////////////////////////////////////////////////

private void DisplaySubmissionsList()
{
ShowMessage("");
string showStartTime;
reportSubmission.Items.Clear();
for (int lp = 0; lp < submissionsList.Count; lp++)
    {
    // UTC uses the entry's preset string; local time is computed by adding the entry's offset to
    // the start time, so a start of 14:00:00 with an offset of -5 hours shows 09:00:00.
    if (radioSubmissionUTC.IsChecked == true)
        {
        showStartTime = submissionsList[lp].ShowUTCTime;
        } else
        {
        DateTime startTime = submissionsList[lp].StartTime + submissionsList[lp].TimeOffset;
        showStartTime = startTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    // New row models are built so the display time can differ from the stored entries.
    reportSubmission.Items.Add(new SysAutomationJobReportModel() { ShowStartTime = showStartTime, ShowLapsTime = submissionsList[lp].ShowLapsTime, WorkflowName = submissionsList[lp].WorkflowName, SubmittedVia = submissionsList[lp].SubmittedVia, Status = submissionsList[lp].Status, TriggeredBy = submissionsList[lp].TriggeredBy, Message = submissionsList[lp].Message, WorkflowId = submissionsList[lp].WorkflowId } );
    }
}

////////////////////////////////////////////////////////////////////////////////

private void ClockTimer_Tick(object sender, EventArgs e)
{
// Skips the tick if the previous one is still running, which DoEvents below makes possible.
if (clockStarted)
    {
    return;
    }
clockStarted = true;

DateTime dateNow = DateTime.Now;
labelClock.Content = dateNow.Hour.ToString("00") + ":" + dateNow.Minute.ToString("00") + ":" + dateNow.Second.ToString("00");

TimeSpan intervalElapsed = dateNow - lastPolled;
TimeSpan pollingInterval = dispatcherTimer.Interval;
// Fill is elapsed time over interval in ticks; 30 seconds into a 60-second interval gives 50.
float percent = ((float)intervalElapsed.Ticks / (float)pollingInterval.Ticks) * 100;
progressPolling.Value = (int)percent;
System.Windows.Forms.Application.DoEvents();

// The wait label is hidden whenever the progress bar is narrower than 40 units.
if (progressPolling.ActualWidth < 40)
    {
    labelProgressWait.Visibility = Visibility.Collapsed;
    } else
    {
    labelProgressWait.Visibility = Visibility.Visible;
    }

// The clock driver's message is always shown, so an empty message hides the status bar; a true
// result means a job was submitted, so the log is read again and redrawn.
bool submitted = submission.ClockTimerDriver(out string message);
ShowMessage(message);
if (submitted)
    {
    BuildSubmissionsList();
    DisplaySubmissionsList();
    }
System.Windows.Forms.Application.DoEvents();
clockStarted = false;
}

////////////////////////////////////////////////////////////////////////////////

private void DispatcherTimer_Tick(object sender, EventArgs e)
{
// Ignores ticks until setup ends or while Refresh runs, and skips any tick that arrives while the
// previous one is still running.
if (!started)
    {
    return;
    }
if (dispatcherStarted)
    {
    return;
    }
dispatcherStarted = true;

// Resetting the poll time and bar starts the next interval's progress from zero.
lastPolled = DateTime.Now;
labelLastPoll.Content = lastPolled.Hour.ToString("00") + ":" + lastPolled.Minute.ToString("00") + ":" + lastPolled.Second.ToString("00");
progressPolling.Value = 0;

// A timed refresh needs both the engine's readiness and a full refresh interval since the last
// refresh; with a 10-minute interval and a last refresh at 09:00:00, a tick at 09:10:05 refreshes.
if (submission.IsRefreshReady())
    {
    if ((lastRefresh + BeldaTec.Preferences.launcherRefreshInterval) < DateTime.Now)
        {
        Refresh();
        }
    }

// A positive result redraws the pending jobs and reads the job log again; zero or less leaves the
// lists as they are.
int result = submission.DispatcherDriver(out string message);
ShowMessage(message); ;

if (result > 0)
    {
    DisplayPendingJobs();
    BuildSubmissionsList();
    DisplaySubmissionsList();
    }

dispatcherStarted = false;
}

////////////////////////////////////////////////////////////////////////////////

private void ShowMessage(string message, bool error = true)
{
// The message must not be null because it is trimmed; error defaults to true, so callers get the
// red background unless they pass false.
labelStatusMsg.Content = "";
if (!error)
    {
    labelStatusMsg.Background = Brushes.CadetBlue;
    } else
    {
    labelStatusMsg.Background = Brushes.Firebrick;
    }
// A message that is blank after trimming hides the status bar instead of showing an empty strip.
message = message.Trim();
if (message == "")
    {
    labelStatusMsg.Visibility = Visibility.Collapsed;
    } else
    {
    labelStatusMsg.Visibility = Visibility.Visible;
    }
labelStatusMsg.Content = message;
}

////////////////////////////////////////////////////////////////////////////////
}

////////////////////////////////////////////////////////////////////////////////
}
