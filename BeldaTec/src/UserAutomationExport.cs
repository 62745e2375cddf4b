using MMLibD;
using MMLibM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace BeldaTec
{
    /// <summary>
    /// This class extracts a job into a file in the format UserAutomationRestore and
    /// UserAutomationImport read, and saves it where the user says
    /// </summary>
    public class UserAutomationExport
    {
        private string myClass = "UserAutomationExport";

        /// <summary>
        /// This routine reads a workflow with its tasks, connections, reports and notifications
        /// </summary>
        /// <param name="workflowId">Workflow id</param>
        /// <param name="filename">Returns the work file holding the extract</param>
        /// <param name="ie">Returns the extracted job</param>
        /// <param name="message">Returns a user friendly message</param>
        /// <returns>True->extracted, false->not, message was returned</returns>
        public bool Extract(
            int workflowId,
            out string filename,
            out UserAutomationImportExport ie,
            out string message)
        {
            filename = "";
            message = "The job workflow export failed, contact your admin";
            ie = new UserAutomationImportExport();
            List<UserAutomationWorkflowModel> workflows = new List<UserAutomationWorkflowModel>();
            List<UserAutomationTaskModel> tasks = ie.TaskList;
            List<UserAutomationConnectModel> connects = ie.ConnectList;
            List<UserAutomationReportModel> reports = ie.ReportList;
            List<UserAutomationNotifyModel> notifies = ie.NotifyList;
            // Each read logs its own error; a workflow that is not found fails too.
            if (!new UserAutomationWorkflowReadWrite().Read(workflowId, false, false, false, ref workflows)
                || workflows.Count == 0
                || !new UserAutomationTaskReadWrite().ReadTasks(workflowId, -1, ref tasks)
                || !new UserAutomationConnectReadWrite().Read(workflowId, ref connects)
                || !new UserAutomationReportReadWrite().Read(workflowId, ref reports)
                || !new UserAutomationNotifyReadWrite().Read(workflowId, ref notifies))
                return false;
            ie.Workflow = workflows[0];
            // The extract is written to a work file, which Save moves to the user's choice
            try
            {
                filename = Path.Combine(Path.GetTempPath(), "RenteTor-" + workflowId + "-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(filename, JsonConvert.SerializeObject(ie, Formatting.Indented));
            }
            catch (Exception e)
            {
                LogMessageModel logMessage = new LogMessageModel();
                logMessage.Location = myClass;
                logMessage.Message = e.Message;
                logMessage.SilentInd = false;
                LogMessage.Log(logMessage);
                return false;
            }
            message = "";
            return true;
        }

        /// <summary>
        /// This routine prompts for the export file and moves the extract there
        /// </summary>
        /// <param name="filename">Work file from Extract</param>
        /// <param name="exportName">Proposed file name, without extension</param>
        /// <param name="message">Returns a user friendly message, empty when cancelled</param>
        public void Save(
            string filename,
            string exportName,
            out string message)
        {
            message = "";
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Save Json File";
            dialog.Filter = "Json|*.json|All files (*.*)|*.*";
            dialog.FileName = exportName + ".json";
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                File.Move(filename, dialog.FileName, true);
            }
            catch (Exception e)
            {
                LogMessageModel logMessage = new LogMessageModel();
                logMessage.Location = myClass;
                logMessage.Message = e.Message;
                logMessage.SilentInd = false;
                LogMessage.Log(logMessage);
                message = "The job workflow export failed, contact your admin";
                return;
            }
            message = "The job workflow is exported";
        }
    }
}
