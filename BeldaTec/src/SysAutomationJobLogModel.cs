/*
 * Holds one [SysAutomationJobLog] row as SysAutomationJobLog.Insert and Update pass it to the
 * database, plus display and process fields those statements never write. Insert fills
 * AutomationJobLogId back in, and both methods cap Message at 1000 characters and set
 * MessageTrimmedInd.
 */
using System;
using System.Diagnostics;

namespace BeldaTec
{
    public class SysAutomationJobLogModel
    {
        public int AutomationJobLogId { get; set; } = -1;
        /// <summary>
        /// CompanyId, CreateId and UpdateId are not sent to the database; the statements take the
        /// company and user from MMLibM.Variables instead.
        /// </summary>
        public int CompanyId { get; set; } = -1;
        public int WorkflowId { get; set; } = -1;
        public bool ViaLauncherInd { get; set; } = false;
        public bool ViaWinServiceInd { get; set; } = false;
        public string TriggeredByDesc { get; set; } = "";
        public DateTime StartTime { get; set; } = MMLibD.Constants.emptyDate;
        public DateTime EndTime { get; set; } = MMLibD.Constants.emptyDate;
        public bool RespondingInd { get; set; } = false;
        public bool JobEndedInd { get; set; } = false;
        public bool JobFailedInd { get; set; } = false;
        public bool JobClosedInd { get; set; } = false;
        public string Message { get; set; } = "";
        public bool MessageTrimmedInd { get; set; } = false;
        public int CreateId { get; set; } = -1;
        /// <summary>
        /// Defaults to the time the object is created, while the database columns get GETUTCDATE()
        /// instead.
        /// </summary>
        public DateTime CreateDate { get; set; } = DateTime.UtcNow;
        public int UpdateId { get; set; } = -1;
        public DateTime UpdateDate { get; set; } = DateTime.UtcNow;
        public Process SubmitProcess { get; set; } = null;
        public ProcessStartInfo SubmitStartInfo { get; set; } = null;
        public string WorkflowName { get; set; } = "";
        public TimeSpan LapsTime { get; set; } = Constants.zeroTimeSpan;
        public TimeSpan TimeOffset { get; set; } = Constants.zeroTimeSpan;
        public string ShowStartTime { get; set; } = "";
        public string ShowLapsTime { get; set; } = "";
        public string SubmittedVia { get; set; } = "";
        public string Status { get; set; } = "";
        public string TriggeredBy { get; set; } = "";
    }
}
