using System;

using MMLibD;

/*!
 * \file
 * \brief
 * This class defines a single workflow of tasks and holds the data of a row of the UserAutomationWorkflow database table.
 */

namespace BeldaTec {

  /*!
   * \brief
   * This class defines a single workflow of tasks and holds the data of a row of the UserAutomationWorkflow database table.
   */
  public class UserAutomationWorkflowModel {

    /// <summary>
    /// Every field is a value type or an immutable string, so this shallow copy does not share
    /// state with the original.
    /// </summary>
    public object Clone() {
      return MemberwiseClone();
    }

    public int CompanyId { get; set; } = -1;
    public int WorkflowId { get; set; } = -1; // not stored in database
    public string WorkflowName { get; set; } = "";
    public bool ViaLauncherInd { get; set; } = false;
    public bool ViaWinServiceInd { get; set; } = false;
    public string Description { get; set; } = "";
    public bool SingleTaskInd { get; set; } = false; // not stored in database
    /// <summary>
    /// The pending-jobs report treats any value other than "schedule" as an event-triggered job,
    /// and gives a label only to file, job and manual.
    /// </summary>
    public string TriggerBy { get; set; } = ""; // schedule | file | job | manual

    public string TriggerFolder { get; set; } = "";
    public string TriggerFile { get; set; } = "";

    public bool TriggerFileDeleteInd { get; set; } = false;
    public bool TriggerDeleteAtEndInd { get; set; } = false;
    public string TriggerArchive { get; set; } = "";
    public int TriggerWorkflowId { get; set; } = -1;

    public int FrequencyId { get; set; } = -1;
    /// <summary>
    /// Both run dates default to midnight of the local date on which the object is created.
    /// </summary>
    public DateTime RunDateTime { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
    public DateTime CurrentDateTime { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0); // not stored in database
    public string TimeZone { get; set; } = "";
    public TimeSpan TimeOffset { get; set; } = Constants.zeroTimeSpan;
    public DateTime EndDateTime { get; set; } = MMLibD.Constants.emptyDate;
    public int IntervalMonths { get; set; } = 0;
    public int IntervalWeeks { get; set; } = 0;
    public int IntervalDays { get; set; } = 0;
    public int IntervalHours { get; set; } = 0;
    public int IntervalMinutes { get; set; } = 0;
    public bool ConcurrentRunInd { get; set; } = false;

    public TimeSpan OverrunWarningAfter { get; set; } = Constants.zeroTimeSpan;
    public TimeSpan OverrunTerminateAfter { get; set; } = Constants.zeroTimeSpan;

    public bool MissedIgnoreInd { get; set; } = false;
    public bool MissedRunCatchUpInd { get; set; } = false;
    public bool FailIgnoreInd { get; set; } = false;
    public bool FailSuspendInd { get; set; } = false;
    public bool FailNotifyByTextInd { get; set; } = false;
    public bool FailNotifyByEmailInd { get; set; } = false;
    public bool FailNotifyBySoundInd { get; set; } = false;
    public int FailSoundId { get; set; } = -1;
    public string FailSoundFile { get; set; } = "";
    public bool FailUseDefaultContactsInd { get; set; } = false;
    /// <summary>
    /// Starts as true, so a newly created workflow is left out of the pending-jobs report and its
    /// job list until this is cleared.
    /// </summary>
    public bool DraftInd { get; set; } = true; // not stored in database
    public bool DisabledInd { get; set; } = false; // not stored in database
    public bool CompletedInd { get; set; } = false; // not stored in database
    public bool SuspendedInd { get; set; } = false; // not stored in database
    public bool BuildFailedInd { get; set; } = false; // not stored in database
    public int CreateId { get; set; } = -1;
    public DateTime CreateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
    public int UpdateId { get; set; } = -1;
    public DateTime UpdateDate { get; set; } = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
    public string FrequencyKeyword { get; set; } = "";
  }
}
