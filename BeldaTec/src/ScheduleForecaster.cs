/*
 * Works out when a workflow is next due. Forecast fills a caller's list with run times from a
 * start towards an end, keeping only those not before a current time, and steps by the workflow's
 * FrequencyKeyword. It returns the length of one interval, which it takes from GetJobSpan.
 * Completed or disabled workflows, and a current time past the end, give an empty list and a zero
 * span.
 */
using System;
using System.Collections.Generic;
using MMLibD;

namespace BeldaTec
{
    public class ScheduleForecaster
    {
        /// <summary>
        /// pendingDates is cleared first, so it holds only this call's results. maxCount 0 means no
        /// cap. A loop stops only once the list holds more than minCount dates, so even minCount 0
        /// keeps it running until one date is collected.
        /// </summary>
        public TimeSpan Forecast(UserAutomationWorkflowModel workflow, DateTime currDateTime, DateTime startDateTime, DateTime endDateTime, ref List<DateTime> pendingDates,
                                 int minCount = 0, int maxCount = 0)
        {
            int monthStep;
            int firstStep = 0;
            TimeSpan jobSpan = Constants.zeroTimeSpan;
            pendingDates.Clear();

            if (workflow.CompletedInd == true || workflow.DisabledInd == true)
                return jobSpan;

            if (currDateTime > endDateTime)
                return jobSpan;

            // Computed before the switch because the oninterval branch after it adds this span on
            // every pass.
            jobSpan = GetJobSpan(workflow);

            DateTime scheduledDateTime = startDateTime;

            switch (workflow.FrequencyKeyword)
            {
                // A one-time job gets startDateTime itself, even when it lies before currDateTime,
                // and minCount and maxCount are ignored.
                case "onetime":
                    pendingDates.Add(scheduledDateTime);
                    break;
                case "oninterval":
                    break;
                case "hourly":
                    firstStep = 0;
                    // The condition tests the date from the previous pass, so one date past
                    // endDateTime can be added: daily from day 1 to day 3, with the current time
                    // on day 1, collects days 1, 2, 3 and 4.
                    while (scheduledDateTime <= endDateTime || pendingDates.Count <= minCount)
                    {
                        // firstStep is 0 on the first pass, so startDateTime itself is the first
                        // candidate, then 1 hour on each later pass.
                        scheduledDateTime = scheduledDateTime.AddHours(firstStep);
                        firstStep = 1;
                        if (scheduledDateTime >= currDateTime)
                            pendingDates.Add(scheduledDateTime);
                        if (maxCount > 0 && pendingDates.Count >= maxCount)
                            break;
                    }
                    break;
                case "daily":
                    firstStep = 0;
                    while (scheduledDateTime <= endDateTime || pendingDates.Count <= minCount)
                    {
                        scheduledDateTime = scheduledDateTime.AddDays(firstStep);
                        firstStep = 1;
                        if (scheduledDateTime >= currDateTime)
                            pendingDates.Add(scheduledDateTime);
                        if (maxCount > 0 && pendingDates.Count >= maxCount)
                            break;
                    }
                    break;
                case "weekly":
                    firstStep = 0;
                    while (scheduledDateTime <= endDateTime || pendingDates.Count <= minCount)
                    {
                        scheduledDateTime = scheduledDateTime.AddDays(firstStep);
                        firstStep = 7;
                        if (scheduledDateTime >= currDateTime)
                            pendingDates.Add(scheduledDateTime);
                        if (maxCount > 0 && pendingDates.Count >= maxCount)
                            break;
                    }
                    break;
                case "monthly":
                    monthStep = -1;
                    while (scheduledDateTime <= endDateTime || pendingDates.Count <= minCount)
                    {
                        // monthStep starts at -1 and is pre-incremented, so the first candidate is
                        // startDateTime. Each date is computed from startDateTime, not from the
                        // previous date, because AddMonths clamps to a shorter month: a start on
                        // the 31st gives the 30th in a 30-day month but the 31st again in the next
                        // 31-day month.
                        scheduledDateTime = startDateTime.AddMonths(++monthStep);
                        if (scheduledDateTime >= currDateTime)
                            pendingDates.Add(scheduledDateTime);
                        if (maxCount > 0 && pendingDates.Count >= maxCount)
                            break;
                    }
                    break;
                case "quarterly":
                    monthStep = -1;
                    while (scheduledDateTime <= endDateTime || pendingDates.Count <= minCount)
                    {
                        scheduledDateTime = startDateTime.AddMonths(++monthStep * 3);
                        if (scheduledDateTime >= currDateTime)
                            pendingDates.Add(scheduledDateTime);
                        if (maxCount > 0 && pendingDates.Count >= maxCount)
                            break;
                    }
                    break;
                case "annually":
                    monthStep = -1;
                    while (scheduledDateTime <= endDateTime || pendingDates.Count <= minCount)
                    {
                        // AddYears clamps too, so a start on the 29th of February gives the 28th
                        // in other years and the 29th again in leap years.
                        scheduledDateTime = startDateTime.AddYears(++monthStep);
                        if (scheduledDateTime >= currDateTime)
                            pendingDates.Add(scheduledDateTime);
                        if (maxCount > 0 && pendingDates.Count >= maxCount)
                            break;
                    }
                    break;
                default:
                    break;
            }

            // Handled after the switch. A zero span without months would never advance, so the
            // method returns with an empty list.
            if (workflow.FrequencyKeyword == "oninterval")
            { 
                if (jobSpan == Constants.zeroTimeSpan && workflow.IntervalMonths == 0)
                    return jobSpan;

                // Unlike the calendar branches, this one chains from the previous date, so a day
                // clamped by AddMonths stays clamped on later passes.
                while (scheduledDateTime <= endDateTime || pendingDates.Count <= minCount)
                {
                    // Months are added before the span: IntervalMonths 1 with a span of 2 days
                    // moves each candidate one calendar month and then two days further.
                    if (workflow.IntervalMonths > 0)
                        scheduledDateTime = scheduledDateTime.AddMonths(workflow.IntervalMonths);
                    // The months and span are added before the first check, so the first candidate
                    // is one interval after startDateTime, never startDateTime itself.
                    scheduledDateTime = scheduledDateTime + jobSpan;
                    if (scheduledDateTime >= currDateTime)
                        pendingDates.Add(scheduledDateTime);
                    if (maxCount > 0 && pendingDates.Count >= maxCount)
                        break;
                }
            }
            return jobSpan;
        }

