/*
 * Plain data holder with no defaults or logic: ids, run and creation times, trigger and workflow
 * names, submission flags and text, and three display date-time strings with an offset. Properties
 * start at their type defaults, so strings start as null.
 */
using System;
using MMLibD;
using MMLibM;

namespace BeldaTec
{
    public class SysAutomationPendingModel
    {
        public int PendingId { get; set; }
        public int CompanyId { get; set; }
        public int WorkflowId { get; set; }
        public DateTime RunDateTime { get; set; }
        public DateTime CreateDate { get; set; }
        public string TriggerByName { get; set; }
        public string WorkflowName { get; set; }
        public bool ViaLauncherInd { get; set; }
        public bool ViaWinServiceInd { get; set; }
        public string SubmitVia { get; set; }
        public string UTCDateTime { get; set; }
        public string LocalDateTime { get; set; }
        public string ShowDateTime { get; set; }
        public TimeSpan TimeOffset { get; set; }
    }
}
