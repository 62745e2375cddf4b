/******************************************************************************
* Filename: SubmissionEngine.cs
* 
* Description: This package watches the job schedule appears and launches jobs.
******************************************************************************/
using MMLibD;
using MMLibL;
using MMLibM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BeldaTec {

    /// <summary>
    /// Keeps the launcher and winService pending lists. DispatcherDriver starts due or
    /// file-triggered jobs, and ClockTimerDriver advances their steps. Log rows are kept both in
    /// the store and in the in-memory lists below.
    /// </summary>
    public class SubmissionEngine {

        private string myClass = "SubmissionEngine";
        private DateTime lastBuiltPending = MMLibD.Constants.emptyDate;
        private DateTime nextBuiltPending = MMLibD.Constants.emptyDate;

        /* other public properties */

        public bool retStatus = true;
        public string retMessage = "";

        /* properties from other backbone processes */

        private List<JobCompiledModel> launcherJobs = new List<JobCompiledModel>();
        /// <summary>
        /// processJobs holds one entry per run, from SubmitJob until DispatcherDriver removes it
        /// after it ends or fails. BuildLists does not clear it, so runs carry over a rebuild.
        /// </summary>
        private List<JobCompiledModel> winServiceJobs = new List<JobCompiledModel>();
        private List<JobCompiledModel> processJobs = new List<JobCompiledModel>();

        /// <summary>
        /// Holds non-schedule entries, marked by an empty RunDateTime, together with the scheduled
        /// runs read from the store.
        /// </summary>
        public List<SysAutomationPendingModel> launcherPending = new List<SysAutomationPendingModel>();
        public List<SysAutomationPendingModel> winServicePending = new List<SysAutomationPendingModel>();
        /// <summary>
        /// Job log entries are found by their run's job log id; step log entries by job log id
        /// and step log id.
        /// </summary>
        private List<SysAutomationJobLogModel> automationJobLog = new List<SysAutomationJobLogModel>();
        private List<SysAutomationStepLogModel> automationStepLog = new List<SysAutomationStepLogModel>();

        private List<RefSoundModel> soundList = new List<RefSoundModel>();

        ////////////////////////////////////////////////////////////////////////
        /// Class Constructor

        public SubmissionEngine() {
            // ExtendPending runs first so that the runs it writes to the store are included when
            // BuildLists reads the pending lists.
            ExtendPending();
            BuildLists();
        }

        ////////////////////////////////////////////////////////////////////////
        /// keep sufficient list of schedules

        public void ExtendPending() {

            string wrkMessage;

            retMessage = "";

            List<SysPendingSummaryModel> summary = new List<SysPendingSummaryModel>();
            // All checks for every job use this one UTC instant. A job is refilled when it has
            // fewer than pendingMinimumCount pending runs, or when its last pending run falls
            // before half of pendingDaysAhead from now. Example: with 14 days ahead, a last run 5
            // days out triggers a refill even if the count is met.
            DateTime testDateTime = DateTime.UtcNow;
            SysPendingReadWrite sysPen = new SysPendingReadWrite();

            if (!sysPen.Summary(ref summary)) {
            }

            // examine the summary for opportunities to extend a job schedule

            for (int ix = 0; ix < summary.Count; ix++) {

                // skip if the job is not triggered by a schedule
                if (summary[ix].TriggerBy != "schedule")
                    continue;

                // skip if the schedule is a one-time-and-day
                if (summary[ix].FrequencyKeyword == "onetime")
                    continue;

                // skip if the job is draft, completed, suspended or disabled
                if (summary[ix].DraftInd || summary[ix].CompletedInd || summary[ix].SuspendedInd || summary[ix].DisabledInd)
                    continue;

                // ignore this job if it has not yet started
                if (summary[ix].RunDateTime > testDateTime)
                    continue;

                // ignore if the schedule has ended
                if (summary[ix].EndDateTime != MMLibD.Constants.emptyDate && summary[ix].EndDateTime < testDateTime)
                    continue;

                // compute half of the days ahead to test
                DateTime halfAheadDay = testDateTime.AddDays(Preferences.pendingDaysAhead / 2);

                // ignore if the queue is still sufficient
                if (summary[ix].PendingCount >= Preferences.pendingMinimumCount && summary[ix].MaxRunDateTime >= halfAheadDay)
                    continue;

                // compute the first time to examine
                DateTime fromDateTime = summary[ix].MaxRunDateTime;
                // Forecasting starts at the later of the last pending run and now, so past times
                // are never proposed again. It ends pendingDaysAhead from now or at the schedule's
                // end, whichever is earlier.
                if (fromDateTime < testDateTime)
                    fromDateTime = testDateTime;

                // compute the last time to examine
                DateTime toDateTime = testDateTime.AddDays(Preferences.pendingDaysAhead);
                if (summary[ix].EndDateTime != MMLibD.Constants.emptyDate && toDateTime > summary[ix].EndDateTime) 
                    toDateTime = summary[ix].EndDateTime;

                // read the associated schedule
                List<UserAutomationWorkflowModel> workflow = new List<UserAutomationWorkflowModel>();
                UserAutomationWorkflowReadWrite autWork = new UserAutomationWorkflowReadWrite();

                if (!autWork.Read(summary[ix].WorkflowId, false, false, false, ref workflow)) {
                    retMessage = "An error was encountered; please see the error log";
                    continue;
                }

                // build a list of jobs to be inserted in the pending list
                List<DateTime> proposal = new List<DateTime>();
                ScheduleForecaster jobSchedule = new ScheduleForecaster();
                // Insert writes the proposed times to the store only. The in-memory pending lists
                // see them when BuildLists reads the store again.
                TimeSpan durationTime = jobSchedule.Forecast(workflow[0], testDateTime, fromDateTime, toDateTime, ref proposal, Preferences.pendingMinimumCount, 0);
                proposal.Remove(summary[ix].MaxRunDateTime);

                // insert the additional jobs to the pending list
                if (!sysPen.Insert(summary[ix].WorkflowId, proposal, out wrkMessage))
                    retMessage = wrkMessage;
            }

            lastBuiltPending = DateTime.Now;
            // This stamp is local time and is checked against DateTime.Now in DispatcherDriver.
            // That method calls ExtendPending again only after the stamp has passed and no job is
            // in progress, so refills from there happen at most once a day.
            nextBuiltPending = lastBuiltPending.AddDays(1);
        }

        //////////////////////////////////////////////////////////////////////////
        /// build list of launcher jobs

        public void BuildLists() {
            // build the lists and count errors

            retMessage = "";
            // Counts failures of the four reads. Any failure clears both pending lists, so the
            // dispatcher has nothing to start.
            int listErrors = 0;

            // clear out existing lists

            launcherJobs.Clear();
            winServiceJobs.Clear();

            launcherPending.Clear();
            winServicePending.Clear();

            // get the sound list

            SoundDBFunctions sdb = new SoundDBFunctions();
            sdb.Read(ref soundList);

            // examine the complete job schedule

            JobListCompiler jlc = new JobListCompiler();
            if (!jlc.Build(-1, false, true, false, ref launcherJobs))
                listErrors++;

            if (!jlc.Build(-1, false, false, true, ref winServiceJobs))
                listErrors++;

            // non-schedule pendings should be gathered next

            BuildNonSchedulePendingJobs(launcherJobs, ref launcherPending);
            BuildNonSchedulePendingJobs(winServiceJobs, ref winServicePending);

            // gather up the pending list

            SysPendingReadWrite sysPen = new SysPendingReadWrite();
            if (!sysPen.Read(-1, true, false, ref launcherPending))
                listErrors++;

            if (!sysPen.Read(-1, false, true, ref winServicePending))
                listErrors++;

            // report of number of records

            if (listErrors > 0) {
                launcherPending.Clear();
                winServicePending.Clear();
                retMessage = "An error was encountered; please see the error log";
                retStatus = false;
            } else if (launcherPending.Count == 0) {
                // An empty launcher list is reported as a failure even when the winService list
                // has entries. Non-schedule entries count toward the launcher total.
                launcherPending.Clear();
                winServicePending.Clear();
                retMessage = "Could not find any job schedule";
                retStatus = false;
            } else
                retStatus = true;

        }

        //////////////////////////////////////////////////////////////////////////
        /// build pendnings from non-schedule jobs

        private void BuildNonSchedulePendingJobs(List<JobCompiledModel> jobs, ref List<SysAutomationPendingModel> pendings) {
            // Adds one entry per active workflow not triggered by schedule. DispatcherDriver uses
            // its empty RunDateTime to send it to ReviewNonScheduledJob. TriggerByName stays unset
            // for a TriggerBy other than file, job or manual.
            for (int ix = 0; ix < jobs.Count; ix++) {
                if (jobs[ix].workflow.DraftInd || jobs[ix].workflow.CompletedInd || jobs[ix].workflow.SuspendedInd || jobs[ix].workflow.DisabledInd)
                    continue;
                if (jobs[ix].workflow.TriggerBy != "schedule") {
                    SysAutomationPendingModel wrk = new SysAutomationPendingModel();
                    if (jobs[ix].workflow.TriggerBy == "file")
                        wrk.TriggerByName = "File Arrival";
                    else if (jobs[ix].workflow.TriggerBy == "job")
                        wrk.TriggerByName = "Ending Job";
                    else if (jobs[ix].workflow.TriggerBy == "manual")
                        wrk.TriggerByName = "Manual or Job";
                    wrk.RunDateTime = MMLibD.Constants.emptyDate;
                    wrk.TimeOffset = jobs[ix].workflow.TimeOffset;
                    wrk.WorkflowId = jobs[ix].workflow.WorkflowId;
                    wrk.WorkflowName = jobs[ix].workflow.WorkflowName;
                    pendings.Add(wrk);
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////
        /// tell whether no jobs are being processed

        public bool IsRefreshReady() {
            // ready only when no job is being processed
            if (processJobs.Count == 0)
                return true;
            else
                return false;
        }

        //////////////////////////////////////////////////////////////////////////
        /// clock timer driver

        public bool ClockTimerDriver(out string message) {

            // Each tick looks only at the last running step of each dispatched run still in
            // progress. Such a run always has one. SubmitJob sets jobDispatched only after
            // SubmitNextStep, and the only path there that adds no running step marks the run
            // failed.
            message = "";
            // Becomes true when at least one run advanced to its next step on this tick; this is
            // the value returned.
            bool busyJobs = false;

            // iterate all processes jobs
            for (int jx = 0; jx < processJobs.Count; jx++) {

                // skip if the jobb is not running or is completed or aborted
                if (!processJobs[jx].jobDispatched || processJobs[jx].jobEnded || processJobs[jx].jobFailed)
                    continue;

                // identify latest step
                int stepIx = processJobs[jx].runningSteps.Count - 1;

                // kill a job if overrun kill flag is set and not otherwise ended
                if (processJobs[jx].workflow.OverrunTerminateAfter > Constants.zeroTimeSpan
                    && processJobs[jx].runningSteps[stepIx].submitProcess != null
                    && !processJobs[jx].jobFailed && !processJobs[jx].jobOverrunTerminated) {
                    
                    // Both limits count from jobStartTime, not from the current step's start.
                    // Example: a run started at 10:00 with a warning after 30 minutes and a kill
                    // after 60 minutes is warned on the first tick after 10:30 and killed on the
                    // first tick after 11:00.
                    DateTime checkTime = processJobs[jx].jobStartTime + processJobs[jx].workflow.OverrunTerminateAfter;
                    if (checkTime < DateTime.UtcNow) {

                        // Kill sets jobFailed and jobOverrunTerminated together, so the warning
                        // block below skips this run. The status check further down then records
                        // the step end and calls PerformJobFail once the killed process reports it
                        // has exited. The 300 ms pause gives it time to exit so this can happen on
                        // the same tick.
                        processJobs[jx].runningSteps[stepIx].submitProcess.Kill();
                        processJobs[jx].jobFailed = true;
                        processJobs[jx].jobOverrunTerminated = true;
                        processJobs[jx].jobMessage = "Overrun Job Terminated";
                        processJobs[jx].runningSteps[stepIx].stepMessage = "Overrun Job Terminated";

                        string overrunBody = "'" + processJobs[jx].workflow.WorkflowName + "' is overrun and is terminated";
                        SendDefaultMessage(jx, -1, "Overrun Job Terminated", overrunBody);

                        // brief delay for ending of the step
                        Thread.Sleep(300);
                    }
                }

                // warn about a job if overrun warning is set and not otherwise ended
                if (processJobs[jx].workflow.OverrunWarningAfter > Constants.zeroTimeSpan
                    && processJobs[jx].runningSteps[stepIx].submitProcess != null
                    && !processJobs[jx].jobFailed && !processJobs[jx].jobOverrunTerminated && !processJobs[jx].jobOverrunWarned) {

                    // jobOverrunWarned makes the warning go out once per run.
                    DateTime checkTime = processJobs[jx].jobStartTime + processJobs[jx].workflow.OverrunWarningAfter;
                    if (checkTime < DateTime.UtcNow) {

                        processJobs[jx].jobOverrunWarned = true;
                        processJobs[jx].jobMessage = "Overrun Job Warning";
                        processJobs[jx].runningSteps[stepIx].stepMessage = "Overrun Job Warning";

                        string overrunBody = "'" + processJobs[jx].workflow.WorkflowName + "' is overrun and requires attention";
                        SendDefaultMessage(jx, -1, "Overrun Job Warning", overrunBody);
                    }
                }

                // check update the status of current step if present
                if (processJobs[jx].runningSteps[stepIx].submitProcess != null) {

                    // refresh the flags from the process state
                    processJobs[jx].runningSteps[stepIx].submitProcess.Refresh();
                    // Refresh drops the Process object's cached state; without it, HasExited and
                    // Responding could report values from an earlier tick.
                    processJobs[jx].runningSteps[stepIx].stepHasExited = processJobs[jx].runningSteps[stepIx].submitProcess.HasExited;
                    // Responding is read only while the process runs, and ExitCode only after it
                    // has exited, since ExitCode throws on a live process. The code is cast to
                    // uint, so a negative exit code wraps: -1 becomes 4294967295, and that is the
                    // value Decision alternatives compare against.
                    if (!processJobs[jx].runningSteps[stepIx].stepHasExited)
                        processJobs[jx].runningSteps[stepIx].stepResponding = processJobs[jx].runningSteps[stepIx].submitProcess.Responding;
                    else
                        processJobs[jx].runningSteps[stepIx].stepExitCode = (uint)processJobs[jx].runningSteps[stepIx].submitProcess.ExitCode;
                }

                // A step with no process (Value, Decision, Notify, Report, Question, Pause, End or
                // Fail) counts as finished on the first tick after it was added. The chain
                // therefore moves one such step per tick.
                if (processJobs[jx].runningSteps[stepIx].submitProcess == null || processJobs[jx].runningSteps[stepIx].stepHasExited) {

                    // indicate end time for recently terminated step
                    processJobs[jx].runningSteps[stepIx].stepEndTime = DateTime.UtcNow;

                    // search for the log entry and update
                    int logIx;
                    // Step log rows are matched on both the job log id and the step log id. If
                    // none matches, the stored row is left as inserted.
                    for (logIx = 0; logIx < automationStepLog.Count; logIx++)
                        if (automationStepLog[logIx].AutomationJobLogId == processJobs[jx].AutomationJobLogId
                        && automationStepLog[logIx].AutomationStepLogId == processJobs[jx].runningSteps[stepIx].AutomationStepLogId)
                            break;
                    if (logIx < automationStepLog.Count) {
                        automationStepLog[logIx].EndTime = processJobs[jx].runningSteps[stepIx].stepEndTime;
                        automationStepLog[logIx].RespondingInd = processJobs[jx].runningSteps[stepIx].stepResponding;
                        automationStepLog[logIx].HasExitedInd = processJobs[jx].runningSteps[stepIx].stepHasExited;
                        automationStepLog[logIx].ExitCode = processJobs[jx].runningSteps[stepIx].stepExitCode;
                        automationStepLog[logIx].Message = processJobs[jx].runningSteps[stepIx].stepMessage;
                        SysAutomationStepLog sysLog = new SysAutomationStepLog();
                        if (!sysLog.Update(automationStepLog[logIx]))
                            message = "Logging of job submission failed";
                    }

                    // stepIx indexes runningSteps, which is what PerformJobFail expects as its run
                    // index.
                    if (processJobs[jx].jobFailed || processJobs[jx].jobOverrunTerminated) {

                        // handle the fail processing here
                        PerformJobFail(jx, stepIx);

                    } else {
                        // find the referred step
                        int stepsIx;
                        // A Decision step overwrites its running step's taskId with the chosen
                        // alternative's NextTaskId. After a Decision, this lookup lands on that
                        // target, and SubmitNextStep goes on to the step the target links to.
                        for (stepsIx = 0; stepsIx < processJobs[jx].stepsList.Count; stepsIx++)
                            if (processJobs[jx].stepsList[stepsIx].TaskId == processJobs[jx].runningSteps[stepIx].taskId)
                                break;

                        // report failure if the step was not found
                        if (stepsIx >= processJobs[jx].stepsList.Count) {
                            // SubmissionFailed marks the run ended and failed, so later ticks skip
                            // it and DispatcherDriver removes it.
                            SubmissionFailed("Completed step for the job is missing", jx);
                            continue;
                        }

                        // evaluate operation and see if any child steps are scheduled to submit
                        SubmitNextStep(jx, stepsIx);
                        busyJobs = true;
                    }

                }
            }

            // return terminating flag
            return busyJobs;
        }

        //////////////////////////////////////////////////////////////////////////
        /// dispatcher driver

        public int DispatcherDriver(out string message) {
            // setting up

            message = retMessage = "";

            // remove ended or failed process jobs
            for (int ix = processJobs.Count - 1; ix >= 0; ix--) {
                // The loop runs backwards so RemoveAt does not shift entries not yet visited. The
                // run's own job log entry is dropped with it.
                if (processJobs[ix].jobEnded || processJobs[ix].jobFailed) {
                    for (int jx = automationJobLog.Count - 1; jx >= 0; jx--)
                        if (automationJobLog[jx].AutomationJobLogId == processJobs[ix].AutomationJobLogId)
                            automationJobLog.RemoveAt(jx);
                    processJobs.RemoveAt(ix);
                }
            }

            // time to expose the schedule is now
            DateTime testDateTime = DateTime.UtcNow;

            // initialize list of pending jobs to be removed
            List<int> removeIx = new List<int>();

            // handle non-scheduled jobs and the scheduled jobs that are due
            int submittedCount = 0;
            // Non-scheduled entries are checked on every call; scheduled ones only once their UTC
            // RunDateTime has passed. Indices are collected in removeIx and removed after the
            // loop, so rx stays valid.
            for (int rx = 0; rx < launcherPending.Count; rx++) {

                // process non scheduled job
                if (launcherPending[rx].RunDateTime == MMLibD.Constants.emptyDate) {
                    ReviewNonScheduledJob(rx, ref submittedCount);
                    continue;
                }

                // skip this job if it has not yet started
                if (launcherPending[rx].RunDateTime > testDateTime)
                    continue;

                // process a scheduled job
                ReviewScheduledJob(rx, ref removeIx, ref submittedCount);
            }

            // remove the pending jobs
            for (int ix = removeIx.Count - 1; ix >= 0; ix--) {
                // ignore non-scheduled jobs
                if (launcherPending[removeIx[ix]].RunDateTime == MMLibD.Constants.emptyDate)
                    continue;

                // delete and remove the pending job
                SysPendingReadWrite sysPen = new SysPendingReadWrite();
                // removeIx is ascending, so walking it backwards keeps the remaining indices valid
                // after each RemoveAt. The store row is deleted before the in-memory entry.
                sysPen.Delete(launcherPending[removeIx[ix]].WorkflowId, launcherPending[removeIx[ix]].PendingId, out string wrkMessage);

                launcherPending.RemoveAt(removeIx[ix]);
            }

            // extend the pending list if important to do so
            if (IsRefreshReady() && nextBuiltPending < DateTime.Now)
                ExtendPending();

            message = retMessage;

            return submittedCount;
        }

        //////////////////////////////////////////////////////////////////////////
        /// Review non schedule job

        private void ReviewNonScheduledJob(int pendingIx, ref int submittedCount) {

            // forget about this pending job if it is already running and concurrent run is not allowed
            int processIx = IsJobAlreadyRunning(pendingIx);
            // Non-scheduled entries are never removed, so a blocked trigger is simply checked
            // again on the next call.
            if (processIx >= 0 && !processJobs[processIx].workflow.ConcurrentRunInd)
                return;

            // find the job data corresponding to this pending job
            int launcherIx = FindJobEntry(pendingIx);
            if (launcherIx < 0)
                return;

            // skip to run only for active file atrivals running on this launcher
            if (launcherJobs[launcherIx].workflow.DraftInd || launcherJobs[launcherIx].workflow.DisabledInd
                || launcherJobs[launcherIx].workflow.CompletedInd || launcherJobs[launcherIx].workflow.SuspendedInd
                || launcherJobs[launcherIx].workflow.TriggerBy != "file")
                return;

            // get all files accordingly to pattern, and return if there is none
            string[] allfiles;
            List<FileAttributesModel> fileList = new List<FileAttributesModel>();
            // Any I/O failure returns without starting the job and leaves the file for the next
            // call. Examples are a missing folder, a locked file, or an archive target that
            // already exists, which File.Move refuses. The file is removed or moved before
            // SubmitJob runs, so it is consumed even if the run then fails to start.
            try {
                // Only the file with the oldest last-write time is consumed per call. Three
                // waiting files therefore start three runs over at least three calls.
                allfiles = Directory.GetFiles(launcherJobs[launcherIx].workflow.TriggerFolder, launcherJobs[launcherIx].workflow.TriggerFile);
                if (allfiles.Length == 0)
                    return;

                // create a sortable file list
                foreach (string fileName in allfiles) {
                    FileAttributesModel wrk = new FileAttributesModel() {
                        FilePath = fileName,
                        FileName = Path.GetFileName(fileName),
                        FileDateTime = File.GetLastWriteTime(fileName)
                    };
                    fileList.Add(wrk);
                }
                fileList = fileList.OrderBy(s => s.FileDateTime).ToList<FileAttributesModel>();

                // delete or archive the earliest file
                if (launcherJobs[launcherIx].workflow.TriggerFileDeleteInd)
                    File.Delete(fileList[0].FilePath);
                else
                    File.Move(fileList[0].FilePath, launcherJobs[launcherIx].workflow.TriggerArchive + "\\" + fileList[0].FileName);

            } catch (Exception) {
                return;
            }

            // start up the next job
            SubmitJob(launcherIx);
            submittedCount++;
        }

        //////////////////////////////////////////////////////////////////////////
        /// Review scheduled job

        private void ReviewScheduledJob(int pendingIx, ref List<int> removeIx, ref int submittedCount) {

            // flag the job for removal if it is already running and concurrent run is not allowed
            int processIx = IsJobAlreadyRunning(pendingIx);
            // When the workflow is still running and concurrent runs are not allowed,
            // MissedIgnoreInd drops this due run. Otherwise the run stays in the list and is
            // retried on each call until the earlier run ends, then starts late.
            if (processIx >= 0 && !processJobs[processIx].workflow.ConcurrentRunInd) {
                if (processJobs[processIx].workflow.MissedIgnoreInd)
                    removeIx.Add(pendingIx);
                return;
            }

            // find the job data corresponding to this pending job
            int launcherIx = FindJobEntry(pendingIx);
            if (launcherIx < 0)
                return;

            // The run is marked for removal before submission, so it is consumed even if SubmitJob
            // fails to start the job.
            removeIx.Add(pendingIx);

            // start up the next job
            SubmitJob(launcherIx);
            submittedCount++;
        }

        //////////////////////////////////////////////////////////////////////////
        /// Submit new job to process jobs list

        private void SubmitJob(int launcherIx) {

            // append to the process job list
            JobCompiledModel wrkJob = new JobCompiledModel();
            // The workflow is cloned so that changes to the launcherJobs entry do not reach this
            // run. The step objects are the same ones; only the list holding them is new.
            wrkJob.workflow = (UserAutomationWorkflowModel)launcherJobs[launcherIx].workflow.Clone();
            foreach (UserAutomationStepModel step in launcherJobs[launcherIx].stepsList)
                wrkJob.stepsList.Add(step);
            wrkJob.jobStarted = true;
            wrkJob.jobStartTime = DateTime.UtcNow;
            wrkJob.viaLauncherInd = true;
            processJobs.Add(wrkJob);
            int jobIx = processJobs.Count - 1;

            // append to the dispatched job log
            SysAutomationJobLogModel dispatchedLog = new SysAutomationJobLogModel() {
                WorkflowId = processJobs[jobIx].workflow.WorkflowId,
                ViaLauncherInd = true,
                StartTime = DateTime.UtcNow,
            };
            // The job log row is inserted first because Insert fills AutomationJobLogId, which
            // every step log row of the run refers to.
            SysAutomationJobLog wrkSysLog = new SysAutomationJobLog();
            if (!wrkSysLog.Insert(ref dispatchedLog))
                retMessage = "Logging of job submission failed";
            automationJobLog.Add(dispatchedLog);
            processJobs[jobIx].AutomationJobLogId = dispatchedLog.AutomationJobLogId;

            // make starter step current and log it
            int stepIx;
            for (stepIx = 0; stepIx < processJobs[jobIx].stepsList.Count; stepIx++)
                if (processJobs[jobIx].stepsList[stepIx].TaskType == "Start")
                    break;
            // Without a Start step, the run is failed and jobDispatched is never set.
            // ClockTimerDriver then ignores it, and DispatcherDriver removes it.
            if (stepIx >= processJobs[jobIx].stepsList.Count) {
                SubmissionFailed("Starter step for the job is missing", jobIx);
                return;
            }

            // The Start step is logged as already finished and never becomes a running step; the
            // first running step is the one it links to.
            SysAutomationStepLogModel dispatchedStepLog = new SysAutomationStepLogModel() {
                AutomationJobLogId = processJobs[jobIx].AutomationJobLogId,
                WorkflowId = processJobs[jobIx].workflow.WorkflowId,
                TaskId = processJobs[jobIx].stepsList[stepIx].TaskId,
                StartTime = DateTime.UtcNow,
                EndTime = DateTime.UtcNow,
            };
            SysAutomationStepLog wrkSysStepLog = new SysAutomationStepLog();
            if (!wrkSysStepLog.Insert(ref dispatchedStepLog))
                retMessage = "Logging of job submission failed";
            automationStepLog.Add(dispatchedStepLog);

            // submit the next starter step, which recursively submits the next and the remaining steps
            SubmitNextStep(jobIx, stepIx);

            // indicate dispatched and running
            processJobs[jobIx].jobDispatched = true;

        }

        //////////////////////////////////////////////////////////////////////////
        /// service routines

        private int IsJobAlreadyRunning(int runIx) {
            // Returns the first processJobs entry for the pending entry's workflow, or -1. Ended
            // and failed runs are removed at the top of DispatcherDriver, so a match during its
            // review is a run still in progress.
            int ix;
            for (ix = 0; ix < processJobs.Count; ix++)
                if (processJobs[ix].workflow.WorkflowId == launcherPending[runIx].WorkflowId)
                    break;
            if (ix < processJobs.Count)
                return ix;
            else
                return -1;
        }

        /// <summary>
        /// When the workflow is not in launcherJobs, this logs without failing any run and returns
        /// -1. The pending entry is then kept and tried again on the next call.
        /// </summary>
        private int FindJobEntry(int runIx) {
            int ix;
            for (ix = 0; ix < launcherJobs.Count; ix++)
                if (launcherJobs[ix].workflow.WorkflowId == launcherPending[runIx].WorkflowId)
                    break;
            if (ix < launcherJobs.Count)
                return ix;
            else {
                SubmissionFailed("Job details were not found");
                return -1;
            }
        }

        //////////////////////////////////////////////////////////////////////////
        /// Submit next next step of either background job or foreground job

        private bool SubmitNextStep(int processIx, int lastIx) {

            // find the next last step according to links
            int nextIx;
            // Steps are linked by NextTaskId. Decision alternatives may share one TaskId, so this
            // finds the first of them; PerformDecisionValue picks the one that applies.
            for (nextIx = 0; nextIx < processJobs[processIx].stepsList.Count; nextIx++)
                if (processJobs[processIx].stepsList[nextIx].TaskId == processJobs[processIx].stepsList[lastIx].NextTaskId)
                    break;
            if (nextIx >= processJobs[processIx].stepsList.Count) {
                SubmissionFailed("Job next step is missing", processIx);
                return false;
            }

            // append to the dispatched step log
            SysAutomationStepLogModel dispatchedStepLog = new SysAutomationStepLogModel() {
                AutomationJobLogId = processJobs[processIx].AutomationJobLogId,
                WorkflowId = processJobs[processIx].workflow.WorkflowId,
                TaskId = processJobs[processIx].stepsList[nextIx].TaskId,
                StartTime = DateTime.UtcNow,
            };
            SysAutomationStepLog wrkSysLog = new SysAutomationStepLog();
            if (!wrkSysLog.Insert(ref dispatchedStepLog))
                retMessage = "Logging of job submission failed";
            automationStepLog.Add(dispatchedStepLog);

            // append a running step
            JobRunningStepModel wrkRunningStep = new JobRunningStepModel() {
                taskId = processJobs[processIx].stepsList[nextIx].TaskId,
                stepStartTime = DateTime.UtcNow,
                AutomationStepLogId = dispatchedStepLog.AutomationStepLogId,
            };
            // Every submitted step gets a running step, including steps with nothing to run.
            processJobs[processIx].runningSteps.Add(wrkRunningStep);
            int runIx = processJobs[processIx].runningSteps.Count() - 1;

            // perform the operation
            switch (processJobs[processIx].stepsList[nextIx].TaskType) {

            case "Start":
                break;

            case "Process":
                if (!PerformProcessSubmit(processIx, nextIx, runIx))
                    return false;
                break;

            // Decision is given lastIx, the step that linked here, because its alternatives are
            // found through that step's NextTaskId.
            case "Decision":
                if (!PerformDecisionValue(processIx, lastIx, runIx))
                    return false;
                break;

            case "Value":
                break;

            case "Notify":
                if (!PerformNotify(processIx, nextIx, runIx))
                    return false;
                break;

            case "Report":
                if (!PerformReport(processIx, nextIx, runIx))
                    return false;
                break;

            case "Question":
                break;

            case "Pause":
                break;

            case "End":
                if (!PerformJobEnd(processIx, runIx))
                    return false;
                break;

            // The notice goes to the Start step's contacts with a fixed subject and body.
            case "Fail":
                string failBody = "'" + processJobs[processIx].workflow.WorkflowName + "' has failed and requires attention";
                SendDefaultMessage(processIx, -1, "Failed Job Terminated", failBody);
                if (!PerformJobFail(processIx, runIx))
                    return false;
                break;
            }

            // mark the workflow completed if it runs once or its schedule has ended
            if (processJobs[processIx].workflow.FrequencyKeyword == "onetime"
                || (processJobs[processIx].workflow.EndDateTime != MMLibD.Constants.emptyDate && processJobs[processIx].workflow.EndDateTime <= DateTime.UtcNow)) {
                // This check runs after every submitted step, not only the last. A one-time
                // workflow is therefore marked complete at its first step, and Complete is called
                // again for each later step.
                UserAutomationWorkflowReadWrite autWork = new UserAutomationWorkflowReadWrite();
                if (!autWork.Complete(processJobs[processIx].workflow.WorkflowId))
                    retMessage = "Logging of job submission failed";
            }

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// resolve invocation of a process


        private bool PerformProcessSubmit(int processIx, int stepIx, int runIx) {

            // create a command line
            string cmdLine = "";
            // Example: folder "Jobs" and exec "run.bat" give "Jobs\run.bat". A blank folder leaves
            // the exec name as it is.
            if (processJobs[processIx].stepsList[stepIx].CommandFolder.Trim() != "")
                cmdLine = processJobs[processIx].stepsList[stepIx].CommandFolder.Trim() + "\\";
            cmdLine += processJobs[processIx].stepsList[stepIx].CommandExec.Trim();

            // fail if command is not present
            if (cmdLine == "") {
                SubmissionFailed("Command line for job submission is blank", processIx, runIx);
                return false;
            }

            // non blank parameters are passed along
            string parmString = processJobs[processIx].stepsList[stepIx].CommandParameters.Trim();

            try {
                processJobs[processIx].runningSteps[runIx].submitStartInfo = new System.Diagnostics.ProcessStartInfo(cmdLine) {
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                    Arguments = parmString
                };
                // Process.Start can return null when no new process is started. ClockTimerDriver
                // treats a null submitProcess as a finished step.
                processJobs[processIx].runningSteps[runIx].submitProcess = System.Diagnostics.Process.Start(processJobs[processIx].runningSteps[runIx].submitStartInfo);
            } catch (Exception ex) {
                // The failure is carried by the job and step flags; the method still returns true.
                SubmissionFailed(ex.Message, processIx, runIx);
            }

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// set up a decision step with the exit value from the last decision

        private bool PerformDecisionValue(int processIx, int lastIx, int runIx) {

            // obtain and copy the value from the last job process
            int lastRunIx = runIx - 1;
            // The value is the exit code of the previous running step. It is copied here so the
            // Decision's own step log records it.
            uint decisionValue = processJobs[processIx].runningSteps[lastRunIx].stepExitCode;
            processJobs[processIx].runningSteps[runIx].stepExitCode = decisionValue;

            // find the alternatives that fits the value
            int altIx;
            // Entries are scanned in list order and the first match wins, so an Other alternative
            // listed before a specific one catches every value. ExitCode is the alternative's
            // threshold: LE matches when value <= ExitCode, LT when value < ExitCode, GE when
            // value >= ExitCode, and GT when value > ExitCode. Example: a value of 3 matches LT 5
            // and GE 2 but not EQ 0.
            for (altIx = 0; altIx < processJobs[processIx].stepsList.Count; altIx++) {
                if (processJobs[processIx].stepsList[altIx].TaskId == processJobs[processIx].stepsList[lastIx].NextTaskId
                && processJobs[processIx].stepsList[altIx].TaskType == "Decision"
                && processJobs[processIx].stepsList[altIx].Criteria == "Other")
                    break;
                if (processJobs[processIx].stepsList[altIx].TaskId == processJobs[processIx].stepsList[lastIx].NextTaskId
                && processJobs[processIx].stepsList[altIx].TaskType == "Decision"
                && processJobs[processIx].stepsList[altIx].ExitCode == decisionValue
                && processJobs[processIx].stepsList[altIx].Criteria == "EQ")
                    break;
                if (processJobs[processIx].stepsList[altIx].TaskId == processJobs[processIx].stepsList[lastIx].NextTaskId
                && processJobs[processIx].stepsList[altIx].TaskType == "Decision"
                && processJobs[processIx].stepsList[altIx].ExitCode >= decisionValue
                && processJobs[processIx].stepsList[altIx].Criteria == "LE")
                    break;
                if (processJobs[processIx].stepsList[altIx].TaskId == processJobs[processIx].stepsList[lastIx].NextTaskId
                && processJobs[processIx].stepsList[altIx].TaskType == "Decision"
                && processJobs[processIx].stepsList[altIx].ExitCode > decisionValue
                && processJobs[processIx].stepsList[altIx].Criteria == "LT")
                    break;
                if (processJobs[processIx].stepsList[altIx].TaskId == processJobs[processIx].stepsList[lastIx].NextTaskId
                && processJobs[processIx].stepsList[altIx].TaskType == "Decision"
                && processJobs[processIx].stepsList[altIx].ExitCode <= decisionValue
                && processJobs[processIx].stepsList[altIx].Criteria == "GE")
                    break;
                if (processJobs[processIx].stepsList[altIx].TaskId == processJobs[processIx].stepsList[lastIx].NextTaskId
                && processJobs[processIx].stepsList[altIx].TaskType == "Decision"
                && processJobs[processIx].stepsList[altIx].ExitCode < decisionValue
                && processJobs[processIx].stepsList[altIx].Criteria == "GT")
                    break;

            }

            // report an error if the alternative is not found
            if (altIx >= processJobs[processIx].stepsList.Count) {
                SubmissionFailed("Value for the exit code is missing", processIx);
                return false;
            }

            // indiate that the next step to submit is the alternative
            processJobs[processIx].runningSteps[runIx].taskId = processJobs[processIx].stepsList[altIx].NextTaskId;

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// resolve sound and messaging operation for a process

        private bool PerformNotify(int processIx, int stepIx, int runIx) {

            // play the designated sound
            if (processJobs[processIx].stepsList[stepIx].NotifyBySoundInd) {
                // No sound plays when SoundId matches no entry in soundList.
                for (int sx = 0; sx < soundList.Count; sx++)
                    if (soundList[sx].SoundId == processJobs[processIx].stepsList[stepIx].SoundId) {
                        SoundSongs.Play(soundList[sx].SoundKeyword);
                        break;
                    }
            }

            // return now if no notifications
            if (!processJobs[processIx].stepsList[stepIx].NotifyByTextInd && !processJobs[processIx].stepsList[stepIx].NotifyByEmailInd)
                return true;

            // default contact message
            if (processJobs[processIx].stepsList[stepIx].UseDefaultContactsInd) {
                // Contacts, channels and sound then come from the Start step, so its sound may
                // play after this step's own. This step's text and e-mail flags only decide
                // whether anything is sent.
                SendDefaultMessage(processIx, stepIx);
                return true;
            }

            // inner contact message
            SendStepMessage(processIx, stepIx);

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// resolve reporting operation for a process

        private bool PerformReport(int processIx, int stepIx, int runIx) {

            // return if no files
            if (processJobs[processIx].stepsList[stepIx].ReportFiles.Count == 0)
                return true;

            // default contact attachments
            if (processJobs[processIx].stepsList[stepIx].UseDefaultContactsInd) {
                // Uses the Start step's contacts but this step's ReportFiles. Its subject and body
                // fall back to the Start step's when blank.
                SendDefaultAttachment(processIx, stepIx);
                return true;
            }

            // inner contact attachments
            SendStepAttachment(processIx, stepIx);

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// indicate end time for successfully ended job and step

        private bool PerformJobEnd(int processIx, int runIx) {
            // terminate the job normally

            processJobs[processIx].runningSteps[runIx].stepEndTime = DateTime.UtcNow;
            processJobs[processIx].jobEndTime = DateTime.UtcNow;
            processJobs[processIx].jobEnded = true;

            // The run's own job log entry is updated and saved. JobClosedInd is set only on a
            // normal end.
            for (int ix = 0; ix < automationJobLog.Count; ix++)
                if (automationJobLog[ix].AutomationJobLogId == processJobs[processIx].AutomationJobLogId) {
                    automationJobLog[ix].EndTime = processJobs[processIx].jobEndTime;
                    automationJobLog[ix].JobEndedInd = true;
                    automationJobLog[ix].JobClosedInd = true;
                    automationJobLog[ix].Message = processJobs[processIx].jobMessage;
                    SysAutomationJobLog lgUpdate = new SysAutomationJobLog();
                    lgUpdate.Update(automationJobLog[ix]);
                }

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// indicate end time for a failed job and step

        private bool PerformJobFail(int processIx, int runIx) {
            // fail the job and flag that it ended

            processJobs[processIx].runningSteps[runIx].stepEndTime = DateTime.UtcNow;
            // jobEnded is not set here; DispatcherDriver removes the run on jobFailed alone.
            processJobs[processIx].jobEndTime = DateTime.UtcNow;
            processJobs[processIx].jobFailed = true;

            for (int ix = 0; ix < automationJobLog.Count; ix++)
                if (automationJobLog[ix].AutomationJobLogId == processJobs[processIx].AutomationJobLogId) {
                    automationJobLog[ix].EndTime = processJobs[processIx].jobEndTime;
                    automationJobLog[ix].JobFailedInd = true;
                    automationJobLog[ix].Message = processJobs[processIx].jobMessage;
                    SysAutomationJobLog lgUpdate = new SysAutomationJobLog();
                    lgUpdate.Update(automationJobLog[ix]);
                }

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// perform a submission failure

        private void SubmissionFailed(string message, int processIx = -1, int runIx = -1) {
            // log and give failure message
            LogMessageModel wrkMssg = new LogMessageModel() {
                Location = myClass,
                Message = message,
                SilentInd = false
            };
            LogMessage.Log(wrkMssg);
            retMessage = "Submission of a job failed";

            // Without a job index, as when called from FindJobEntry, the failure is only logged
            // and no run is flagged.
            if (processIx < 0)
                return;

            // flag the job as having failed
            processJobs[processIx].jobMessage = message;
            // Both jobEnded and jobFailed are set, so ClockTimerDriver skips the run and
            // DispatcherDriver removes it.
            processJobs[processIx].jobEnded = true;
            processJobs[processIx].jobFailed = true;
            processJobs[processIx].jobEndTime = DateTime.UtcNow;

            // update the log to indicate the job failed
            for (int ix = 0; ix < automationJobLog.Count; ix++)
                if (automationJobLog[ix].AutomationJobLogId == processJobs[processIx].AutomationJobLogId) {
                    automationJobLog[ix].EndTime = processJobs[processIx].jobEndTime;
                    automationJobLog[ix].JobFailedInd = true;
                    automationJobLog[ix].Message = message;
                    SysAutomationJobLog lgUpdate = new SysAutomationJobLog();
                    lgUpdate.Update(automationJobLog[ix]);
                }

            if (runIx < 0)
                return;

            // flag the job as having failed
            processJobs[processIx].runningSteps[runIx].stepMessage = message;
            processJobs[processIx].runningSteps[runIx].stepFailed = true;
            processJobs[processIx].runningSteps[runIx].stepEndTime = DateTime.UtcNow;

        }

        //////////////////////////////////////////////////////////////////////////
        /// submit session messages using defaults
        /// stepIx < 0: not originated by a step (e.g. failure message)
        /// stepIx >= 0: originated by a step using the default contacts

        private bool SendDefaultMessage(int processIx, int stepIx, string subject = "", string body = "") {

            // find the starter step to identify the default contact list
            int defaultIx;
            for (defaultIx = 0; defaultIx < processJobs[processIx].stepsList.Count; defaultIx++)
                if (processJobs[processIx].stepsList[defaultIx].TaskType == "Start")
                    break;
            if (defaultIx >= processJobs[processIx].stepsList.Count) {
                SubmissionFailed("Starter step for the job is missing", processIx);
                return false;
            }

            // substitute subject and body from the step if they are blank in the parameters
            if (subject == "")
                if (stepIx >= 0 && processJobs[processIx].stepsList[stepIx].MessageSubject == "")
                    subject = processJobs[processIx].stepsList[defaultIx].MessageSubject;
                else
                    subject = processJobs[processIx].stepsList[stepIx].MessageSubject;
            // Callers that pass stepIx -1 always supply both subject and body. A blank step
            // subject or body falls back to the Start step's; for example, a Notify step with no
            // body sends the Start step's body.
            if (body == "")
                if (stepIx >= 0 && processJobs[processIx].stepsList[stepIx].MessageBody == "")
                    body = processJobs[processIx].stepsList[defaultIx].MessageBody;
                else
                    body = processJobs[processIx].stepsList[stepIx].MessageBody;

            // play the designated sound
            if (processJobs[processIx].stepsList[defaultIx].NotifyBySoundInd) {
                for (int sx = 0; sx < soundList.Count; sx++)
                    if (soundList[sx].SoundId == processJobs[processIx].stepsList[defaultIx].SoundId) {
                        SoundSongs.Play(soundList[sx].SoundKeyword);
                        break;
                    }
            }

            // get the list of contacts to notify
            List<UserAutomationContactDisplay> defaultList = new List<UserAutomationContactDisplay>();
            UserAutomationContactReadWrite dboContact = new UserAutomationContactReadWrite();
            dboContact.ReadInner(processJobs[processIx].workflow.WorkflowId, processJobs[processIx].stepsList[defaultIx].TaskId, ref defaultList);

            // blank any list member unless notify setting is true
            List<string> textList = new List<string>();
            List<string> mailList = new List<string>();
            foreach (UserAutomationContactDisplay contact in defaultList) {
                // A text goes out as an e-mail to the massaged phone number at the contact's
                // TextDomain. Contacts missing either part get no text.
                if (contact.MobilePhone != ""
                        && contact.TextDomain != "")
                        textList.Add(Stringing.MassagePhoneNumber(contact.MobilePhone) + "@" + contact.TextDomain);
                if (contact.EmailAddress != "")
                        mailList.Add(contact.EmailAddress);
            }

            // launch the messaging through SendMail
            // console text message does not accept subject and uses empty attachment
            string alertMessage;
            SendEmail mssg = new SendEmail();
            // Whether text and e-mail are sent follows the Start step's flags, not the calling
            // step's.
            if (processJobs[processIx].stepsList[defaultIx].NotifyByTextInd)
                mssg.SendMail(textList, "", body, out alertMessage, false);
            if (processJobs[processIx].stepsList[defaultIx].NotifyByEmailInd)
                mssg.SendMail(mailList, subject, body, out alertMessage, false);

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// submit session attachments using defaults

        private bool SendDefaultAttachment(int processIx, int stepIx, string subject = "", string body = "") {

            // find the starter step to identify the default contact list
            int defaultIx;
            for (defaultIx = 0; defaultIx < processJobs[processIx].stepsList.Count; defaultIx++)
                if (processJobs[processIx].stepsList[defaultIx].TaskType == "Start")
                    break;
            if (defaultIx >= processJobs[processIx].stepsList.Count) {
                SubmissionFailed("Starter step for the job is missing", processIx);
                return false;
            }

            // substitute subject and body from the step if they are blank in the parameters
            if (subject == "")
                if (stepIx >= 0 && processJobs[processIx].stepsList[stepIx].MessageSubject == "")
                    subject = processJobs[processIx].stepsList[defaultIx].MessageSubject;
                else
                    subject = processJobs[processIx].stepsList[stepIx].MessageSubject;
            if (body == "")
                if (stepIx >= 0 && processJobs[processIx].stepsList[stepIx].MessageBody == "")
                    body = processJobs[processIx].stepsList[defaultIx].MessageBody;
                else
                    body = processJobs[processIx].stepsList[stepIx].MessageBody;

            // get the list of contacts to notify
            List<UserAutomationContactDisplay> defaultList = new List<UserAutomationContactDisplay>();
            UserAutomationContactReadWrite dboContact = new UserAutomationContactReadWrite();
            dboContact.ReadInner(processJobs[processIx].workflow.WorkflowId, processJobs[processIx].stepsList[defaultIx].TaskId, ref defaultList);

            // any emal address will do
            List<string> mailList = new List<string>();
            foreach (UserAutomationContactDisplay contact in defaultList) {
                if (contact.EmailAddress != "")
                    mailList.Add(contact.EmailAddress);
            }

            // exit if the contact list is empty
            if (mailList.Count == 0)
                return true;

            // select existing files to attach
            List<string> attachments = new List<string>();
            // Blank or missing paths are dropped, and the mail still goes out when none remain.
            foreach (string fileName in processJobs[processIx].stepsList[stepIx].ReportFiles)
                if (fileName != "" && File.Exists(fileName))
                    attachments.Add(fileName);

            // launch the messaging through SendMail
            SendEmail mssg = new SendEmail();
            mssg.SendMail(mailList, attachments, subject, body, out string alertMessage, false);

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// send a message using inner target

        private bool SendStepMessage(int processIx, int stepIx) {

            // get the list of contacts to notify
            List<UserAutomationContactDisplay> innerList = new List<UserAutomationContactDisplay>();
            UserAutomationContactReadWrite dboContact = new UserAutomationContactReadWrite();
            // Uses this step's own contacts, subject and body, with no fallback to the Start step.
            dboContact.ReadInner(processJobs[processIx].workflow.WorkflowId, processJobs[processIx].stepsList[stepIx].TaskId, ref innerList);

            // include the contact method identified
            // select based on flag setting
            List<string> textList = new List<string>();
            List<string> mailList = new List<string>();
            foreach (UserAutomationContactDisplay contact in innerList) {
                if (contact.MobilePhone != ""
                        && contact.TextDomain != "")
                    textList.Add(Stringing.MassagePhoneNumber(contact.MobilePhone) + "@" + contact.TextDomain);
                if (contact.EmailAddress != "")
                    mailList.Add(contact.EmailAddress);
            }

            // launch the messaging through SendMail
            // console text message does not accept subject and uses empty attachment
            string alertMessage;
            SendEmail mssg = new SendEmail();
            if (processJobs[processIx].stepsList[stepIx].NotifyByTextInd)
                mssg.SendMail(textList, "", processJobs[processIx].stepsList[stepIx].MessageBody, out alertMessage, false);
            if (processJobs[processIx].stepsList[stepIx].NotifyByEmailInd)
                mssg.SendMail(mailList, processJobs[processIx].stepsList[stepIx].MessageSubject, processJobs[processIx].stepsList[stepIx].MessageBody, out alertMessage, false);

            return true;
        }

        //////////////////////////////////////////////////////////////////////////
        /// send a message with attachments using inner contact list

        private bool SendStepAttachment(int processIx, int stepIx) {

            // get the list of contacts to notify
            List<UserAutomationContactDisplay> innerList = new List<UserAutomationContactDisplay>();
            UserAutomationContactReadWrite dboContact = new UserAutomationContactReadWrite();
            dboContact.ReadInner(processJobs[processIx].workflow.WorkflowId, processJobs[processIx].stepsList[stepIx].TaskId, ref innerList);

            // any emal address will do
            List<string> mailList = new List<string>();
            foreach (UserAutomationContactDisplay contact in innerList) {
                if (contact.EmailAddress != "")
                    mailList.Add(contact.EmailAddress);
            }

            // exit if the contact list is empty
            if (mailList.Count == 0)
                return true;

            // select existing files to attach
            List<string> attachments = new List<string>();
            foreach (string fileName in processJobs[processIx].stepsList[stepIx].ReportFiles)
                if (fileName != "" && File.Exists(fileName))
                    attachments.Add(fileName);

            // launch the messaging through SendMail
            SendEmail mssg = new SendEmail();
            mssg.SendMail(mailList, attachments, processJobs[processIx].stepsList[stepIx].MessageSubject, processJobs[processIx].stepsList[stepIx].MessageBody, out string alertMessage, false);

            return true;
        }
    }
}