        /// <summary>
        /// Returns one interval for the workflow's frequency. It returns a zero span for completed
        /// or disabled workflows, one-time jobs and unknown keywords. For oninterval the months are
        /// left out here; Forecast adds IntervalMonths itself.
        /// </summary>
        public TimeSpan GetJobSpan(UserAutomationWorkflowModel workflow)
        {
            TimeSpan jobSpan = Constants.zeroTimeSpan;

            if (workflow.CompletedInd == true || workflow.DisabledInd == true)
                return jobSpan;

            switch (workflow.FrequencyKeyword)
            {
                case "onetime":
                    break;
                case "oninterval":
                    // Weeks are folded into days, and hours above 23 carry over in the TimeSpan
                    // constructor: 1 week, 2 days and 30 hours give 10 days 6 hours.
                    jobSpan = new TimeSpan(workflow.IntervalWeeks * 7 + workflow.IntervalDays, workflow.IntervalHours, workflow.IntervalMinutes, 0, 0);
                    break;
                case "hourly":
                    jobSpan = new TimeSpan(0, 1, 0, 0, 0);
                    break;
                case "daily":
                    jobSpan = new TimeSpan(1, 0, 0, 0, 0);
                    break;
                case "weekly":
                    jobSpan = new TimeSpan(7, 0, 0, 0, 0);
                    break;
                case "monthly":
                    // Monthly, quarterly and annual spans are fixed day counts, while Forecast
                    // steps those frequencies by calendar months and years, so the span and the
                    // gap between forecast dates can differ by a few days.
                    jobSpan = new TimeSpan(30, 0, 0, 0, 0);
                    break;
                case "quarterly":
                    jobSpan = new TimeSpan(91, 0, 0, 0, 0);
                    break;
                case "annually":
                    jobSpan = new TimeSpan(365, 0, 0, 0, 0);
                    break;
            }
            return jobSpan;
        }

            private string myClass = "ScheduleForecaster";
    }
}
