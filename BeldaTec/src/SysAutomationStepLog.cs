/*
 * Reads and writes automation step log rows for the current company, which every statement takes
 * from MMLibM.Variables.companyId rather than from the arguments. ReadJob and ReadSteps each fill
 * a caller's list from one query. They turn UTC start times into local display strings using the
 * workflow offset, and work out elapsed time and a status text. ReadSteps also wraps a job's steps
 * in synthetic job start and end rows. Insert adds a row and hands back its identity, which Update
 * later needs to find that row again; both writes trim and cap the message and share
 * SetParameters, and every method logs exceptions and returns false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace BeldaTec
{
    public class SysAutomationStepLog
    {
        /// <summary>
        /// Used as the Location of every error this class logs, so log entries can be traced back
        /// to it.
        /// </summary>
        private string myClass = "SysAutomationStepLog";
        /// <summary>
        /// Fills stepLog with step rows joined to their job, newest first, and stops after
        /// rowsLimit rows. A negative jobLogId or stepLogId, such as the default -1, leaves that
        /// filter out. The limit is checked only after a row is added, so a rowsLimit of zero or
        /// less still returns one row when any row matches. Returns true whenever the query ran,
        /// including when the list ends up empty.
        /// </summary>
        public bool ReadJob(int rowsLimit, ref List<SysAutomationJobReportModel> stepLog, int jobLogId = -1, int stepLogId = -1)
        {
            // Cleared before the query, so rows from an earlier call never leak through. If an
            // exception hits mid-read, rows already added stay in the list while false is
            // returned.
            stepLog.Clear();
            string inputCommand = "SELECT S.[AutomationJobLogId], S.[AutomationStepLogId], S.[WorkflowId], S.[TaskId], S.[StartTime], S.[EndTime], S.[SubmitFailedInd], S.[RespondingInd], S.[HasExitedInd], S.[ExitCode], S.[Message], S.[MessageTrimmedInd], ISNULL(W.[WorkflowName],'') AS [WorkflowName], ISNULL(W.[TimeOffset],'00:00:00') AS [TimeOffset], ISNULL(T.[TaskName],'') AS [TaskName], ISNULL(T.[TaskShortName],'') AS [TaskShortName], ISNULL(T.[TaskType],'') AS [TaskType], J.[ViaLauncherInd], J.[ViaWinServiceInd], J.[JobClosedInd] AS [ClosedInd], J.[JobEndedInd] AS [JobCompletedInd], J.[JobFailedInd] " +
                " FROM [dbo].[SysAutomationStepLog] S INNER JOIN [dbo].[SysAutomationJobLog] J ON J.[CompanyId] = S.[CompanyId] AND J.[AutomationJobLogId] = S.[AutomationJobLogId] LEFT OUTER JOIN [dbo].[UserAutomationWorkflow] W ON W.[CompanyId] = S.[CompanyId] " +
                "                                                 AND W.[WorkflowId] = S.[WorkflowId] LEFT OUTER JOIN [dbo].[UserAutomationTask] T ON T.[CompanyId] = S.[CompanyId] " +
                "                                                 AND T.[WorkflowId] = S.[WorkflowId] " +
                "                                                 AND T.[TaskId] = S.[TaskId] " +
                " WHERE S.[CompanyId] = @CompanyId ";
            // A filter is added only for a non-negative id. Both parameters are still bound below,
            // and a bound parameter that the text never names has no effect.
            if (jobLogId >= 0) inputCommand += "AND S.[AutomationJobLogId] = @AutomationJobLogId ";
            if (stepLogId >= 0) inputCommand += "AND S.[AutomationStepLogId] = @AutomationStepLogId ";
            // Newest start time comes first, with the step id breaking ties, so the rowsLimit cut
            // keeps the most recent steps.
            inputCommand += "ORDER BY S.[StartTime] DESC, S.[AutomationStepLogId]; ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@AutomationJobLogId", jobLogId);
                command.Parameters.AddWithValue("@AutomationStepLogId", stepLogId);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                    {
                        SysAutomationJobReportModel model = new SysAutomationJobReportModel();
                        model.AutomationJobLogId = data.GetInt32(data.GetOrdinal("AutomationJobLogId"));
                        model.WorkflowId = data.GetInt32(data.GetOrdinal("WorkflowId"));
                        model.StartTime = data.GetDateTime(data.GetOrdinal("StartTime"));
                        // StartTime and EndTime are read without a null check. A NULL in either
                        // makes GetDateTime throw, and the catch below turns that into a false
                        // return.
                        model.EndTime = data.GetDateTime(data.GetOrdinal("EndTime"));
                        // The workflow offset comes from a time column minus span24Hours. A
                        // workflow with no offset gets '00:00:00' from ISNULL, which stays zero.
                        model.TimeOffset = data.GetTimeSpan(data.GetOrdinal("TimeOffset"));
                        // Only a non-zero offset is shifted by span24Hours. The zero that ISNULL
                        // supplies for a missing workflow is kept as is, so the local time then
                        // equals the UTC time.
                        if (model.TimeOffset != Constants.zeroTimeSpan) model.TimeOffset -= MMLibD.Constants.span24Hours;
                        model.ShowStartTime = "";
                        // Both display strings use a sortable 24-hour pattern, and ShowStartTime
                        // is left blank. ShowLocalTime adds the adjusted offset: with an offset of
                        // -05:00, a StartTime of 14:30:00 shows as 09:30:00.
                        model.ShowUTCTime = model.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
                        model.ShowLocalTime = (model.StartTime + model.TimeOffset).ToString("yyyy-MM-dd HH:mm:ss");
                        // Lap time defaults to zero with an empty display, and both are filled
                        // only when EndTime is not earlier than StartTime.
                        model.LapsTime = Constants.zeroTimeSpan;
                        model.ShowLapsTime = "";
                        if (model.EndTime >= model.StartTime)
                        {
                            model.LapsTime = model.EndTime - model.StartTime;
                            // The custom format prints the hours component rather than total
                            // hours, plus hundredths of a second. A lap of 1 h 2 min 3.25 s prints
                            // as 01:02:03.25, and a lap of 26 hours shows 02 as its hours.
                            model.ShowLapsTime = model.LapsTime.ToString("hh\\:mm\\:ss\\.ff");
                        }
                        bool viaLauncherInd = data.GetBoolean(data.GetOrdinal("ViaLauncherInd"));
                        bool viaWinServiceInd = data.GetBoolean(data.GetOrdinal("ViaWinServiceInd"));
                        // Launcher wins when both indicators are set, and N/A means neither is
                        // set.
                        if (viaLauncherInd) model.SubmittedVia = "Launcher";
                        else if (viaWinServiceInd) model.SubmittedVia = "Win Service";
                        else model.SubmittedVia = "N/A";
                        // Status comes from the job, not the step, in a fixed precedence: Closed,
                        // then Completed, then Failed, else Submitted. A job flagged both closed
                        // and failed therefore shows Closed.
                        if (data.GetBoolean(data.GetOrdinal("ClosedInd"))) model.Status = "Closed";
                        else if (data.GetBoolean(data.GetOrdinal("JobCompletedInd"))) model.Status = "Completed";
                        else if (data.GetBoolean(data.GetOrdinal("JobFailedInd"))) model.Status = "Failed";
                        else model.Status = "Submitted";
                        // The query's ISNULL turns a missing workflow into an empty WorkflowName,
                        // so GetString never sees a NULL here.
                        model.WorkflowName = data.GetString(data.GetOrdinal("WorkflowName"));
                        model.Message = data.GetString(data.GetOrdinal("Message"));
                        stepLog.Add(model);
                        // Once rowsLimit is reached the loop ends, and the unread rows are dropped
                        // when the reader and connection close.
                        if (stepLog.Count >= rowsLimit)
                        {
                            break;
                        }
                    }
                    data.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // Every failure goes to the shared logger with the exception text and
                    // SilentInd false. The caller learns of it only through the false return.
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds the timeline for one job in a single UNION ALL: the job's step rows plus a
        /// synthetic '(job start)' and '(job end)' row taken from the job log. Rows are ordered by
        /// Sort1, the job id, then Sort2. Sort2 is 0 for the start row, the step id for real steps,
        /// and MAX(step id)+1 over the whole step table for the end row, which places the end row
        /// after every real step. Synthetic rows carry step id 0, task id -1, an empty task type,
        /// exit code 0, false indicators and the job's message.
        /// </summary>
        public bool ReadSteps(int automationJobLogId, ref List<SysAutomationStepReportModel> stepLog)
        {
            // Cleared up front. On failure the list may still hold rows read before the error.
            stepLog.Clear();
            string inputCommand = "SELECT [AutomationJobLogId], [AutomationStepLogId], [WorkflowId], [WorkflowName], [TaskId], [TaskName], [TaskShortName], [TaskType], [StartTime], [EndTime], [TimeOffset], [TimeZone], [SubmitFailedInd], [RespondingInd], [HasExitedInd], [ExitCode], [Message] " +
                "FROM ( " +
                "SELECT L.[CompanyId], L.[AutomationJobLogId], L.[AutomationStepLogId], L.[WorkflowId], L.[TaskId], W.[WorkflowName], T.[TaskName], T.[TaskShortName], T.[TaskType], L.[StartTime], L.[EndTime], ISNULL(W.[TimeOffset],'00:00:00') AS [TimeOffset], ISNULL(W.[TimeZone],'') AS [TimeZone], L.[SubmitFailedInd], L.[RespondingInd], L.[HasExitedInd], L.[ExitCode], L.[Message], L.[AutomationJobLogId] [Sort1], L.[AutomationStepLogId] [Sort2] " +
                "FROM [dbo].[SysAutomationStepLog] L LEFT OUTER JOIN [dbo].[UserAutomationWorkflow] W " +
                "     ON W.[CompanyId] = L.[CompanyId] " +
                "	AND W.[WorkflowId] = L.[WorkflowId] LEFT OUTER JOIN [dbo].[UserAutomationTask] T " +
                "     ON T.[CompanyId] = L.[CompanyId] " +
                "	AND T.[WorkflowId] = L.[WorkflowId] " +
                "    AND T.[TaskId] = L.[TaskId] " +
                "UNION ALL " +
                "SELECT J.[CompanyId], J.[AutomationJobLogId], 0 [StepId], J.[WorkflowId], -1 [TaskId], W.[WorkflowName], '(job start)' [TaskName], '(job start)' [TaskShortName], '', J.[StartTime], J.[StartTime], " +
                "ISNULL(W.[TimeOffset],'00:00:00') AS [TimeOffset], ISNULL(W.[TimeZone],'') AS [TimeZone], CAST(0 AS BIT), CAST(0 AS BIT), CAST(0 AS BIT), 0, J.[Message], J.[AutomationJobLogId] [Sort1], 0 [Sort2] " +
                "FROM [dbo].[SysAutomationJobLog] J LEFT OUTER JOIN [dbo].[UserAutomationWorkflow] W " +
                "     ON W.[CompanyId] = J.[CompanyId] " +
                "	AND W.[WorkflowId] = J.[WorkflowId] " +
                "UNION ALL " +
                "SELECT J.[CompanyId], J.[AutomationJobLogId], 0 [StepId], J.[WorkflowId], -1 [TaskId], W.[WorkflowName], '(job end)' [TaskName], '(job end)' [TaskShortName], '', J.[EndTime], J.[EndTime], " +
                "ISNULL(W.[TimeOffset],'00:00:00') AS [TimeOffset], ISNULL(W.[TimeZone],'') AS [TimeZone], CAST(0 AS BIT), CAST(0 AS BIT), CAST(0 AS BIT), 0, J.[Message], J.[AutomationJobLogId] [Sort1], (SELECT MAX([AutomationStepLogId]) + 1 FROM [dbo].[SysAutomationStepLog]) [Sort2] " +
                "FROM [dbo].[SysAutomationJobLog] J LEFT OUTER JOIN [dbo].[UserAutomationWorkflow] W " +
                "     ON W.[CompanyId] = J.[CompanyId] " +
                "	AND W.[WorkflowId] = J.[WorkflowId] )" +
                " X WHERE [CompanyId] = @CompanyId " +
                " AND [AutomationJobLogId] = @AutomationJobLogId " +
                " ORDER BY [Sort1], [Sort2]; ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                // Both parameters filter the outer SELECT, so step rows and the two synthetic rows
                // share the same company and job scope.
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@AutomationJobLogId", automationJobLogId);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    while (data.Read())
                    {
                        SysAutomationStepReportModel model = new SysAutomationStepReportModel();
                        model.AutomationJobLogId = data.GetInt32(data.GetOrdinal("AutomationJobLogId"));
                        model.AutomationStepLogId = data.GetInt32(data.GetOrdinal("AutomationStepLogId"));
                        model.WorkflowId = data.GetInt32(data.GetOrdinal("WorkflowId"));
                        model.TaskId = data.GetInt32(data.GetOrdinal("TaskId"));
                        model.WorkflowName = data.GetString(data.GetOrdinal("WorkflowName"));
                        model.TaskName = data.GetString(data.GetOrdinal("TaskName"));
                        model.TaskShortName = data.GetString(data.GetOrdinal("TaskShortName"));
                        model.TaskType = data.GetString(data.GetOrdinal("TaskType"));
                        model.StartTime = data.GetDateTime(data.GetOrdinal("StartTime"));
                        model.ShowUTCTime = model.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
                        model.TimeOffset = data.GetTimeSpan(data.GetOrdinal("TimeOffset"));
                        // Uses the same offset rule as ReadJob: a non-zero offset is shifted by
                        // span24Hours and a zero one is left alone.
                        if (model.TimeOffset != Constants.zeroTimeSpan) model.TimeOffset -= MMLibD.Constants.span24Hours;
                        model.ShowLocalTime = (model.StartTime + model.TimeOffset).ToString("yyyy-MM-dd HH:mm:ss");
                        // The synthetic start row has EndTime equal to StartTime, which gives a
                        // lap of 00:00:00.00. The end row likewise uses the job end time for both
                        // columns.
                        model.EndTime = data.GetDateTime(data.GetOrdinal("EndTime"));
                        // Unlike ReadJob, LapsTime and ShowLapsTime get no defaults here. When
                        // EndTime is earlier than StartTime they keep whatever the new model
                        // already holds.
                        if (model.EndTime >= model.StartTime)
                        {
                            model.LapsTime = model.EndTime - model.StartTime;
                            model.ShowLapsTime = model.LapsTime.ToString("hh\\:mm\\:ss\\.ff");
                        }
                        model.TimeZone = data.GetString(data.GetOrdinal("TimeZone"));
                        model.SubmitFailedInd = data.GetBoolean(data.GetOrdinal("SubmitFailedInd"));
                        model.RespondingInd = data.GetBoolean(data.GetOrdinal("RespondingInd"));
                        model.HasExitedInd = data.GetBoolean(data.GetOrdinal("HasExitedInd"));
                        // ExitCode is stored as a 64-bit value, because SetParameters widens the
                        // uint to long, and is narrowed back here. An exit code above
                        // int.MaxValue, such as 3000000000, therefore comes back unchanged instead
                        // of negative.
                        model.ExitCode = (uint)data.GetInt64(data.GetOrdinal("ExitCode"));
                        model.Message = data.GetString(data.GetOrdinal("Message"));
                        model.Status = "";
                        // A submit failure outranks everything, then an exited step, then
                        // RespondingInd. With no indicator set, as on the synthetic rows, the
                        // status is Submitted.
                        if (model.SubmitFailedInd) model.Status = "Submission Failed";
                        else if (model.HasExitedInd) model.Status = "Exited";
                        else if (model.RespondingInd) model.Status = "Not Responding";
                        else model.Status = "Submitted";
                        // ShowExitCode is assigned only for exited steps, so the 0 of an
                        // unfinished step or a synthetic row is not displayed.
                        if (model.HasExitedInd) model.ShowExitCode = model.ExitCode.ToString();
                        stepLog.Add(model);
                    }
                    data.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a step row and writes the new identity into model.AutomationStepLogId through the
        /// ref parameter; a later Update must pass that id back. model.Message must not be null,
        /// because the Trim below runs outside the try and a null would throw to the caller instead
        /// of returning false.
        /// </summary>
        public bool Insert(ref SysAutomationStepLogModel model)
        {
            // The flag is reset on every call, so a model reused after an earlier, longer message
            // does not keep a stale true.
            model.MessageTrimmedInd = false;
            // Messages are trimmed and capped at 1000 characters, and the full text over that
            // length is logged silently first so it is not lost. For a 1500-character message, the
            // first 1000 characters are stored and MessageTrimmedInd is set.
            model.Message = model.Message.Trim();
            if (model.Message.Length > 1000)
                MMLibM.LogMessage.Log(new MMLibD.LogMessageModel { Location = myClass, Message = model.Message, SilentInd = true });
            if (model.Message.Length > 1000)
            {
                model.Message = model.Message.Substring(0, 1000);
                model.MessageTrimmedInd = true;
            }
            // CreateId and UpdateId both take @UpdateId. Both dates come from the server's UTC
            // clock, not the client's.
            string inputCommand = "INSERT INTO [dbo].[SysAutomationStepLog] " +
                " ( " +
                " [CompanyId], [AutomationJobLogId], [WorkflowId], [TaskId], [StartTime], [EndTime], [SubmitFailedInd], [RespondingInd], [HasExitedInd], [ExitCode], [Message], [MessageTrimmedInd], [CreateId], [CreateDate], [UpdateId], [UpdateDate] " +
                " ) VALUES ( " +
                " @CompanyId, @AutomationJobLogId, @WorkflowId, @TaskId, @StartTime, @EndTime, @SubmitFailedInd, @RespondingInd, @HasExitedInd, @ExitCode, @Message, @MessageTrimmedInd, @UpdateId, GETUTCDATE(), @UpdateId, GETUTCDATE() " +
                " ); SELECT CAST(SCOPE_IDENTITY() AS INT); ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(inputCommand, connection);
                    // SetParameters binds every column parameter, including @AutomationStepLogId,
                    // which this INSERT does not use.
                    SetParameters(command, model);
                    // The insert and the id read run in one batch, so the id is that of the row
                    // inserted here.
                    SqlDataReader data = command.ExecuteReader();
                    // The batch returns a single row holding the new id, and reading it sets the
                    // id on the caller's model.
                    while (data.Read())
                        model.AutomationStepLogId = data.GetInt32(0);
                    data.Close();
                    connection.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Records a step's outcome on an existing row, found by company and AutomationStepLogId.
        /// Only EndTime, the responding and exited indicators, exit code, message and audit columns
        /// change; StartTime, workflow, task and SubmitFailedInd keep their inserted values.
        /// Returns false without logging when no row matched, and logs when the statement throws.
        /// </summary>
        public bool Update(SysAutomationStepLogModel model)
        {
            model.MessageTrimmedInd = false;
            // Applies the same trim-and-cap rule as Insert, including the silent log of any full
            // text over 1000 characters.
            model.Message = model.Message.Trim();
            if (model.Message.Length > 1000)
                MMLibM.LogMessage.Log(new MMLibD.LogMessageModel { Location = myClass, Message = model.Message, SilentInd = true });
            if (model.Message.Length > 1000)
            {
                model.Message = model.Message.Substring(0, 1000);
                model.MessageTrimmedInd = true;
            }
            string inputCommand = "UPDATE [dbo].[SysAutomationStepLog] SET " +
                " [EndTime] = @EndTime, [RespondingInd] = @RespondingInd, [HasExitedInd] = @HasExitedInd, [ExitCode] = @ExitCode, [Message] = @Message, [MessageTrimmedInd] = @MessageTrimmedInd, [UpdateId] = @UpdateId, [UpdateDate] = GETUTCDATE() " +
                " WHERE [CompanyId] = @CompanyId " +
                " AND [AutomationStepLogId] = @AutomationStepLogId; ";
            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(inputCommand, connection);
                    SetParameters(command, model);
                    int count = command.ExecuteNonQuery();
                    connection.Close();
                    // Zero rows affected means the id or company did not match. That case is
                    // reported only through the return value.
                    if (count == 0) return false;
                    return true;
                }
                catch (Exception ex)
                {
                    MMLibD.LogMessageModel logMessageModel = new MMLibD.LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    MMLibM.LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Binds one parameter set for both Insert and Update, and each statement uses only the
        /// names it contains. Company and user come from MMLibM.Variables rather than the model.
        /// ExitCode is widened to long so the full uint range fits the signed parameter.
        /// </summary>
        private void SetParameters(SqlCommand command, SysAutomationStepLogModel model)
        {
            command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
            command.Parameters.AddWithValue("@AutomationJobLogId", model.AutomationJobLogId );
            command.Parameters.AddWithValue("@AutomationStepLogId", model.AutomationStepLogId );
            command.Parameters.AddWithValue("@WorkflowId", model.WorkflowId );
            command.Parameters.AddWithValue("@TaskId", model.TaskId );
            command.Parameters.AddWithValue("@StartTime", model.StartTime );
            command.Parameters.AddWithValue("@EndTime", model.EndTime );
            command.Parameters.AddWithValue("@SubmitFailedInd", model.SubmitFailedInd );
            command.Parameters.AddWithValue("@RespondingInd", model.RespondingInd );
            command.Parameters.AddWithValue("@HasExitedInd", model.HasExitedInd );
            command.Parameters.AddWithValue("@ExitCode", (long)model.ExitCode );
            command.Parameters.AddWithValue("@Message", model.Message );
            command.Parameters.AddWithValue("@MessageTrimmedInd", model.MessageTrimmedInd );
            command.Parameters.AddWithValue("@UpdateId", MMLibM.Variables.userId );
        }
    }
}
