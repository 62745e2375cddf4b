/*
 * Restores a job workflow from a JSON export in three steps. Read asks the user for a file and
 * deserializes it into the model. Insert writes the model as a new work-in-progress workflow with
 * fresh database ids for every task, connection, report and notification, and writes those ids
 * back into the caller's model. Update then, in one transaction, deletes the target job's rows
 * table by table and renames the WIP rows to carry the target's ids, matching them by the ids
 * Insert stored. Update therefore needs the model exactly as Insert left it. Delete removes any
 * workflow's rows from all five tables. Every SQL statement is scoped by
 * MMLibM.Variables.companyId.
 */
using MMLibD;
using MMLibM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace BeldaTec
{
    /// <summary>
    ///  This class prompts user for a restore file, reads it, and updates job
    /// </summary>
    public class UserAutomationRestore
    {
        /// <summary>
        /// Name written as the Location of every log entry this class makes, so a logged failure
        /// can be traced back to it.
        /// </summary>
        private string myClass = "UserAutomationRestore";
        /// <summary>
        /// Generic user-facing text that Insert and Update put in message on any failure, replacing
        /// whatever more specific message the read-write call returned; it is public, so callers
        /// can read or change it.
        /// </summary>
        public string errorMessage = "The job workflow restore failed, contact you admin";

        /// <summary>
        /// This routine selects and reads a restore file
        /// </summary>
        /// <param name="wipDataModel">WIP job model</param>
        /// <param name="message">Returns a user friendly message</param>
        /// <returns>True->successful selection and read, false->restore selection or read not successful, message was returned</returns>
        public bool Read(
            ref UserAutomationImportExport wipDataModel,
            out string message)
        {
            // The message stays empty when the user cancels the dialog, so a caller can tell a
            // cancel (false with an empty message) from a parse failure (false with text).
            message = "";
            // Propmt for restore file
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Select Json File";
            // The filter pairs a display label with a pattern, separated by bars. The first pair,
            // JSON files, is shown by default, and all files is the fallback.
            dialog.Filter = "Json|*.json|All files (*.*)|*.*";
            // Puts the process's current directory back after the dialog closes, so browsing here
            // does not shift relative paths used later in the program.
            dialog.RestoreDirectory = true;
            dialog.Multiselect = false;
            // Any result other than OK, such as Cancel or closing the window, returns here with no
            // file opened and wipDataModel left as the caller passed it.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return false;
            // Read the restore file
            using (StreamReader reader = new StreamReader(dialog.FileName))
            {
                // Call json parser
                try
                {
                    // The whole file is read into one string, because the JSON parser takes the
                    // complete text at once.
                    string text = reader.ReadToEnd();
                    // wipDataModel is replaced only when deserialization succeeds. If the parser
                    // throws, the assignment never happens and the caller keeps its previous
                    // model.
                    wipDataModel = JsonConvert.DeserializeObject<UserAutomationImportExport>(text);
                }
                // Exception, missing file or error reading
                catch (Exception e)
                {
                    // The exception text goes only to the log, under this class's name. The user
                    // gets the fixed message set below.
                    LogMessageModel logMessage = new LogMessageModel();
                    logMessage.Location = myClass;
                    logMessage.Message = e.Message;
                    logMessage.SilentInd = false;
                    LogMessage.Log(logMessage);
                    message = "The json file selection failed, contact you admin";
                    return false;
                }
            }
            // Reached only after a successful parse; the model is ready for Insert.
            return true;
        }

        /// <summary>
        /// This routine inserts a new workflow using the restore file
        /// </summary>
        /// <param name="wipDataModel">WIP restore model</param>
        /// <param name="marker">Marker to be appended to the workflow name, when empty string do not append anything</param>
        /// <param name="workflowId">Returns the new workflow id</param>
        /// <param name="message">Returns a user friendly message</param>
        /// <returns>True->successful insert, false->insert is not successful, message was returned</returns>
        public bool Insert(
            ref UserAutomationImportExport wipDataModel,
            string marker,
            out int workflowId,
            out string message)
        {
            // Insert workflow
            workflowId = -1;
            // Insert writes the workflow row first, then every child row. It rewrites ids in the
            // caller's model as it goes, so on return wipDataModel holds the new database ids.
            // Update later uses those ids to find the WIP rows.
            message = "";
            // Reset to -1 before the workflow insert. The id the database assigns comes back
            // through workflowId and is stored into the model below.
            wipDataModel.Workflow.WorkflowId = -1;
            // Example: name "Nightly load" with marker "restore" becomes "Nightly load [restore]".
            // Update strips the same bracketed text from the target name, using the same marker.
            if (marker != "")
                wipDataModel.Workflow.WorkflowName += " [" + marker + "]";
            // The copy is saved as build failed and disabled, so DeriveJobStatus reports it as
            // "Build Failed" until Update clears the flag. Update also copies the target's
            // disabled flag over this one.
            wipDataModel.Workflow.BuildFailedInd = true;
            wipDataModel.Workflow.DisabledInd = true;
            UserAutomationWorkflowReadWrite workflowReadWrite = new UserAutomationWorkflowReadWrite();
            // If this fails, the read-write call's own message is discarded and errorMessage is
            // returned instead. Nothing has been written for the children yet.
            if (!workflowReadWrite.Insert(
                    wipDataModel.Workflow,
                    ref workflowId,
                    out message,
                    10000))
            {
                message = errorMessage;
                return false;
            }
            // The assigned id is stored in the model, so the workflow and all of its children
            // agree on it from here on.
            wipDataModel.Workflow.WorkflowId = workflowId;
            // Copy workflow id in all child tables
            for (int index = 0; index < wipDataModel.TaskList.Count; index++)
                wipDataModel.TaskList[index].WorkflowId = workflowId;
            // Connections, reports and notifications, like the tasks above, take the new workflow
            // id before they are inserted. This makes every restored child row belong to the new
            // workflow instead of the exported one.
            for (int index = 0; index < wipDataModel.ConnectList.Count; index++)
                wipDataModel.ConnectList[index].WorkflowId = workflowId;
            for (int index = 0; index < wipDataModel.ReportList.Count; index++)
                wipDataModel.ReportList[index].WorkflowId = workflowId;
            for (int index = 0; index < wipDataModel.NotifyList.Count; index++)
                wipDataModel.NotifyList[index].WorkflowId = workflowId;
            // Insert tasks
            List<int> tasksOriginal = new List<int>();
            // tasksOriginal and tasksInserted are parallel lists filled in task order: entry i of
            // each holds the exported id and the new id of the same task.
            List<int> tasksInserted = new List<int>();
            // Tasks go in before connections, reports and notifications. Those rows refer to task
            // ids, and the new ids are known only after each task insert.
            for (int index = 0; index < wipDataModel.TaskList.Count; index++)
            {
                int taskId;
                tasksOriginal.Add(wipDataModel.TaskList[index].TaskId);
                // Setting -1 clears the exported id from the model and also seeds the ref
                // parameter that receives the new id.
                wipDataModel.TaskList[index].TaskId = taskId = -1;
                UserAutomationTaskReadWrite taskReadWrite = new UserAutomationTaskReadWrite();
                // A failure here returns with the workflow row and any tasks already inserted
                // still in the database; this method does not remove them.
                if (!taskReadWrite.Insert(
                        wipDataModel.TaskList[index],
                        ref taskId,
                        out message))
                {
                    message = errorMessage;
                    return false;
                }
                // Written back so the caller's model carries the database id, which Update uses as
                // the WIP task id when matching rows.
                wipDataModel.TaskList[index].TaskId = taskId;
                tasksInserted.Add(wipDataModel.TaskList[index].TaskId);
            }
            // Change connections with the target task id numbers
            for (int indexConectList = 0; indexConectList < wipDataModel.ConnectList.Count; indexConectList++)
            {
                // A linear search maps an exported task id to its new id. The first match wins and
                // the search stops. An id that matches no exported task is left unchanged.
                // Example: tasksOriginal [5, 9] and tasksInserted [101, 102] turn a connection
                // from 9 to 5 into one from 102 to 101.
                for (int indexTasksOriginal = 0; indexTasksOriginal < tasksOriginal.Count; indexTasksOriginal++)
                    if (wipDataModel.ConnectList[indexConectList].TaskId == tasksOriginal[indexTasksOriginal])
                    {
                        wipDataModel.ConnectList[indexConectList].TaskId = tasksInserted[indexTasksOriginal];
                        break;
                    }
                // NextTaskId is searched separately from TaskId, so both ends of a connection are
                // remapped independently, even when they point at the same task.
                for (int indexTasksOriginal = 0; indexTasksOriginal < tasksOriginal.Count; indexTasksOriginal++)
                    if (wipDataModel.ConnectList[indexConectList].NextTaskId == tasksOriginal[indexTasksOriginal])
                    {
                        wipDataModel.ConnectList[indexConectList].NextTaskId = tasksInserted[indexTasksOriginal];
                        break;
                    }
            }
            // Change reports with the target task id numbers
            for (int indexReports = 0; indexReports < wipDataModel.ReportList.Count; indexReports++)
            {
                // Reports refer to a task only through TaskId, which is remapped with the same
                // first-match search.
                for (int indexTasksOriginal = 0; indexTasksOriginal < tasksOriginal.Count; indexTasksOriginal++)
                    if (wipDataModel.ReportList[indexReports].TaskId == tasksOriginal[indexTasksOriginal])
                    {
                        wipDataModel.ReportList[indexReports].TaskId = tasksInserted[indexTasksOriginal];
                        break;
                    }
            }
            // Change notifications with the target task id numbers
            for (int indexNotify = 0; indexNotify < wipDataModel.NotifyList.Count; indexNotify++)
            {
                // Notifications are remapped the same way through TaskId, before any of them are
                // inserted.
                for (int indexTasksOriginal = 0; indexTasksOriginal < tasksOriginal.Count; indexTasksOriginal++)
                    if (wipDataModel.NotifyList[indexNotify].TaskId == tasksOriginal[indexTasksOriginal])
                    {
                        wipDataModel.NotifyList[indexNotify].TaskId = tasksInserted[indexTasksOriginal];
                        break;
                    }
            }
            // Insert connections
            for (int index = 0; index < wipDataModel.ConnectList.Count; index++)
            {
                int connectId;
                // The exported ConnectId is dropped and -1 seeds the ref parameter, so each
                // connection gets a new database id.
                wipDataModel.ConnectList[index].ConnectId = connectId = -1;
                UserAutomationConnectReadWrite connectReadWrite = new UserAutomationConnectReadWrite();
                if (!connectReadWrite.Insert(
                        wipDataModel.ConnectList[index],
                        ref connectId,
                        out message))
                {
                    // As with tasks, rows inserted before this point remain when a connection
                    // insert fails.
                    message = errorMessage;
                    return false;
                }
                // The new id is saved into the model because Update matches connection rows by
                // ConnectId as well as by workflow and task ids.
                wipDataModel.ConnectList[index].ConnectId = connectId;
            }
            // Insert reporting
            // reportModels refers to the same list as ReportList, so changes Insert makes to it
            // show in wipDataModel.
            List<UserAutomationReportModel> reportModels = wipDataModel.ReportList;
            // Reports are inserted as one list, with the new workflow id passed explicitly rather
            // than read from each row.
            UserAutomationReportReadWrite reportReadWrite = new UserAutomationReportReadWrite();
            // Update later finds report rows by the ReportId values in wipDataModel.ReportList, so
            // it depends on whatever ids this call leaves in that list.
            if (!reportReadWrite.Insert(
                    workflowId,
                    ref reportModels,
                    out message,
                    -1))
            {
                message = errorMessage;
                return false;
            }
            // Insert notification
            // notifyModels likewise refers to the same list as NotifyList.
            List<UserAutomationNotifyModel> notifyModels = wipDataModel.NotifyList;
            // Notifications are also inserted as a single list through the shared reference.
            UserAutomationNotifyReadWrite notificationReadWrite = new UserAutomationNotifyReadWrite();
            // Update later finds notification rows by the NotifyId values in
            // wipDataModel.NotifyList, so it depends on the ids this call leaves there.
            if (!notificationReadWrite.Insert(
                    ref notifyModels,
                    out message))
            {
                // errorMessage replaces the read-write message here too; the workflow, tasks,
                // connections and reports are already stored.
                message = errorMessage;
                return false;
            }
            // Done, inserted
            return true;
        }

        /// <summary>
        ///  This routine updates job after prompting user for a restore file
        /// </summary>
        /// <param name="wipDataModel">WIP job model, workflow id is WIP workflow id if drop and paste failed, is marker name if drop and paste successful</param>
        /// <param name="marker">Marker to be appended to the workflow name, when empty string do not append anything</param>
        /// <param name="outDataModel">Restored job model</param>
        /// <param name="message">Returns a user friendly message</param>
        /// <returns>True->restore successful, false->not, message was returned</returns>
        public bool Update(
            UserAutomationImportExport wipDataModel,
            string marker,
            UserAutomationImportExport outDataModel,
            out string message)
        {
            // Update runs every statement on one connection inside one transaction, so the target
            // job is either fully replaced by the WIP rows or left as it was. For each table it
            // first deletes the target's rows and then rewrites the WIP rows to take the target's
            // ids.
            message = "";
            string sql = "";
            int count;
            // The using block disposes the connection on every exit, including the returns inside
            // both try and catch.
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                // Each command must also have Transaction set to this object. SqlClient refuses
                // commands on a connection that has a pending local transaction unless they are
                // enlisted in it.
                SqlTransaction transaction = connection.BeginTransaction("RestoreJob");
                command.Connection = connection;
                command.Transaction = transaction;
                try
                {
                    // Remove the target job
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationWorkflow] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    // sql keeps the text of the statement being run, so the catch has the query
                    // that failed.
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    // The company id limits every delete and update in this method to the current
                    // company's rows.
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    // The target workflow row is removed first. After the next update, only the
                    // former WIP row carries the target id.
                    command.Parameters.AddWithValue("@WorkflowId", outDataModel.Workflow.WorkflowId); // Move use success to work flow id
                    command.ExecuteNonQuery();
                    // Example: "Nightly load [restore]" becomes "Nightly load". Replace removes
                    // every occurrence and leaves a name without the marker unchanged. The change
                    // is made on the caller's outDataModel object.
                    if (marker != "")
                        outDataModel.Workflow.WorkflowName = outDataModel.Workflow.WorkflowName.Replace(
                            " [" + marker + "]", "");
                    // Update the WIP job
                    command.CommandText =
                        "UPDATE [dbo].[UserAutomationWorkflow] " +
                        "SET [WorkflowId] = @OutWorkflowId, [WorkflowName] = @WorkflowName," +
                        "[BuildFailedInd] = 0, [DisabledInd] = @DisabledInd, " +
                        "[CreateId] = @CreateId, [CreateDate] = @CreateDate, [UpdateId] = @UpdateId, [UpdateDate] = @UpdateDate " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WipWorkflowId; ";
                    // The WIP row takes the target's id, name and audit fields. Its build-failed
                    // flag is cleared and its disabled flag is copied from the target, so the
                    // restored job looks like the one it replaces.
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    // The new work flow id is the old work flow id
                    command.Parameters.AddWithValue("@OutWorkflowId", outDataModel.Workflow.WorkflowId);
                    // The WIP row is found by the workflow id that Insert assigned and stored in
                    // the model.
                    command.Parameters.AddWithValue("@WipWorkflowId", wipDataModel.Workflow.WorkflowId);
                    command.Parameters.AddWithValue("@WorkflowName", outDataModel.Workflow.WorkflowName);
                    command.Parameters.AddWithValue("@DisabledInd", outDataModel.Workflow.DisabledInd);
                    command.Parameters.AddWithValue("@CreateId", outDataModel.Workflow.CreateId);
                    command.Parameters.AddWithValue("@CreateDate", outDataModel.Workflow.CreateDate);
                    command.Parameters.AddWithValue("@UpdateId", outDataModel.Workflow.UpdateId);
                    command.Parameters.AddWithValue("@UpdateDate", outDataModel.Workflow.UpdateDate);
                    count = command.ExecuteNonQuery();
                    // Remove target tasks
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationTask] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    // All of the target's tasks are removed before the WIP tasks are renamed, so
                    // no old task is left under the target workflow id.
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", outDataModel.Workflow.WorkflowId); // Move use success to work flow id
                    command.ExecuteNonQuery();
                    // Update the WIP tasks
                    for (int index = 0; index < outDataModel.TaskList.Count; index++)
                    {
                        // Rows are paired by list index: entry i of outDataModel.TaskList supplies
                        // the new ids and audit fields, and entry i of wipDataModel.TaskList
                        // identifies the WIP row. If the WIP list is shorter, indexing throws and
                        // the catch rolls back everything.
                        command.CommandText =
                            "UPDATE [dbo].[UserAutomationTask] " +
                            "SET [WorkflowId] = @OutWorkflowId, [TaskId] = @OutTaskId, [CreateId] = @CreateId, [CreateDate] = @CreateDate, [UpdateId] = @UpdateId, [UpdateDate] = @UpdateDate " +
                            "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WipWorkflowId AND [TaskId] = @WipTaskId; ";
                        sql = command.CommandText;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                        command.Parameters.AddWithValue("@OutWorkflowId", outDataModel.TaskList[index].WorkflowId);
                        command.Parameters.AddWithValue("@WipWorkflowId", wipDataModel.TaskList[index].WorkflowId);
                        command.Parameters.AddWithValue("@OutTaskId", outDataModel.TaskList[index].TaskId);
                        command.Parameters.AddWithValue("@WipTaskId", wipDataModel.TaskList[index].TaskId);
                        command.Parameters.AddWithValue("@CreateId", outDataModel.TaskList[index].CreateId);
                        command.Parameters.AddWithValue("@CreateDate", outDataModel.TaskList[index].CreateDate);
                        command.Parameters.AddWithValue("@UpdateId", outDataModel.TaskList[index].UpdateId);
                        command.Parameters.AddWithValue("@UpdateDate", outDataModel.TaskList[index].UpdateDate);
                        count = command.ExecuteNonQuery();
                    }
                    // Remove target connection
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationConnect] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    // Target connections are cleared the same way before the WIP connections take
                    // over the target's ids.
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", outDataModel.Workflow.WorkflowId); // Move use success to work flow id
                    command.ExecuteNonQuery();
                    // Update the WIP connections
                    for (int index = 0; index < outDataModel.ConnectList.Count; index++)
                    {
                        // A WIP connection is matched on workflow, task, next task and connection
                        // ids together, which is why Insert wrote every new id back into the
                        // model.
                        command.CommandText =
                            "UPDATE [dbo].[UserAutomationConnect] " +
                            "SET [WorkflowId] = @OutWorkflowId, [TaskId] = @OutTaskId, [NextTaskId] = @OutNextTaskId, [ConnectId] = @OutConnectId, [CreateId] = @CreateId, [CreateDate] = @CreateDate, [UpdateId] = @UpdateId, [UpdateDate] = @UpdateDate " +
                            "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WipWorkflowId AND [TaskId] = @WipTaskId AND [NextTaskId] = @WipNextTaskId AND [ConnectId] = @WipConnectId; ";
                        sql = command.CommandText;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                        command.Parameters.AddWithValue("@OutWorkflowId", outDataModel.ConnectList[index].WorkflowId);
                        command.Parameters.AddWithValue("@WipWorkflowId", wipDataModel.ConnectList[index].WorkflowId);
                        command.Parameters.AddWithValue("@OutTaskId", outDataModel.ConnectList[index].TaskId);
                        command.Parameters.AddWithValue("@WipTaskId", wipDataModel.ConnectList[index].TaskId);
                        command.Parameters.AddWithValue("@OutNextTaskId", outDataModel.ConnectList[index].NextTaskId);
                        command.Parameters.AddWithValue("@WipNextTaskId", wipDataModel.ConnectList[index].NextTaskId);
                        command.Parameters.AddWithValue("@OutConnectId", outDataModel.ConnectList[index].ConnectId);
                        command.Parameters.AddWithValue("@WipConnectId", wipDataModel.ConnectList[index].ConnectId);
                        command.Parameters.AddWithValue("@CreateId", outDataModel.ConnectList[index].CreateId);
                        command.Parameters.AddWithValue("@CreateDate", outDataModel.ConnectList[index].CreateDate);
                        command.Parameters.AddWithValue("@UpdateId", outDataModel.ConnectList[index].UpdateId);
                        command.Parameters.AddWithValue("@UpdateDate", outDataModel.ConnectList[index].UpdateDate);
                        count = command.ExecuteNonQuery();
                    }
                    // Remove target reporting
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationReport] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    // Target reports are cleared before the WIP reports are renamed.
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", outDataModel.Workflow.WorkflowId); // Move use success to work flow id
                    command.ExecuteNonQuery();
                    // Update the WIP reporting
                    for (int index = 0; index < outDataModel.ReportList.Count; index++)
                    {
                        // Report rows are paired by index like tasks and are matched on workflow,
                        // task and report ids.
                        command.CommandText =
                            "UPDATE [dbo].[UserAutomationReport] " +
                            "SET [WorkflowId] = @OutWorkflowId, [TaskId] = @OutTaskId, [ReportId] = @OutReportId, [CreateId] = @CreateId, [CreateDate] = @CreateDate, [UpdateId] = @UpdateId, [UpdateDate] = @UpdateDate " +
                            "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WipWorkflowId AND [TaskId] = @WipTaskId AND [ReportId] = @WipReportId; ";
                        sql = command.CommandText;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                        command.Parameters.AddWithValue("@OutWorkflowId", outDataModel.ReportList[index].WorkflowId);
                        command.Parameters.AddWithValue("@WipWorkflowId", wipDataModel.ReportList[index].WorkflowId);
                        command.Parameters.AddWithValue("@OutTaskId", outDataModel.ReportList[index].TaskId);
                        command.Parameters.AddWithValue("@WipTaskId", wipDataModel.ReportList[index].TaskId);
                        command.Parameters.AddWithValue("@OutReportId", outDataModel.ReportList[index].ReportId);
                        command.Parameters.AddWithValue("@WipReportId", wipDataModel.ReportList[index].ReportId);
                        command.Parameters.AddWithValue("@CreateId", outDataModel.ReportList[index].CreateId);
                        command.Parameters.AddWithValue("@CreateDate", outDataModel.ReportList[index].CreateDate);
                        command.Parameters.AddWithValue("@UpdateId", outDataModel.ReportList[index].UpdateId);
                        command.Parameters.AddWithValue("@UpdateDate", outDataModel.ReportList[index].UpdateDate);
                        count = command.ExecuteNonQuery();
                    }
                    // Remove target notification
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationNotify] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    // Target notifications are cleared before the WIP notifications are renamed.
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", outDataModel.Workflow.WorkflowId); // Move use success to work flow id
                    command.ExecuteNonQuery();
                    // Update the WIP notification
                    for (int index = 0; index < outDataModel.NotifyList.Count; index++)
                    {
                        // Besides ids and audit fields, each notification also takes the target's
                        // DisabledInd, so per-notification on and off settings carry over.
                        command.CommandText =
                            "UPDATE [dbo].[UserAutomationNotify] " +
                            "SET [WorkflowId] = @OutWorkflowId, [TaskId] = @OutTaskId, [NotifyId] = @OutNotifyId, [DisabledInd] = @DisabledInd, [CreateId] = @CreateId, [CreateDate] = @CreateDate, [UpdateId] = @UpdateId, [UpdateDate] = @UpdateDate " +
                            "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WipWorkflowId AND [TaskId] = @WipTaskId AND [NotifyId] = @WipNotifyId; ";
                        sql = command.CommandText;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                        command.Parameters.AddWithValue("@OutWorkflowId", outDataModel.NotifyList[index].WorkflowId);
                        command.Parameters.AddWithValue("@WipWorkflowId", wipDataModel.NotifyList[index].WorkflowId);
                        command.Parameters.AddWithValue("@OutTaskId", outDataModel.NotifyList[index].TaskId);
                        command.Parameters.AddWithValue("@WipTaskId", wipDataModel.NotifyList[index].TaskId);
                        command.Parameters.AddWithValue("@OutNotifyId", outDataModel.NotifyList[index].NotifyId);
                        command.Parameters.AddWithValue("@WipNotifyId", wipDataModel.NotifyList[index].NotifyId);
                        command.Parameters.AddWithValue("@DisabledInd", outDataModel.NotifyList[index].DisabledInd);
                        command.Parameters.AddWithValue("@CreateId", outDataModel.NotifyList[index].CreateId);
                        command.Parameters.AddWithValue("@CreateDate", outDataModel.NotifyList[index].CreateDate);
                        command.Parameters.AddWithValue("@UpdateId", outDataModel.NotifyList[index].UpdateId);
                        command.Parameters.AddWithValue("@UpdateDate", outDataModel.NotifyList[index].UpdateDate);
                        count = command.ExecuteNonQuery();
                    }
                    // Done, success
                    transaction.Commit();
                    // Reached only after every statement has succeeded and been committed.
                    connection.Close();
                    message = "The job workflow is restored";
                    // homeReturningMessage is set on both success and failure, so it always holds
                    // the outcome of the latest Update.
                    MMLibM.Variables.homeReturningMessage = message;
                    return true;
                }
                // Driver driver execution errors
                catch (Exception exceptionDriver)
                {
                    // Any exception from any statement, including an index out of range from
                    // unequal lists, lands here.
                    LogMessageModel logMessage = new LogMessageModel();
                    logMessage.Location = myClass;
                    logMessage.SilentInd = false;
                    try
                    {
                        // Rollback undoes every delete and update above, leaving both the target
                        // and the WIP rows as they were. Rollback can itself throw, for example on
                        // a broken connection, and that error is logged on its own.
                        transaction.Rollback();
                    }
                    catch (Exception exceptionRollback)
                    {
                        logMessage.Message = exceptionRollback.Message;
                        LogMessage.Log(logMessage);
                    }
                    connection.Close();
                    // The same log object is reused, so the driver error is logged after any
                    // rollback error.
                    logMessage.Message = exceptionDriver.Message;
                    LogMessage.Log(logMessage);
                    message = errorMessage;
                    logMessage.Query = sql;
                    MMLibM.Variables.homeReturningMessage = message;
                    return false;
                }
            }
        }

        /// <summary>
        /// This routine deletes a workflow
        /// </summary>
        /// <param name="workflowId">Workflow id</param>
        /// <returns>Count of rows deleted</returns>
        public int Delete(
            int workflowId)
        {
            // Delete removes one workflow's rows from all five tables in one transaction and
            // returns the total number of rows removed.
            string sql = "";
            int count = 0;
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                // All five deletes share this transaction, so either every table loses the
                // workflow's rows or none does.
                SqlTransaction transaction = connection.BeginTransaction("RestoreDelete");
                command.Connection = connection;
                command.Transaction = transaction;
                try
                {
                    // Delete workflow
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationWorkflow] " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", workflowId);
                    // Rows removed from each table are summed. Example: 1 workflow, 3 tasks, 4
                    // connections, 0 reports and 2 notifications give 10.
                    count += command.ExecuteNonQuery();
                    // Delete tasks
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationTask] " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", workflowId);
                    count += command.ExecuteNonQuery();
                    // Delete connections
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationConnect] " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", workflowId);
                    count += command.ExecuteNonQuery();
                    // Delete reports
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationReport] " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", workflowId);
                    count += command.ExecuteNonQuery();
                    // Delete notifications
                    command.CommandText =
                        "DELETE FROM [dbo].[UserAutomationNotify] " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
                    sql = command.CommandText;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", workflowId);
                    count += command.ExecuteNonQuery();
                    // Done, success
                    transaction.Commit();
                    // The count is returned only after the commit succeeds.
                    connection.Close();
                    return count;
                }
                // Driver driver execution errors
                catch (Exception exceptionDriver)
                {
                    LogMessageModel logMessage = new LogMessageModel();
                    logMessage.Location = myClass;
                    logMessage.SilentInd = false;
                    try
                    {
                        // On any error, every delete in this call is undone.
                        transaction.Rollback();
                    }
                    catch (Exception exceptionRollback)
                    {
                        logMessage.Message = exceptionRollback.Message;
                        LogMessage.Log(logMessage);
                    }
                    connection.Close();
                    logMessage.Message = exceptionDriver.Message;
                    LogMessage.Log(logMessage);
                    logMessage.Query = sql;
                    // 0 is returned both on failure and when no rows matched, so the count alone
                    // does not tell the two apart.
                    return 0;
                }
            }
         }
    }
}
