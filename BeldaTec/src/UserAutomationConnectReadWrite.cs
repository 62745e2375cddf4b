/*
 * Keeps the links between tasks of one workflow in the UserAutomationConnect table. Each public
 * method opens its own connection from Constants.automationConnectionString and runs parameterized
 * SQL. Any exception is logged through LogMessage, tagged with myClass, and the method returns
 * false. Company and user ids are read from the shared MMLibM.Variables, so they must be set
 * before any call. Insert draws a ConnectId from a sequence and then binds the model through
 * SetParameters, which Update also uses, while both deletes bind their own parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MMLibD;
using MMLibM;

namespace BeldaTec
{
    /// <summary>
    /// Reads and writes the links between tasks of one workflow, with every statement limited to
    /// the current company.
    /// </summary>
    public class UserAutomationConnectReadWrite
    {

        /// <summary>
        /// Written as the Location of every log entry raised by this class's catch blocks.
        /// </summary>
        private string myClass = "UserAutomationConnectReadWrite";

        /// <summary>
        /// Returns false on any error, after logging it, and rows read before the error stay in the
        /// list. A NULL in any read column fails the whole call.
        /// </summary>
        public Boolean Read(int workflowId, ref List<UserAutomationConnectModel> connectList)
        {
            // The caller's list is emptied before the query runs, so its earlier contents are lost
            // even if the connection or query fails.
            connectList.Clear();
            var query = "SELECT " +
                            "[CompanyId], [WorkflowId], [ConnectId], [TaskId], [NextTaskId], " +
                            "[CreateId], [CreateDate], [UpdateId], [UpdateDate] " +
                        "FROM [dbo].[UserAutomationConnect] " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId ";
            // Rows come back ordered by source task, then by target task.
            query += "ORDER BY [TaskId], [NextTaskId]; ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(query, connection);
                // The company is taken from session state rather than an argument, so the rows
                // returned depend on which company is current at call time.
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@WorkflowId", workflowId);
                try
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        UserAutomationConnectModel model = new UserAutomationConnectModel();
                        // Each column is found by name through GetOrdinal, so the SELECT order can
                        // change freely, but every name read here must stay in the SELECT list or
                        // the call throws.
                        model.CompanyId = reader.GetInt32(reader.GetOrdinal("CompanyId"));
                        model.WorkflowId = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                        model.ConnectId = reader.GetInt32(reader.GetOrdinal("ConnectId"));
                        model.TaskId = reader.GetInt32(reader.GetOrdinal("TaskId"));
                        model.NextTaskId = reader.GetInt32(reader.GetOrdinal("NextTaskId"));
                        model.CreateId = reader.GetInt32(reader.GetOrdinal("CreateId"));
                        model.CreateDate = reader.GetDateTime(reader.GetOrdinal("CreateDate"));
                        model.UpdateId = reader.GetInt32(reader.GetOrdinal("UpdateId"));
                        model.UpdateDate = reader.GetDateTime(reader.GetOrdinal("UpdateDate"));
                        // The task ids are joined with no separator, so TaskId 12 and NextTaskId 3
                        // give "Connector123".
                        model.ConnectorName = "Connector" + model.TaskId.ToString() + model.NextTaskId.ToString();
                        // polygon has no column in the query, so every model returned by Read
                        // starts with it set to null.
                        model.polygon = null;
                        connectList.Add(model);
                    }
                    reader.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // Only the class name and the exception text are logged; the workflow id and
                    // query are not.
                    LogMessageModel myMessage = new LogMessageModel();
                    myMessage.Location = myClass;
                    myMessage.Message = ex.Message;
                    myMessage.SilentInd = false;
                    LogMessage.Log(myMessage);
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Runs two statements on one connection: it fetches the next ConnectId from the sequence,
        /// then inserts the model under that id. WorkflowId, TaskId and NextTaskId come from the
        /// model, and any ConnectId already in the model is overwritten. On error it logs, sets a
        /// failure message and returns false.
        /// </summary>
        public Boolean Insert(UserAutomationConnectModel model, ref int outConnectId, out String message)
        {
            message = "";
            var query = "INSERT INTO [dbo].[UserAutomationConnect] ( " +
                            "[WorkflowId], [TaskId], [ConnectId], [NextTaskId], " +
                            "[CompanyId], [CreateId], [CreateDate], [UpdateId], [UpdateDate] " +
                        ") VALUES ( " +
                            "@WorkflowId, @TaskId, @ConnectId, @NextTaskId, " +
                            "@CompanyId, @UserId, GETUTCDATE(), @UserId, GETUTCDATE() " +
                        "); ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = connection.CreateCommand();
                    command.Connection = connection;
                    // The sequence value is drawn before the insert and outside any transaction. A
                    // failed insert still consumes the value and leaves model.ConnectId changed.
                    command.CommandText = "SELECT NEXT VALUE FOR [dbo].[SEQ_UserAutomationConnectId]; ";
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read()) model.ConnectId = reader.GetInt32(0);
                    // The reader must be closed before the same connection can run the insert,
                    // since a connection allows only one open reader unless multiple active result
                    // sets are enabled.
                    reader.Close();
                    // The same command is reused for the insert, and its parameter collection is
                    // still empty because the sequence query had none, so SetParameters can add to
                    // it without clearing.
                    command.CommandText = query;
                    SetParameters(command, model);
                    // The affected row count is not checked, so success means only that the insert
                    // did not throw.
                    int rows = command.ExecuteNonQuery();
                    // Success also sets the shared session message in MMLibM.Variables, besides
                    // the out message. The catch path leaves that shared message untouched.
                    MMLibM.Variables.homeReturningMessage = "The schedule is added";
                    connection.Close();
                    // outConnectId is set only after the insert succeeds, so on failure it keeps
                    // the caller's value.
                    outConnectId = model.ConnectId;
                    message = "The connection is added";
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel myMessage = new LogMessageModel();
                    myMessage.Location = myClass;
                    myMessage.Message = ex.Message;
                    myMessage.SilentInd = false;
                    LogMessage.Log(myMessage);
                    message = "The task insert failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Only TaskId, NextTaskId and the update stamp change, and the row is found by company,
        /// workflow and ConnectId. Returns true even when no row matched.
        /// </summary>
        public Boolean Update(UserAutomationConnectModel model, out String message)
        {
            message = "";
            var updateConnect = "UPDATE [dbo].[UserAutomationConnect] " +
                        "SET [TaskId] = @TaskId, [NextTaskId] = @NextTaskId, [UpdateId] = @UserId, [UpdateDate] = GETUTCDATE() " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId AND [ConnectId] = @ConnectId; ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    // SetParameters binds all six names that the UPDATE uses, including @UserId
                    // for the update stamp and @CompanyId from the session.
                    SqlCommand command = new SqlCommand(updateConnect, connection);
                    SetParameters(command, model);
                    int rows = command.ExecuteNonQuery();
                    // rows is 0 when no row has this ConnectId within the current company and the
                    // model's workflow.
                    if (rows > 0) message = "The connection is updated";
                    else message = "The connection did not update";
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel myMessage = new LogMessageModel();
                    myMessage.Location = myClass;
                    myMessage.Message = ex.Message;
                    myMessage.SilentInd = false;
                    LogMessage.Log(myMessage);
                    // A thrown error is the only case that returns false. A missing row is
                    // reported through the message alone.
                    message = "The task update failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Takes plain ids rather than a model and binds its own three parameters. Example: for
        /// inTaskId 7, the links 5→7 and 7→9 in the workflow are both removed, while a link 5→9
        /// stays.
        /// </summary>
        public Boolean DeleteTask(int inWorkflowId, int inTaskId, out String message)
        {
            message = "";
            // Removes every link that starts or ends at the task, so no remaining link refers to
            // it from either side.
            var deleteConnect =
                "DELETE FROM [dbo].[UserAutomationConnect] " +
                "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId AND ( " +
                    "[TaskId] = @TaskId    " +
                    "OR [NextTaskId] = @TaskId " +
                "); ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(deleteConnect, connection);
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", inWorkflowId);
                    // @TaskId is bound once, and the statement tests it against both TaskId and
                    // NextTaskId.
                    command.Parameters.AddWithValue("@TaskId", inTaskId);

                    // Returns true even when nothing was deleted; only the message reports that
                    // case.
                    int rows = command.ExecuteNonQuery();
                    if (rows > 0) message = "The connection is deleted";
                    else message = "The connection did not deleted";
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel myMessage = new LogMessageModel();
                    myMessage.Location = myClass;
                    myMessage.Message = ex.Message;
                    myMessage.SilentInd = false;
                    LogMessage.Log(myMessage);
                    message = "The task delete failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes a single link by its ConnectId, scoped to the current company and the given
        /// workflow.
        /// </summary>
        public Boolean DeleteConnect(int inWorkflowId, int inConnectId, out String message)
        {
            message = "";
            var deleteConnect =
                "DELETE FROM [dbo].[UserAutomationConnect] " +
                "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId AND ConnectId = @ConnectId; ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(deleteConnect, connection);
                    command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    command.Parameters.AddWithValue("@WorkflowId", inWorkflowId);
                    command.Parameters.AddWithValue("@ConnectId", inConnectId);

                    // rows is 0 when the ConnectId is absent, belongs to another workflow or
                    // belongs to another company. The method still returns true, with the "did
                    // not" message.
                    int rows = command.ExecuteNonQuery();
                    if (rows > 0) message = "The connection is deleted";
                    else message = "The connection did not deleted";
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel myMessage = new LogMessageModel();
                    myMessage.Location = myClass;
                    myMessage.Message = ex.Message;
                    myMessage.SilentInd = false;
                    LogMessage.Log(myMessage);
                    message = "The task delete failed";
                    // The failure message reads the same as the one in DeleteTask, so callers
                    // cannot tell from the text which delete failed.
                    return false;
                }
            }
        }

        /// <summary>
        /// CompanyId and UserId come from Variables rather than from the model, so every row is
        /// scoped to and stamped with the current session's company and user.
        /// </summary>
        private void SetParameters(SqlCommand command, UserAutomationConnectModel model)
        {
            command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
            command.Parameters.AddWithValue("@WorkflowId", model.WorkflowId);
            // For Insert this is the value just drawn from the sequence. For Update it picks the
            // row to change.
            command.Parameters.AddWithValue("@ConnectId", model.ConnectId);
            command.Parameters.AddWithValue("@TaskId", model.TaskId);
            command.Parameters.AddWithValue("@NextTaskId", model.NextTaskId);
            // One @UserId fills both CreateId and UpdateId in the insert, and UpdateId alone in
            // the update.
            command.Parameters.AddWithValue("@UserId", MMLibM.Variables.userId);
        }
    }
}
