/*
 * Loads and replaces the report-file rows of one workflow, or of one task in it, in the
 * UserAutomationReport table. Read fills a caller's list with a parameterized SELECT. The public
 * Insert opens a connection and a transaction, then runs Delete and the SqlCommand overload of
 * Insert on the same command. It commits only if both succeed, so rows are swapped as a whole.
 * Failures are logged through LogMessage with SilentInd false and reported as a false return.
 */
using System;
using System.Collections.Generic;
using MMLibM;
using MMLibD;
using System.Data.SqlClient;

namespace BeldaTec
{
    /// <summary>
    /// Reads and replaces rows of UserAutomationReport, always scoped to the current
    /// MMLibM.Variables.companyId.
    /// </summary>
    public class UserAutomationReportReadWrite
    {
        private string myClass = "UserAutomationReportReadWrite";

        /// <summary>
        /// A taskId of 0 or less reads the whole workflow; rows come back ordered by TaskId, then
        /// ReportId. On failure the list may hold the rows read before the error.
        /// </summary>
        public bool Read(int workflowId, ref List<UserAutomationReportModel> reportList, int taskId = -1)
        {
            reportList.Clear();

            string readClause = "";
            readClause += "SELECT [CompanyId], [WorkflowId], [TaskId], [ReportId], [ReportFile], [CreateId], [CreateDate], [UpdateId], [UpdateDate] ";
            readClause += "FROM [dbo].[UserAutomationReport] ";
            readClause += "WHERE [CompanyId] = @CompanyId ";
            readClause += "AND [WorkflowId] = @WorkflowId ";
            if (taskId > 0)
                readClause += "AND [TaskId] = @TaskId ";
            readClause += "ORDER BY [TaskId], [ReportId]; ";

            using (var conn = new SqlConnection(Constants.automationConnectionString))
            {
                var command = new SqlCommand(readClause, conn);
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@WorkflowId", workflowId);
                // @TaskId is always supplied; when no TaskId filter was added, the SQL leaves it
                // unused.
                command.Parameters.AddWithValue("@TaskId", taskId);
                try
                {
                    conn.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        UserAutomationReportModel model = new UserAutomationReportModel();
                        // Columns are read by name, and GetString or GetDateTime throw on a
                        // database null, which lands in the catch below.
                        model.CompanyId = reader.GetInt32(reader.GetOrdinal("CompanyId"));
                        model.WorkflowId = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                        model.TaskId = reader.GetInt32(reader.GetOrdinal("TaskId"));
                        model.ReportId = reader.GetInt32(reader.GetOrdinal("ReportId"));
                        model.ReportFile = reader.GetString(reader.GetOrdinal("ReportFile"));
                        model.CreateId = reader.GetInt32(reader.GetOrdinal("CreateId"));
                        model.CreateDate = reader.GetDateTime(reader.GetOrdinal("CreateDate"));
                        model.UpdateId = reader.GetInt32(reader.GetOrdinal("UpdateId"));
                        model.UpdateDate = reader.GetDateTime(reader.GetOrdinal("UpdateDate"));
                        reportList.Add(model);
                    }
                    reader.Close();
                    conn.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel dlMessage = new LogMessageModel();
                    dlMessage.Location = myClass;
                    dlMessage.Message = ex.Message;
                    dlMessage.SilentInd = false;
                    LogMessage.Log(dlMessage);
                    return false;
                }
            }
        }

