/*
 * Holds a workflow's pending count with its earliest and latest run date-times.
 */
using System;
using MMLibD;
using MMLibM;

namespace BeldaTec
{
    public class SysPendingAnalyisModel
    {
        public int WorkflowId { get; set; }
        public int PendingCount { get; set; }
        public DateTime MaxRunDateTime { get; set; }
        public DateTime MinRunDateTime { get; set; }
    }
}
