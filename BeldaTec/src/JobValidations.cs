using MMLibD;
using MMLibM;
using System.Collections.Generic;

namespace BeldaTec
{
    ///<summary>
    /// This class does job integrity validations
    /// </summary>
    public class JobValidations
    {
        /// <summary>
        /// The name string is held for log locations; nothing in this class reads it.
        /// </summary>
        private string myClass = "JobValidations";

        ///<summary>
        /// This routine does the job validation
        /// </summary>
        ///<param name="workflowId">Workflow id</param>
        ///<param name="message">Returns user friendly message"</param>
        ///<returns>True->is valid, False->validation failed</returns>
        public bool Check(int workflowId, out string message)
        {
            // A true return always hands back an empty message.
            message = "";
            // Get the workflow connections
            List<JobConnectionLinkModel> connectionList = new List<JobConnectionLinkModel>();
            UserAutomationWorkflowReadWrite connectionReadWrite = new UserAutomationWorkflowReadWrite();
            if (!connectionReadWrite.ReadConnections(workflowId, ref connectionList))
            {
                message = "Job update failed";
                return false;
            }
            // Validate the start, or end connection
            foreach (JobConnectionLinkModel link in connectionList)
            {
                // A link passes when the side its task type needs is set: Start needs a following
                // task, End and Fail need a preceding one, and any other link needs both. A
                // negative id counts as unset, while zero is a real id.
                if (link.TaskType == "Start" && link.AfterTaskId >= 0)
                    continue;
                if (link.TaskType == "End" && link.BeforeTaskId >= 0)
                    continue;
                if (link.TaskType == "Fail" && link.BeforeTaskId >= 0)
                    continue;
                if (link.AfterTaskId >= 0 && link.BeforeTaskId >= 0)
                    continue;
                // The first failing link stops the scan, and an empty connection list passes.
                message = "The workflow changes thus far are saved, but the job is incomplete or the connections are broken";
                return false;
            }
            return true;
        }
    }
}
