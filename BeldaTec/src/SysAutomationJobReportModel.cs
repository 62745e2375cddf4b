/*
 * Holds one log row as SysAutomationJobLog.Read prepares it for display, with UTC time, local time
 * and elapsed time as text. Strings have no defaults, and Read never sets TriggeredBy, so it stays
 * null.
 */
using System;

namespace BeldaTec
{
    public class SysAutomationJobReportModel
    {
        public string WorkflowName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan LapsTime { get; set; }
        public TimeSpan TimeOffset { get; set; }
        public string ShowStartTime { get; set; }
        public string ShowUTCTime { get; set; }
        public string ShowLocalTime { get; set; }
        public string ShowLapsTime { get; set; }
        public int AutomationJobLogId { get; set; } = -1;
        public int WorkflowId { get; set; } = -1;
        public string SubmittedVia { get; set; }
        public string Status { get; set; }
        public string TriggeredBy { get; set; }
        public string Message { get; set; }
    }
}
