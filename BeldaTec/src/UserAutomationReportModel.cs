/*
 * Holds one report linked to a company, workflow and task, with creator and updater ids and dates;
 * Clone returns a shallow copy.
 */
using System;

namespace BeldaTec
{
    public class UserAutomationReportModel
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int      CompanyId       { get; set; } = -1;
        public int      WorkflowId      { get; set; } = -1;
        public int      TaskId          { get; set; } = -1;
        public int      ReportId        { get; set; } = -1;
        public string   ReportFile      { get; set; } = "";
        public string   Comment         { get; set; } = "";
        public int      CreateId        { get; set; } = -1;
        /// <summary>
        /// Defaults to midnight of the current local day, built from the year, month and day of
        /// DateTime.Now when the object is created.
        /// </summary>
        public DateTime CreateDate      { get; set; } = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0 );
        public int      UpdateId        { get; set; } = -1;
        /// <summary>
        /// Same midnight default as CreateDate, computed separately.
        /// </summary>
        public DateTime UpdateDate      { get; set; } = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0 );
    }
}
