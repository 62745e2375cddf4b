using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace BeldaTec
{
    /// <summary>
    /// This class retrieves schedules from database
    /// </summary>
    public class JobPending 
    {
        private string myClass = "JobPending";

        /// <summary>
        /// This routine updates pending schedules
        /// </summary>
        /// <param name="workflow">Job</param>
        /// <param name="message">Returns a user friendly message</param>
        /// <returns>True->schedule updated, false->not, message was returned</returns>
        public bool Generate(UserAutomationWorkflowModel workflow, out string message)
        {
            message = "";
            // Skip certain conditions
            SysPendingReadWrite analyzeReadWrite = new SysPendingReadWrite();
            // Completed or disabled jobs get no new schedule but still report success.
            if (workflow.CompletedInd || workflow.DisabledInd)
                return true;
            // Determine max schedule dates
            List<SysPendingAnalyisModel> analysis = new List<SysPendingAnalyisModel>();
            if (!analyzeReadWrite.Analyze(workflow.WorkflowId, ref analysis))
            {
                message = "Failed to save the schedule";
                return false;
            }
            DateTime timeStart = DateTime.UtcNow;
            DateTime timeNext = workflow.RunDateTime;
            // timeNext ends as the latest of the job's run date and the pending min and max dates,
            // so new rows follow those already queued.
            if(analysis.Count > 0)
            {
                if (timeNext < analysis[0].MinRunDateTime)
                    timeNext = analysis[0].MinRunDateTime;
                if (timeNext < analysis[0].MaxRunDateTime)
                    timeNext = analysis[0].MaxRunDateTime;
            }
            // The horizon is now plus pendingDaysAhead days, for example 30 days from now. A set
            // end date replaces it, even when the end date lies further out.
            DateTime timeUntil = timeStart.AddDays(Preferences.pendingDaysAhead);
            if (workflow.EndDateTime != MMLibD.Constants.emptyDate)
                timeUntil = workflow.EndDateTime;
            // An end date already passed, or a next time beyond the horizon, means there is
            // nothing to add, and both count as success.
            if (timeUntil < timeStart)
                return true;
            if (timeNext > timeUntil)
                return true;
            // Not too many pending rows and not too far in the future
            List<DateTime> dates = new List<DateTime>();
            ScheduleForecaster scheduleForecaster = new ScheduleForecaster();
            scheduleForecaster.Forecast(workflow, timeStart, timeNext, timeUntil, ref dates, 10, 0);
            // Insert into the pending table
            if (!analyzeReadWrite.Insert(workflow.WorkflowId, dates, out message))
                return false;
            // Done, updated
            return true;
        }
    }
}
