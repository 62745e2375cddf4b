using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;

namespace BeldaTec
{
    ///<summary>
    /// This class builds a list of jobs
    /// </summary>
    public class JobListCompiler
    {
        private string myClass = "JobListCompiler";

        ///<summary>
        /// This routine builds the list
        /// </summary>
        ///<param name="workflowId">Workflow id</param>
        ///<param name="activeOnly">True->active jobs, false->all jobs</param>
        ///<param name="viaLauncher">True->restrict to the jobs within the desktop job launcher, false->outside the launcher</param>
        ///<param name="viaWinService">True->restrict to the jobs within the windows services job launcher, false->outside the launcher</param>
        ///<param name="jobCompiled">Job list</param>
        ///<returns>True->valid, false->read error</returns>
        public bool Build(int workflowId, bool activeOnly, bool viaLauncher, bool viaWinService, ref List<JobCompiledModel> jobCompiled)
        {
            // Clear the job list
            jobCompiled.Clear();
            // Get the pending stats
            List<SysPendingAnalyisModel> pendingAnalyses = new List<SysPendingAnalyisModel>();
            SysPendingReadWrite pendingReadWrite = new SysPendingReadWrite();
            // jobCompiled is already cleared, so a failed read here or below leaves the caller
            // with an empty or partial list. Pending stats are read once for all jobs with -1 and
            // matched by workflow id in the loop.
            if (!pendingReadWrite.Analyze(-1, ref pendingAnalyses))
                return false;
            // Get the job list
            ScheduleForecaster forecaster = new ScheduleForecaster();
            List<DateTime> dateList = new List<DateTime>();
            List<UserAutomationWorkflowModel> workflowList = new List<UserAutomationWorkflowModel>();
            UserAutomationWorkflowReadWrite workflowReadWrite = new UserAutomationWorkflowReadWrite();
            if (!workflowReadWrite.Read(workflowId, activeOnly, viaLauncher, viaWinService, ref workflowList))
                return false;
            // Iterate through the jobs
            foreach (UserAutomationWorkflowModel workflow in workflowList)
            {
                // Merge the job and the pending analysis, and compute next job date
                JobCompiledModel jobCompile = new JobCompiledModel();
                jobCompile.workflow = (UserAutomationWorkflowModel)workflow.Clone();
                // A job with no pending row keeps the model's default pending fields. If several
                // rows share its id, the last one wins.
                for (int index=0; index< pendingAnalyses.Count; index++)
                    if(pendingAnalyses[index].WorkflowId == workflow.WorkflowId)
                    {
                        jobCompile.pendingRowCount = pendingAnalyses[index].PendingCount;
                        jobCompile.pendingFirstDate = pendingAnalyses[index].MinRunDateTime;
                        jobCompile.pendingLastDate = pendingAnalyses[index].MaxRunDateTime;
                        // The forecast is anchored at the latest pending run rather than at now,
                        // and only dateList[0] is used as the next date.
                        jobCompile.pendingInterval = forecaster.Forecast(
                            workflow, DateTime.UtcNow, pendingAnalyses[index].MaxRunDateTime, MMLibD.Constants.ultimateDate,
                            ref dateList, 1, 1);
                        // An empty forecast leaves pendingNextDate at its default.
                        if (dateList.Count > 0)
                            jobCompile.pendingNextDate = dateList[0];
                    }
                // Save the compiled job
                jobCompiled.Add(jobCompile);
            }
            // Read the steps for each job
            List<UserAutomationStepModel> stepList = new List<UserAutomationStepModel>();
            UserAutomationTaskReadWrite taskReadWrite = new UserAutomationTaskReadWrite();
            // Steps are read in a second pass, after every job is compiled. Any failed read
            // returns false with only earlier jobs holding their steps.
            for (int index = 0; index < jobCompiled.Count; index++)
            {
                // stepList is reused across jobs, so it is cleared before each read. Its steps are
                // copied into the job's own stepsList rather than sharing the list.
                stepList.Clear();
                if (!taskReadWrite.ReadSteps(jobCompiled[index].workflow.WorkflowId, ref stepList))
                    return false;
                foreach (UserAutomationStepModel step in stepList)
                    jobCompiled[index].stepsList.Add(step);
            }
            // Done, valid
            return true;
        }
    }
}
