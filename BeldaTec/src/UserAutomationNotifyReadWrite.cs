/*
 * Reads, batch-saves and edits rows of the UserAutomationNotify table for one workflow, always
 * scoped to the company in MMLibM.Variables.companyId. Read fills a caller-supplied list ordered
 * by task. Insert walks a list in one transaction, deleting unselected rows and inserting selected
 * ones under fresh sequence ids. Update changes the task of one row. SetParameters fills the
 * parameters for all these statements. Each method reports failure through LogMessage and a false
 * return, not by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MMLibD;
using MMLibM;

namespace BeldaTec
{
    public class UserAutomationNotifyReadWrite
    {

        /// <summary>
        /// Written into the Location of every logged message so errors can be traced to this class.
        /// </summary>
        private string myClass = "UserAutomationNotifyReadWrite";

        public Boolean Read(int workflowId, ref List<UserAutomationNotifyModel> notifyList)
        {
            // The list is emptied first, so the caller never sees stale rows; after a failed read
            // it may still hold the rows added before the error.
            notifyList.Clear();
            var query = "SELECT " +
                            "[CompanyId], [NotifyId], [ContactId], [WorkflowId], [TaskId], " +
                            "[DisabledInd], " +
                            "[CreateId], [CreateDate], [UpdateId], [UpdateDate] " +
                        "FROM [dbo].[UserAutomationNotify] " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId ";
            // Rows come grouped by task; within a task they are ordered by NotifyId, then
            // ContactId.
            query += "ORDER BY [TaskId], [NotifyId], [ContactId]; ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(query, connection);
                // The company always comes from MMLibM.Variables.companyId and never from a model.
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@WorkflowId", workflowId);
                try
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    // Every column is read without a null check, so each one is expected to be
                    // non-null in the table.
                    while (reader.Read())
                    {
                        UserAutomationNotifyModel model = new UserAutomationNotifyModel();
                        model.CompanyId = reader.GetInt32(reader.GetOrdinal("CompanyId"));
                        model.NotifyId = reader.GetInt32(reader.GetOrdinal("NotifyId"));
                        model.ContactId = reader.GetInt32(reader.GetOrdinal("ContactId"));
                        model.WorkflowId = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                        model.TaskId = reader.GetInt32(reader.GetOrdinal("TaskId"));
                        model.DisabledInd = reader.GetBoolean(reader.GetOrdinal("DisabledInd"));
                        model.CreateId = reader.GetInt32(reader.GetOrdinal("CreateId"));
                        model.CreateDate = reader.GetDateTime(reader.GetOrdinal("CreateDate"));
                        model.UpdateId = reader.GetInt32(reader.GetOrdinal("UpdateId"));
                        model.UpdateDate = reader.GetDateTime(reader.GetOrdinal("UpdateDate"));
                        notifyList.Add(model);
                    }
                    reader.Close();
                    connection.Close();
                    // An empty result still returns true, with the list left empty.
                    return true;
                }
                catch (Exception ex)
                {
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
        /// Treats the list as the full desired state: a model with Selected false has its row
        /// deleted by NotifyId, and a selected model is inserted as a new row. Because the list is
        /// passed by ref, each selected model gets its new NotifyId written back. An empty list
        /// commits nothing and returns true.
        /// </summary>
        public Boolean Insert(ref List<UserAutomationNotifyModel> model, out String message)
        {
            message = "";
            var queryText = "";
            var insert =
                "INSERT INTO [dbo].[UserAutomationNotify] (" +
                    "[NotifyId], [ContactId], [CompanyId], " +
                    "[WorkflowId], [TaskId], [DisabledInd], " +
                    "[CreateId], [CreateDate], " +
                    "[UpdateId], [UpdateDate]" +
                ") VALUES (" +
                    "@NotifyId, @ContactId, @CompanyId, " +
                    "@WorkflowId, @TaskId, 0, " +
                    "@UserId, GETUTCDATE(), " +
                    "@UserId, GETUTCDATE()" +
                "); ";

            var delete =
                "DELETE FROM [dbo].[UserAutomationNotify] " +
                "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId AND [NotifyId] = @NotifyId; ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                command.Connection = connection;
                // All deletes and inserts share this transaction, so one failing row rolls back
                // the whole batch.
                SqlTransaction transaction = connection.BeginTransaction("InsertNotification");
                command.Transaction = transaction;
                try
                {
                    for (int i = 0; i < model.Count; i++)
                    {
                        if (!model[i].Selected) command.CommandText = delete;
                        else
                        {
                            command.CommandText = "SELECT NEXT VALUE FOR [dbo].[SEQ_UserAutomationNotifyId]; ";
                            // The reader must be closed before ExecuteNonQuery runs on the same
                            // connection and command.
                            SqlDataReader reader = command.ExecuteReader();
                            while (reader.Read()) model[i].NotifyId = reader.GetInt32(0);
                            reader.Close();
                            command.CommandText = insert;
                        }
                        // The command is reused across iterations, so the previous row's
                        // parameters are cleared before adding new ones; otherwise AddWithValue
                        // would add duplicate names.
                        command.Parameters.Clear();
                        SetParameters(command, model[i]);
                        // Captured before execution so the catch block can log the statement that
                        // failed.
                        queryText = command.CommandText;
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    connection.Close();
                    MMLibM.Variables.homeReturningMessage = "The schedule is added";
                    message = "The notification is added";
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel myMessage = new LogMessageModel();
                    myMessage.Location = myClass;
                    myMessage.SilentInd = false;
                    // A failing rollback is logged separately, so the original error is still
                    // logged below with its query.
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (Exception ex2)
                    {
                        myMessage.Message = ex2.Message;
                        LogMessage.Log(myMessage);
                    }
                    connection.Close();
                    myMessage.Message = ex.Message;
                    myMessage.Query = queryText;
                    LogMessage.Log(myMessage);
                    message = "The notifications update has failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Matches the row by company, workflow and NotifyId and changes only TaskId and the update
        /// audit columns. It returns true even when no row matched; only the message tells the two
        /// cases apart. Example: NotifyId 5 absent gives 0 rows, true, "did not update".
        /// </summary>
        public Boolean Update(UserAutomationNotifyModel model, out String message)
        {
            message = "";
            var updateNotify = "UPDATE [dbo].[UserAutomationNotify] " +
                        "SET [TaskId] = @TaskId, [UpdateId] = @UserId, [UpdateDate] = GETUTCDATE() " +
                        "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId AND [NotifyId] = @NotifyId; ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(updateNotify, connection);
                    // SetParameters adds every parameter, including ones this statement does not
                    // reference, such as @ContactId and @DisabledInd.
                    SetParameters(command, model);
                    int rows = command.ExecuteNonQuery();
                    if (rows > 0) message = "The notification is updated";
                    else message = "The notification did not update";
                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel myMessage = new LogMessageModel();
                    myMessage.Location = myClass;
                    myMessage.Message = ex.Message;
                    myMessage.SilentInd = false;
                    LogMessage.Log(myMessage);
                    message = "The task update failed";
                    return false;
                }
            }
        }

        /// <summary>
        /// Shared by Insert and Update. Company and user come from MMLibM.Variables rather than the
        /// model, so a model's CompanyId never reaches the database.
        /// </summary>
        private void SetParameters(SqlCommand command, UserAutomationNotifyModel model)
        {
            command.Parameters.AddWithValue("@NotifyId", model.NotifyId);
            command.Parameters.AddWithValue("@ContactId", model.ContactId);
            command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
            command.Parameters.AddWithValue("@WorkflowId", model.WorkflowId);
            command.Parameters.AddWithValue("@TaskId", model.TaskId);
            command.Parameters.AddWithValue("@DisabledInd", model.DisabledInd);
            command.Parameters.AddWithValue("@UserId", MMLibM.Variables.userId);
        }
    }
}