        /// <summary>
        /// Replaces the stored reports with the given list. Delete uses workflowId and taskId,
        /// while the new rows take WorkflowId and TaskId from each model. A taskId of 0 or less
        /// clears the whole workflow before inserting.
        /// </summary>
        public bool Insert(int workflowId, ref List<UserAutomationReportModel> model, out string message, int taskId = -1)
        {
            message = "";
            using (SqlConnection conn = new SqlConnection(Constants.automationConnectionString))
            {
                // Open runs before the try, so a connection failure throws to the caller instead
                // of returning false.
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.Connection = conn;
                SqlTransaction transaction = conn.BeginTransaction("InsertReport");
                command.Transaction = transaction;
                try
                {
                    // A false result from either step becomes an exception, so both paths reach
                    // the same catch without committing.
                    if (!Delete(command, workflowId, out message, taskId))
                        throw new Exception(message);
                    if (!Insert(command, ref model, out message, taskId))
                        throw new Exception(message);
                    transaction.Commit();
                    conn.Close();
                    MMLibM.Variables.homeReturningMessage = "The schedule is added";
                    message = "The reports are added";
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel dlMessage = new LogMessageModel();
                    dlMessage.Location = myClass;
                    dlMessage.SilentInd = false;
                    // Closing the connection with the transaction uncommitted rolls it back,
                    // undoing the delete together with any rows already inserted.
                    conn.Close();
                    dlMessage.Message = ex.Message;
                    dlMessage.Query = "Rollback";
                    LogMessage.Log(dlMessage);
                    message = "The reports update has failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs one INSERT per model on the caller's command and transaction, reusing the same SQL
        /// text and rebuilding the parameters for each row. An empty list inserts nothing and
        /// returns true. It stops at the first failing row and returns false with message set; rows
        /// already inserted remain pending in the caller's transaction.
        /// </summary>
        public bool Insert(SqlCommand command, ref List<UserAutomationReportModel> model, out string message, int taskId = -1)
        {
            message = "";
            string query = "";
            try
            {
                command.CommandText = "";
                command.CommandText += "INSERT INTO [dbo].[UserAutomationReport] ( [WorkflowId], [CompanyId], [TaskId], [ReportId], [ReportFile], [CreateId], [CreateDate], [UpdateId], [UpdateDate] ) ";
                // CreateId and UpdateId both bind @UserId, and both dates come from GETUTCDATE on
                // the server, so new rows carry UTC times.
                command.CommandText += "VALUES ( @WorkflowId, @CompanyId, @TaskId, @ReportId, @ReportFile, @UserId, GETUTCDATE(), @UserId, GETUTCDATE() ); ";
                query = command.CommandText;

                for (int i = 0; i < model.Count; i++)
                {
                    // Without clearing, the collection would keep the previous row's parameters
                    // alongside the new ones.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    // WorkflowId and TaskId come from the model, not from the method's arguments.
                    command.Parameters.AddWithValue("@WorkflowId", model[i].WorkflowId);
                    command.Parameters.AddWithValue("@TaskId", model[i].TaskId);
                    // ReportId is the position in the list, counted across all tasks: three models
                    // get 0, 1 and 2 even if they belong to different tasks, and keep it, as
                    // Restore's Update matches on it. Read orders by TaskId then ReportId, so list
                    // order comes back within each task.
                    model[i].ReportId = i;
                    command.Parameters.AddWithValue("@ReportId", i);
                    command.Parameters.AddWithValue("@ReportFile", model[i].ReportFile);
                    command.Parameters.AddWithValue("@UserId", MMLibM.Variables.userId);

                    int numberAffected = command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogMessageModel dlMessage = new LogMessageModel();
                dlMessage.Location = myClass;
                dlMessage.SilentInd = false;
                dlMessage.Message = ex.Message;
                dlMessage.Query = query;
                LogMessage.Log(dlMessage);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes on the caller's command, so it joins that command's transaction. Parameters are
        /// cleared first because the command may still carry those of an earlier step. With a
        /// taskId of 0 or less, every report row of the workflow is removed.
        /// </summary>
        public bool Delete(SqlCommand command, int workflowId, out string message, int taskId = -1)
        {
            message = "";
            string query = "";
            try
            {
                command.CommandText = "DELETE FROM [dbo].[UserAutomationReport] WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId ";
                if (taskId > 0)
                    command.CommandText += "AND [TaskId] = @TaskId ";
                command.CommandText += "; ";
                query = command.CommandText;
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@WorkflowId", workflowId);
                command.Parameters.AddWithValue("@TaskId", taskId);
                command.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                LogMessageModel dlMessage = new LogMessageModel();
                dlMessage.Location = myClass;
                dlMessage.Message = ex.Message;
                dlMessage.Query = query;
                dlMessage.SilentInd = false;
                LogMessage.Log(dlMessage);
                message = ex.Message;
                return false;
            }
        }
    }
}
