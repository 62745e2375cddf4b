/*
 * Data holder for one step of a run: ids, workflow and task names, start and end times, elapsed
 * span, time zone and offset, process flags, exit code, message and display strings. Ids start at
 * -1, strings empty, flags false and the exit code 0. Times start at MMLibD.Constants.emptyDate
 * and spans at Constants.zeroTimeSpan, so no property starts null.
 */
using System;
using MMLibM;
using MMLibD;

namespace BeldaTec
{
    public class SysAutomationStepReportModel
    {
        public int AutomationJobLogId { get; set; } = -1;
        public int AutomationStepLogId { get; set; } = -1;
        public int WorkflowId { get; set; } = -1;
        public int TaskId { get; set; } = -1;
        public string WorkflowName { get; set; } = "";
        public string TaskName { get; set; } = "";
        public string TaskShortName { get; set; } = "";
        public string TaskType { get; set; } = "";
        public DateTime StartTime { get; set; } = MMLibD.Constants.emptyDate;
        public DateTime EndTime { get; set; } = MMLibD.Constants.emptyDate;
        public TimeSpan LapsTime { get; set; } = Constants.zeroTimeSpan;
        public string TimeZone { get; set; } = "";
        public TimeSpan TimeOffset { get; set; } = Constants.zeroTimeSpan;
        public bool SubmitFailedInd { get; set; } = false;
        public bool RespondingInd { get; set; } = false;
        public bool HasExitedInd { get; set; } = false;
        public uint ExitCode { get; set; } = 0;
        public string Message { get; set; } = "";
        public string ShowUTCTime { get; set; } = "";
        public string ShowLocalTime { get; set; } = "";
        public string ShowLapsTime { get; set; } = "";
        public string ShowExitCode { get; set; } = "";
        public string Status { get; set; } = "";
    }
}
