/*
 * Holds one step-level log row, with fields parallel to JobRunningStepModel: task id, start and
 * end times, failed, responding and exited flags, exit code, message and the step's Process. Ids
 * start at -1 and times at MMLibD.Constants.emptyDate, while CreateDate and UpdateDate take the
 * UTC time of creation.
 */
using System;
using System.Diagnostics;

namespace BeldaTec
{
    public class SysAutomationStepLogModel
    {
        public int AutomationJobLogId { get; set; } = -1;
        public int AutomationStepLogId { get; set; } = -1;
        public int CompanyId { get; set; } = -1;
        public int WorkflowId { get; set; } = -1;
        public int TaskId { get; set; } = -1;
        public DateTime StartTime { get; set; } = MMLibD.Constants.emptyDate;
        public DateTime EndTime { get; set; } = MMLibD.Constants.emptyDate;
        public bool SubmitFailedInd { get; set; } = false;
        public bool RespondingInd { get; set; } = false;
        public bool HasExitedInd { get; set; } = false;
        public uint ExitCode { get; set; } = 0;
        public string Message { get; set; } = "";
        public bool MessageTrimmedInd { get; set; } = false;
        public int CreateId { get; set; } = -1;
        public DateTime CreateDate { get; set; } = DateTime.UtcNow;
        public int UpdateId { get; set; } = -1;
        public DateTime UpdateDate { get; set; } = DateTime.UtcNow;
        public Process SubmitProcess { get; set; }
        public ProcessStartInfo SubmitStartInfo { get; set; }
    }
}
