using System.Collections.Generic;

namespace BeldaTec
{
    /// <summary>
    ///  This class reads an exported job file and inserts it as a new job
    /// </summary>
    public class UserAutomationImport
    {
        /// <summary>
        /// Users see this text in place of lower-level messages whenever an insert fails.
        /// </summary>
        public string errorMessage = "The job workflow copy failed, contact your admin";

        /// <summary>
        /// This routine selects and reads an export file; the file is the one a restore reads
        /// </summary>
        /// <param name="ie">Returns the job read</param>
        /// <param name="message">Returns a user friendly message, empty when cancelled</param>
        /// <returns>True->successful selection and read, false->not</returns>
        public bool Read(
            ref UserAutomationImportExport ie,
            out string message)
        {
            return new UserAutomationRestore().Read(ref ie, out message);
        }

        /// <summary>
        /// This routine inserts the job as a new draft workflow with new ids for the workflow, its
        /// tasks and connections; connections, reports and notifications follow their tasks
        /// </summary>
        /// <param name="ie">Job to insert, its ids are replaced by the inserted ones</param>
        /// <param name="marker">Marker to be appended to the workflow name, when empty string do not append anything</param>
        /// <param name="workflowId">Returns the new workflow id, -1 when no workflow was inserted</param>
        /// <param name="message">Returns a user friendly message</param>
        /// <returns>True->successful insert, false->insert is not successful, message was returned</returns>
        public bool Insert(
            UserAutomationImportExport ie,
            string marker,
            out int workflowId,
            out string message)
        {
            workflowId = -1;
            ie.Workflow.WorkflowId = -1;
            if (marker != "")
                ie.Workflow.WorkflowName += " [" + marker + "]";
            // The copy stays off the schedule until it is built in the designer
            ie.Workflow.DraftInd = true;
            if (!new UserAutomationWorkflowReadWrite().Insert(ie.Workflow, ref workflowId, out message))
            {
                message = errorMessage;
                return false;
            }
            // Insert tasks, keeping the file's task id against the inserted one; the first task
            // of a duplicated id wins
            Dictionary<int, int> taskIds = new Dictionary<int, int>();
            foreach (UserAutomationTaskModel task in ie.TaskList)
            {
                int oldTaskId = task.TaskId, taskId = -1;
                task.WorkflowId = workflowId;
                if (!new UserAutomationTaskReadWrite().Insert(task, ref taskId, out message))
                {
                    message = errorMessage;
                    return false;
                }
                taskIds.TryAdd(oldTaskId, taskId);
            }
            // Ids that are no task of the file, such as -1, stay as they are
            int NewTaskId(int id) => taskIds.TryGetValue(id, out int newId) ? newId : id;
            foreach (UserAutomationConnectModel connect in ie.ConnectList)
            {
                int connectId = -1;
                connect.WorkflowId = workflowId;
                connect.TaskId = NewTaskId(connect.TaskId);
                connect.NextTaskId = NewTaskId(connect.NextTaskId);
                if (!new UserAutomationConnectReadWrite().Insert(connect, ref connectId, out message))
                {
                    message = errorMessage;
                    return false;
                }
            }
            foreach (UserAutomationReportModel report in ie.ReportList)
            {
                report.WorkflowId = workflowId;
                report.TaskId = NewTaskId(report.TaskId);
            }
            foreach (UserAutomationNotifyModel notify in ie.NotifyList)
            {
                notify.WorkflowId = workflowId;
                notify.TaskId = NewTaskId(notify.TaskId);
            }
            List<UserAutomationReportModel> reportModels = ie.ReportList;
            List<UserAutomationNotifyModel> notifyModels = ie.NotifyList;
            if (!new UserAutomationReportReadWrite().Insert(workflowId, ref reportModels, out message)
                || !new UserAutomationNotifyReadWrite().Insert(ref notifyModels, out message))
            {
                message = errorMessage;
                return false;
            }
            return true;
        }
    }
}
