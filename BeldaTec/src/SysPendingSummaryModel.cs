/*
 * Data holder that combines a workflow's identity, trigger, frequency, state flags and status with
 * its run window and a pending-run summary of count, earliest and latest run times. Each DateTime
 * has string counterparts for UTC and local display. The pending fields mirror PendingCount,
 * MinRunDateTime and MaxRunDateTime in SysPendingAnalyisModel. No defaults are set, so strings
 * start as null and dates at DateTime.MinValue.
 */
using System;
using MMLibD;
using MMLibM;

namespace BeldaTec
{
    public class SysPendingSummaryModel
    {
        public int WorkflowId { get; set; }
        public string WorkflowName { get; set; }
        public string SubmitVia { get; set; }
        public string TriggerBy { get; set; }
        public string TriggerByName { get; set; }
        public string FrequencyKeyword { get; set; }
        public string FrequencyName { get; set; }
        public bool DraftInd { get; set; }
        public bool BuildFailedInd { get; set; }
        public bool CompletedInd { get; set; }
        public bool SuspendedInd { get; set; }
        public bool DisabledInd { get; set; }
        public string Status { get; set; }
        public DateTime RunDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string ShowStartUTCDateTime { get; set; }
        public string ShowStartLocalDateTime { get; set; }
        public string ShowEndUTCDateTime { get; set; }
        public string ShowEndLocalDateTime { get; set; }
        public int PendingCount { get; set; }
        public DateTime MinRunDateTime { get; set; }
        public DateTime MaxRunDateTime { get; set; }
        public string ShowMinUTCDateTime { get; set; }
        public string ShowMinLocalDateTime { get; set; }
        public string ShowMaxUTCDateTime { get; set; }
        public string ShowMaxLocalDateTime { get; set; }
    }
}
