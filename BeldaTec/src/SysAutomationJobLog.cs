/*
 * Lists, adds and updates job log rows in SQL Server, opening a connection per call from
 * Constants.automationConnectionString. Read builds its SELECT by appending optional filters to a
 * fixed base and joins each row to its workflow for name and time offset. It then turns flags and
 * times into display text. Insert and Update share SetParameters and first cap Message at 1000
 * characters. Insert then reads the new identity back so the same model can later go to Update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MMLibD;
using MMLibM;

namespace BeldaTec
{
    /// <summary>
    /// Reads and writes [SysAutomationJobLog] rows for the current company only, as every statement
    /// filters or stamps MMLibM.Variables.companyId. Database errors are logged through LogMessage and
    /// reported as a false return rather than thrown.
    /// </summary>
    public class SysAutomationJobLog
    {
        /// <summary>
        /// Fills automationLog, cleared first, with report rows, newest first. Each filter applies
        /// only when its argument is in range: daysLimit above 0, fromDate before toDate, and ids
        /// of 0 or more. The -1 defaults skip the id filters.
        /// </summary>
        public bool Read(int rowsLimit, int daysLimit, DateTime fromDate, DateTime toDate, ref List<SysAutomationJobReportModel> automationLog,
                         int automationJobLogId = -1, int workflowId = -1)
        {
            automationLog.Clear();

            // Zero means the default cap of 5000 rows. A negative rowsLimit sets no cap, since the
            // check at the end of the loop applies only above 0.
            if (rowsLimit == 0)
                rowsLimit = 5000;

            // The LEFT OUTER JOIN keeps log rows whose workflow is missing; ISNULL gives them an
            // empty name and a zero offset, which the reader leaves unshifted.
            string commandText = "SELECT L.[AutomationJobLogId], L.[WorkflowId], L.[ViaLauncherInd], L.[ViaWinServiceInd], L.[StartTime], L.[EndTime], " +
                                 "L.[JobEndedInd], L.[JobFailedInd], L.[JobClosedInd], L.[Message], " +
                                 "ISNULL(W.[WorkflowName],'') AS [WorkflowName], ISNULL(W.[TimeOffset],'00:00:00') AS [TimeOffset] " +
                                 "FROM [dbo].[SysAutomationJobLog] L LEFT OUTER JOIN [dbo].[UserAutomationWorkflow] W ON W.[CompanyId] = L.[CompanyId] " +
                                 "                                                AND W.[WorkflowId] = L.[WorkflowId] " +
                                 "WHERE L.[CompanyId] = @CompanyId ";

            // daysSpan is built for any daysLimit, but @TimeLimit only matters once its clause is
            // appended: daysLimit 7 keeps rows that started or ended within seven days before UTC
            // now.
            TimeSpan daysSpan = new TimeSpan(daysLimit, 0, 0, 0, 0);
            DateTime timeLimit = DateTime.UtcNow - daysSpan;
            if (daysLimit > 0)
                commandText += "AND ( L.[StartTime] > @TimeLimit   OR  L.[EndTime] > @TimeLimit ) ";
            // A row passes when it starts or ends after fromDate and ends before toDate; equal or
            // reversed dates drop the whole range filter.
            if (fromDate < toDate)
                commandText += "AND ( L.[StartTime] > @FromDate   OR  L.[EndTime] > @FromDate ) AND L.[EndTime] < @ToDate ";
            if (automationJobLogId >= 0)
                commandText += "AND L.[AutomationJobLogId] = @AutomationJobLogId ";
            if (workflowId >= 0)
                commandText += "AND L.[WorkflowId] = @WorkflowId ";
            // StartTime descending puts the newest first, and AutomationJobLogId orders rows with
            // the same start.
            commandText += "ORDER BY L.[StartTime] DESC, L.[AutomationJobLogId]; ";
            

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(commandText, connection);

                // Every parameter is added whatever clauses were appended; those the text does not
                // name have no effect on the rows returned.
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                command.Parameters.AddWithValue("@TimeLimit", timeLimit);
                command.Parameters.AddWithValue("@FromDate", fromDate);
                command.Parameters.AddWithValue("@ToDate", toDate);
                command.Parameters.AddWithValue("@AutomationJobLogId", automationJobLogId);
                command.Parameters.AddWithValue("@WorkflowId", workflowId);

                try
                {
                    connection.Open();

                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        SysAutomationJobReportModel model = new SysAutomationJobReportModel();
                        // These Get calls have no DBNull checks, so a NULL in a column without
                        // ISNULL throws and ends in the catch below.
                        model.AutomationJobLogId = reader.GetInt32(reader.GetOrdinal("AutomationJobLogId"));
                        model.WorkflowId = reader.GetInt32(reader.GetOrdinal("WorkflowId"));
                        model.StartTime = reader.GetDateTime(reader.GetOrdinal("StartTime"));
                        model.EndTime = reader.GetDateTime(reader.GetOrdinal("EndTime"));
                        // The stored TimeOffset is reduced by MMLibD.Constants.span24Hours to give
                        // the offset that is added to the UTC start time below; zero is stored unshifted.
                        model.TimeOffset = reader.GetTimeSpan(reader.GetOrdinal("TimeOffset"));
                        if (model.TimeOffset != Constants.zeroTimeSpan) model.TimeOffset -= MMLibD.Constants.span24Hours;
                        // ShowUTCTime is the stored StartTime as is. ShowLocalTime adds the
                        // shifted offset, so an offset of -5 hours turns a 14:00 start into 09:00.
                        model.ShowUTCTime = model.StartTime.ToString("yyyy-MM-dd HH:mm:ss");
                        model.ShowLocalTime = (model.StartTime + model.TimeOffset).ToString("yyyy-MM-dd HH:mm:ss");
                        model.ShowStartTime = "";
                        model.LapsTime = Constants.zeroTimeSpan;
                        model.ShowLapsTime = "";
                        // Only an end at or after the start gives a laps time; otherwise LapsTime
                        // stays zero and ShowLapsTime empty.
                        if (model.EndTime >= model.StartTime)
                        {
                            model.LapsTime = model.EndTime - model.StartTime;
                            // Prints hours, minutes, seconds and hundredths, with the hundredths
                            // cut rather than rounded: 1 h 2 min 3.456 s shows as 01:02:03.45.
                            model.ShowLapsTime = model.LapsTime.ToString("hh\\:mm\\:ss\\.ff");
                        }
                        bool viaLauncherInd = reader.GetBoolean(reader.GetOrdinal("ViaLauncherInd"));
                        bool viaWinServiceInd = reader.GetBoolean(reader.GetOrdinal("ViaWinServiceInd"));
                        // ViaLauncherInd wins when both flags are set; neither set gives N/A.
                        if (viaLauncherInd == true)
                            model.SubmittedVia = "Launcher";
                        else
                            if (viaWinServiceInd == true)
                                model.SubmittedVia = "Win Service";
                            else
                                model.SubmittedVia = "N/A";
                        // JobEndedInd wins over the other flags. A failed row reads Closed when
                        // JobClosedInd is also set and Failed otherwise. A row neither ended nor
                        // failed reads Submitted.
                        if (reader.GetBoolean(reader.GetOrdinal("JobEndedInd")) == true)
                            model.Status = "Ended";
                        else
                            if (reader.GetBoolean(reader.GetOrdinal("JobFailedInd")) == true)
                                if (reader.GetBoolean(reader.GetOrdinal("JobClosedInd")) == true)
                                    model.Status = "Closed";
                                else
                                    model.Status = "Failed";
                            else
                                model.Status = "Submitted";
                        model.WorkflowName = reader.GetString(reader.GetOrdinal("WorkflowName"));
                        model.Message = reader.GetString(reader.GetOrdinal("Message"));

                        automationLog.Add(model);
                        if (rowsLimit > 0 && automationLog.Count >= rowsLimit)
                            break;
                    }
                    reader.Close();
                    connection.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    // Logged with SilentInd false. Rows added before the failure stay in
                    // automationLog.
                    LogMessageModel logMessageModel = new LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a log row and writes the new id back into model. CreateId and UpdateId both take
        /// MMLibM.Variables.userId, and both dates come from the server's UTC clock.
        /// </summary>
        public bool Insert(ref SysAutomationJobLogModel model)
        {
            model.MessageTrimmedInd = false;
            model.Message = model.Message.Trim();
            // A message over 1000 characters goes to LogMessage in full with SilentInd true before
            // it is cut: 1500 characters store the first 1000 and set MessageTrimmedInd.
            if (model.Message.Length > 1000)
                LogMessage.Log(new LogMessageModel { Location = myClass, Message = model.Message, SilentInd = true });
            if (model.Message.Length > 1000)
            {
                model.Message = model.Message.Substring(0, 1000);
                model.MessageTrimmedInd = true;
            }

            string commandText = "INSERT INTO [dbo].[SysAutomationJobLog] ( [CompanyId], [WorkflowId], [ViaLauncherInd], [ViaWinServiceInd], [StartTime], [EndTime], [JobEndedInd], [JobFailedInd], [JobClosedInd], " +
                                                                           "[Message], [MessageTrimmedInd], [CreateId], [CreateDate], [UpdateId], [UpdateDate] ) " +
                                 "VALUES ( @CompanyId, @WorkflowId, @ViaLauncherInd, @ViaWinServiceInd, @StartTime, @EndTime, @JobEndedInd, @JobFailedInd, @JobClosedInd, " +
                                 "@Message, @MessageTrimmedInd, @UpdateId, GETUTCDATE(), @UpdateId, GETUTCDATE() ); ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();

                    SqlCommand command = new SqlCommand(commandText, connection);
                    SetParameters(command, model);

                    int rows = command.ExecuteNonQuery();

                    // Finally read to retrieve new AutomationJobLogId 
                    command.CommandText = "SELECT CAST(@@IDENTITY AS INT); ";

                    // The same command and connection run this statement, and @@IDENTITY gives the
                    // last identity value produced on that connection. If no row comes back,
                    // model.AutomationJobLogId keeps its earlier value.
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                        model.AutomationJobLogId = reader.GetInt32(0);
                    reader.Close();

                    connection.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel logMessageModel = new LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Rewrites only the end state: EndTime, the ended, failed and closed flags, Message and
        /// the update stamp. StartTime, WorkflowId and the via flags stay as inserted. The row is
        /// matched by company and model.AutomationJobLogId, so the model needs the id that Insert
        /// set.
        /// </summary>
        public bool Update(SysAutomationJobLogModel model)
        {
            model.MessageTrimmedInd = false;
            model.Message = model.Message.Trim();
            if (model.Message.Length > 1000)
                LogMessage.Log(new LogMessageModel { Location = myClass, Message = model.Message, SilentInd = true });
            if (model.Message.Length > 1000)
            {
                model.Message = model.Message.Substring(0, 1000);
                model.MessageTrimmedInd = true;
            }

            string commandText = "UPDATE [dbo].[SysAutomationJobLog] SET " +
                                 "[EndTime] = @EndTime, [JobEndedInd] = @JobEndedInd, [JobFailedInd] = @JobFailedInd, [JobClosedInd] = @JobClosedInd, " +
                                 "[Message] = @Message, [MessageTrimmedInd] = @MessageTrimmedInd, " +
                                 "[UpdateId] = @UpdateId, [UpdateDate] = GETUTCDATE() " +
                                 "WHERE [CompanyId] = @CompanyId AND [AutomationJobLogId] = @AutomationJobLogId; ";

            using (SqlConnection connection = new SqlConnection(Constants.automationConnectionString))
            {
                try
                {
                    connection.Open();

                    SqlCommand command = new SqlCommand(commandText, connection);
                    SetParameters(command, model);

                    int rows = command.ExecuteNonQuery();

                    connection.Close();

                    // No matching row gives false without logging, unlike a database error, which
                    // is logged in the catch.
                    if (rows == 0)
                        return false;

                    return true;
                }
                catch (Exception ex)
                {
                    LogMessageModel logMessageModel = new LogMessageModel();
                    logMessageModel.Location = myClass;
                    logMessageModel.Message = ex.Message;
                    logMessageModel.SilentInd = false;
                    LogMessage.Log(logMessageModel);
                    return false;
                }
            }
        }

        /// <summary>
        /// Used by both Insert and Update, each of which names only some of these parameters.
        /// CompanyId and UpdateId come from MMLibM.Variables, so the model's own CompanyId and
        /// UpdateId are never sent.
        /// </summary>
        private void SetParameters(SqlCommand command, SysAutomationJobLogModel model)
        {
            command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
            command.Parameters.AddWithValue("@AutomationJobLogId", model.AutomationJobLogId);
            command.Parameters.AddWithValue("@WorkflowId", model.WorkflowId);
            command.Parameters.AddWithValue("@ViaLauncherInd", model.ViaLauncherInd);
            command.Parameters.AddWithValue("@ViaWinServiceInd", model.ViaWinServiceInd);
            command.Parameters.AddWithValue("@StartTime", model.StartTime);
            command.Parameters.AddWithValue("@EndTime", model.EndTime);
            command.Parameters.AddWithValue("@JobEndedInd", model.JobEndedInd);
            command.Parameters.AddWithValue("@JobFailedInd", model.JobFailedInd);
            command.Parameters.AddWithValue("@JobClosedInd", model.JobClosedInd);
            command.Parameters.AddWithValue("@Message", model.Message);
            command.Parameters.AddWithValue("@MessageTrimmedInd", model.MessageTrimmedInd);
            command.Parameters.AddWithValue("@UpdateId", MMLibM.Variables.userId);
        }

        private string myClass = "SysAutomationJobLog";
    }
}
