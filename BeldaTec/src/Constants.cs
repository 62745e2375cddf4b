/*
 * Central store of fixed strings and numbers shared across the program: step type names, workflow
 * names, editor and trigger keywords, schedule frequencies, comparison codes with their symbols,
 * display and message texts, and format strings. A few static fields hold values computed at type
 * initialization from the executing assembly's file timestamp, and one mutable connection string.
 * Static field initializers run in textual order, so the fields derived from the assembly date
 * depend on appDateTime being declared before them.
 */
using System.IO;
using System.Reflection;

namespace BeldaTec;

public static class Constants
{
    public const string softwareCompanyName = "DalraDor LLC";
    public const string softwareName = "DalraDor Automation";
    public const string applicationKeyword = "rentetor";
    public static string copyright = "Copyright © " + softwareCompanyName;
    public static string pageTitle = "RenteTor";
    public const string rights = "All Rights Reserved";
    public const string trademark = @"DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of " + softwareCompanyName;

    public const string databaseKeyword = "automation";

    public const string taskStart = "Start";
    public const string taskProcess = "Process";
    public const string taskDecision = "Decision";
    public const string taskValue = "Value";
    public const string taskNotify = "Notify";
    public const string taskReport = "Report";
    public const string taskQuestion = "Question";
    public const string taskPause = "Pause";
    public const string taskSubmit = "Submit";
    public const string taskEnd = "End";
    public const string taskFail = "Fail";

    /// <summary>
    /// Each workflow name is the matching task name above with the prefix "Workflow", e.g.
    /// "Decision" becomes "WorkflowDecision".
    /// </summary>
    public const string workflowStart = "WorkflowStart";
    public const string workflowProcess = "WorkflowProcess";
    public const string workflowDecision = "WorkflowDecision";
    public const string workflowValue = "WorkflowValue";
    public const string workflowNotify = "WorkflowNotify";
    public const string workflowReport = "WorkflowReport";
    public const string workflowQuestion = "WorkflowQuestion";
    public const string workflowPause = "WorkflowPause";
    public const string workflowSubmit = "WorkflowSubmit";
    public const string workflowEnd = "WorkflowEnd";
    public const string workflowFail = "WorkflowFail";

    /// <summary>
    /// The start step is edited through six separate keywords, while each other step type has one.
    /// </summary>
    public const string editorStartInfoKeyword = "startinfo";
    public const string editorStartScheduleKeyword = "startschedule";
    public const string editorStartFileTriggerKeyword = "startfiletrigger";
    public const string editorStartStatusKeyword = "startstatus";
    public const string editorStartContactsKeyword = "startcontacts";
    public const string editorStartFailNotifyKeyword = "startfailnotify";
    public const string editorProcessKeyword = "process";
    public const string editorDecisionKeyword = "decision";
    public const string editorValueKeyword = "value";
    public const string editorNotifyKeyword = "notify";
    public const string editorReportKeyword = "report";
    public const string editorPauseKeyword = "pause";
    public const string editorSubmitKeyword = "submit";
    public const string editorEndKeyword = "end";
    public const string editorFailKeyword = "fail";

    /// <summary>
    /// Lowercase trigger keywords, followed by the display names shown to users.
    /// </summary>
    public const string triggerScheduleKeyword = "schedule";
    public const string triggerFileKeyword = "file";
    public const string triggerJobKeyword = "job";
    public const string triggerManualKeyword = "manual";
    public const string triggerScheduleTimeName = "Time";
    public const string triggerScheduleIntervalName = "Interval";
    public const string triggerScheduleName = "Schedule";
    public const string triggerFileName = "File Arrival";
    public const string triggerJobName = "Ending Job";
    public const string triggerManualName = "Manual or Job";

    public const string oneTimeKeyword = "onetime";
    public const string onIntervalKeyword = "oninterval";
    public const string hourlyKeyword = "hourly";
    public const string dailyKeyword = "daily";
    public const string weeklyKeyword = "weekly";
    public const string monthlyKeyword = "monthly";
    public const string quarterlyKeyword = "quarterly";
    public const string annuallyKeyword = "annually";

    /// <summary>
    /// Two-letter comparison codes, each paired with the symbol of the same suffix below;
    /// criteriaOther has no symbol.
    /// </summary>
    public const string criteriaEqual = "EQ";
    public const string criteriaLessThanOrEqual = "LE";
    public const string criteriaLessThan = "LT";
    public const string criteriaGreaterThanOrEqual = "GE";
    public const string criteriaGreaterThan = "GT";
    public const string criteriaOther = "Other";
    public const string symbolEqual = "=";
    public const string symbolLessThanOrEqual = "<=";
    public const string symbolLessThan = "<";
    public const string symbolGreaterThanOrEqual = ">=";
    public const string symbolGreaterThan = ">";

    /// <summary>
    /// The last write time of the running assembly's file, so the value changes whenever the binary
    /// is rebuilt or replaced.
    /// </summary>
    public static System.DateTime appDateTime = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
    public static string applicationDate = appDateTime.ToString();
    public static decimal version = 1.0m;
    public static decimal release = 1.0m;
    /// <summary>
    /// Passing version and release as out arguments overwrites their 1.0 initial values during type
    /// initialization, so the values read at runtime come from this call.
    /// </summary>
    public static string versionRelease = MMLibM.Functions.VersionReleaseString(appDateTime, out  version, out release);

    /// <summary>
    /// A mutable static rather than a const, so the value can be assigned at runtime.
    /// </summary>
    public static string automationConnectionString = "";

    /// <summary>
    /// 24-hour format, e.g. 2:05 pm prints as 14:05:00.
    /// </summary>
    public const string dateFormat = "yyyy-MM-dd HH:mm:ss";
    /// <summary>
    /// Colons are escaped as required by TimeSpan custom formats; hh is the hours component only,
    /// so a 26-hour span prints as 02:00:00.
    /// </summary>
    public const string lapsTimeFormat = @"hh\:mm\:ss";
    /// <summary>
    /// Adds hundredths of a second, e.g. 1.5 seconds prints as 00:00:01.50.
    /// </summary>
    public const string lapsTimeFormat2 = @"hh\:mm\:ss\.ff";
    public static readonly System.TimeSpan zeroTimeSpan = System.TimeSpan.Zero;

    /// <summary>
    /// Unsigned bounds for job exit codes.
    /// </summary>
    public const uint minExitCode = 0;
    public const uint maxExitCode = 2147483648;

    public const int decisionsCount = 6;

    public const string msgLoggingSubmissionFailed = "Logging of job submission failed";
    public const string msgSubmissionFailed = "Submission of a job failed";

    public const string msgOverrunKillSubject = "Overrun Job Terminated";
    /// <summary>
    /// Body texts begin with a space so they read correctly when appended after a preceding name.
    /// </summary>
    public const string msgOverrunKillBody = " is overrun and is terminated";
    public const string msgOverrunWarnSubject = "Overrun Job Warning";
    public const string msgOverrunWarnBody = " is overrun and requires attention";
    public const string msgFailureSubject = "Failed Job Terminated";
    public const string msgFailureBody = " has failed and requires attention";

    /// <summary>
    /// Messages for a job whose step chain lacks its start, next or completed step.
    /// </summary>
    public const string msgStartStepIsMissing = "Starter step for the job is missing";
    public const string msgNextStepIsMissing = "Job next step is missing";
    public const string msgCompletedStepIsMissing = "Completed step for the job is missing";
}
