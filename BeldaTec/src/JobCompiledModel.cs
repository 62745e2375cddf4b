/*
 * Holds the in-memory state of one workflow job while it is scheduled and run: the workflow and
 * its steps, the pending run dates, the job-level running flags, and one JobRunningStepModel per
 * running step with its Process and ProcessStartInfo. Every field has a default, so a new instance
 * can be filled in piece by piece. Ids default to -1, the same unset value the log models use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BeldaTec
{
    public class JobCompiledModel
    {
        // From [UserAutomationWorkflow]
        public UserAutomationWorkflowModel workflow { get; set; } = null;
        /// <summary>
        /// stepsList holds the workflow's step definitions and runningSteps the runtime state of
        /// steps; they are separate lists and nothing here keeps them aligned.
        /// </summary>
        public List<UserAutomationStepModel> stepsList { get; set; } = new List<UserAutomationStepModel>();
        public List<JobRunningStepModel> runningSteps { get; set; } = new List<JobRunningStepModel>();

        // Pending Status
        public int pendingRowCount { get; set; } = 0;
        public DateTime pendingFirstDate { get; set; } = MMLibD.Constants.emptyDate;
        public DateTime pendingLastDate { get; set; } = MMLibD.Constants.emptyDate;
        public DateTime pendingNextDate { get; set; } = MMLibD.Constants.emptyDate;
        /// <summary>
        /// Defaults to a zero span, which is also what ScheduleForecaster returns when a workflow
        /// has no interval.
        /// </summary>
        public TimeSpan pendingInterval { get; set; } = Constants.zeroTimeSpan;

        // Running Status
        public bool jobStarted { get; set; } = false;
        public bool jobDispatched { get; set; } = false;
        public bool jobEnded { get; set; } = false;
        public bool jobFailed { get; set; } = false;
        public DateTime jobStartTime { get; set; } = MMLibD.Constants.emptyDate;
        public DateTime jobEndTime { get; set; } = MMLibD.Constants.emptyDate;
        public string jobMessage { get; set; } = "";
        public bool jobOverrunWarned { get; set; } = false;
        public bool jobOverrunTerminated { get; set; } = false;
        public bool viaLauncherInd { get; set; } = false;
        public bool viaWinServiceInd { get; set; } = false;
        public int AutomationJobLogId { get; set; } = -1;
    }

    public class JobRunningStepModel
    {
        public int taskId { get; set; } = -1;
        public DateTime stepStartTime { get; set; } = MMLibD.Constants.emptyDate;
        public DateTime stepEndTime { get; set; } = MMLibD.Constants.emptyDate;
        public bool stepFailed { get; set; } = false;
        public bool stepResponding { get; set; } = false;
        public bool stepHasExited { get; set; } = false;
        public string stepMessage { get; set; } = "";
        public uint stepExitCode { get; set; } = 0;
        public Process submitProcess { get; set; } = null;
        public ProcessStartInfo submitStartInfo { get; set; } = null;
        public int AutomationStepLogId { get; set; } = -1;
    }
}
