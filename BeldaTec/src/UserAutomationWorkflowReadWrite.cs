/*
 * Reads and writes rows of the UserAutomationWorkflow table, and reads the task links of one
 * workflow, for the company held in MMLibM.Variables.companyId. Each public method builds SQL text
 * with named parameters and opens its own connection from Constants.automationConnectionString. On
 * any exception it logs the message under myClass and returns false instead of throwing. Insert
 * and Update share setParameters, so its parameter names must match the placeholders in both
 * statements. setParameters and Read apply opposite TimeOffset shifts, so a value written and then
 * read comes back as it was. The read methods fill a list the caller passes by ref, and Insert,
 * Update and TidyUp also report a user-facing text through an out message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MMLibD;
using MMLibM;

namespace BeldaTec {
    /// <summary>
    /// This is data access for UserAutomationWorkflow rows. Every call opens its own connection and
    /// scopes its rows to MMLibM.Variables.companyId, except the outer DELETE in TidyUp. Errors are logged
    /// and reported as false rather than thrown.
    /// </summary>
    public class UserAutomationWorkflowReadWrite {
        /// <summary>
        /// Passed as the log Location by every catch block, so each error logged from this class
        /// carries this value.
        /// </summary>
        private string myClass = "UserAutomationWorkflowReadWrite";

        //  ==========  Read  ==========

        //  user automation workflow

        public bool Read(int workflowId, bool activeOnly, bool viaLauncher, bool viaWinService, ref List<UserAutomationWorkflowModel> workflowList) {
            // The list is cleared before the query runs, so it holds only this call's rows. If an
            // exception is raised partway through reading, the rows added before it stay in the
            // list and false is returned.
            workflowList.Clear();
            // The LEFT JOIN keeps workflows whose FrequencyId has no matching
            // SetupAutomationFrequency row, and ISNULL turns their missing keyword into an empty
            // string. The base WHERE clause always filters by company, and each condition appended
            // below must begin with AND and end with a space so the pieces join into valid SQL.
            string comText = "SELECT W.[CompanyId], W.[WorkflowId], W.[WorkflowName], W.[ViaLauncherInd], W.[ViaWinServiceInd], W.[Description], W.[SingleTaskInd], W.[TriggerBy], W.[TriggerFolder], W.[TriggerFile], W.[TriggerFileDeleteInd], W.[TriggerDeleteAtEndInd], W.[TriggerArchive], W.[TriggerWorkflowId], W.[FrequencyId], W.[RunDateTime], W.[TimeZone], W.[TimeOffset], W.[CurrentDateTime], W.[EndDateTime], W.[IntervalMonths], W.[IntervalWeeks], W.[IntervalDays], W.[IntervalHours], W.[IntervalMinutes], W.[ConcurrentRunInd], W.[OverrunWarningAfter], W.[OverrunTerminateAfter], W.[FailIgnoreInd], W.[FailSuspendInd], W.[FailNotifyByTextInd], W.[FailNotifyByEmailInd], W.[FailNotifyBySoundInd], W.[FailSoundId], W.[FailSoundFile], W.[FailUseDefaultContactsInd], W.[MissedIgnoreInd], W.[MissedRunCatchUpInd], W.[BuildFailedInd], W.[DraftInd], W.[CompletedInd], W.[SuspendedInd], W.[DisabledInd], W.[CreateId], W.[CreateDate], W.[UpdateId], W.[UpdateDate], ISNULL(F.[FrequencyKeyword],'') AS [FrequencyKeyword] FROM [dbo].[UserAutomationWorkflow] W LEFT OUTER JOIN [dbo].[SetupAutomationFrequency] F ON F.[FrequencyId] = W.[FrequencyId] WHERE W.[CompanyId] = @CompanyId ";
            // A negative workflowId returns every workflow of the company, and 0 or more limits
            // the result to that one id. @WorkflowId is still added below when the text does not
            // use it, and SQL Server ignores a supplied parameter that the statement does not
            // reference.
            if (workflowId >= 0) comText += "AND W.[WorkflowId] = @WorkflowId ";
            // Keeps only rows that are not completed, not suspended and not disabled. A workflow
            // marked by Complete drops out of this filter.
            if (activeOnly) comText += "AND W.[CompletedInd] = 0 AND W.[SuspendedInd] = 0 AND W.[DisabledInd] = 0 ";
            // The two channel flags pick the filter: launcher only, service only, or either one
            // when both are true. With both false no channel condition is added, so workflows of
            // every channel are returned. For example viaLauncher=true and viaWinService=false
            // returns rows with ViaLauncherInd = 1, whatever their ViaWinServiceInd is.
            if (viaLauncher && !viaWinService) comText += "AND W.[ViaLauncherInd] = 1 ";
            if (viaWinService && !viaLauncher) comText += "AND W.[ViaWinServiceInd] = 1 ";
            if (viaLauncher && viaWinService) comText += "AND ( W.[ViaLauncherInd] = 1  " +
                                                         " OR W.[ViaWinServiceInd] = 1 ) ";
            // Rows are added to the list in ascending WorkflowId order.
            comText += "ORDER BY W.[WorkflowId]; ";
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                SqlCommand com = new SqlCommand(comText, con);
                com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                com.Parameters.AddWithValue("@WorkflowId", workflowId);
                // Open is inside the try, so a connection failure is logged and reported as false
                // in the same way as a query error.
                try {
                    con.Open();
                    // Each column is found by name through GetOrdinal, so the mapping does not
                    // depend on the order of the SELECT list. A column renamed or aliased in the
                    // SELECT must be renamed here too.
                    SqlDataReader dr = com.ExecuteReader();
                    while (dr.Read()) {
                        UserAutomationWorkflowModel model = new UserAutomationWorkflowModel();
                        model.CompanyId = dr.GetInt32(dr.GetOrdinal("CompanyId"));
                        model.WorkflowId = dr.GetInt32(dr.GetOrdinal("WorkflowId"));
                        model.WorkflowName = dr.GetString(dr.GetOrdinal("WorkflowName"));
                        model.ViaLauncherInd = dr.GetBoolean(dr.GetOrdinal("ViaLauncherInd"));
                        model.ViaWinServiceInd = dr.GetBoolean(dr.GetOrdinal("ViaWinServiceInd"));
                        model.Description = dr.GetString(dr.GetOrdinal("Description"));
                        model.SingleTaskInd = dr.GetBoolean(dr.GetOrdinal("SingleTaskInd"));
                        model.TriggerBy = dr.GetString(dr.GetOrdinal("TriggerBy"));
                        model.TriggerFolder = dr.GetString(dr.GetOrdinal("TriggerFolder"));
                        model.TriggerFile = dr.GetString(dr.GetOrdinal("TriggerFile"));
                        model.TriggerFileDeleteInd = dr.GetBoolean(dr.GetOrdinal("TriggerFileDeleteInd"));
                        model.TriggerDeleteAtEndInd = dr.GetBoolean(dr.GetOrdinal("TriggerDeleteAtEndInd"));
                        model.TriggerArchive = dr.GetString(dr.GetOrdinal("TriggerArchive"));
                        model.TriggerWorkflowId = dr.GetInt32(dr.GetOrdinal("TriggerWorkflowId"));
                        // FrequencyId, the interval counts and FailSoundId are read with GetInt16,
                        // so their columns must be smallint. Any other column type makes the typed
                        // getter throw, and then the whole read returns false.
                        model.FrequencyId = dr.GetInt16(dr.GetOrdinal("FrequencyId"));
                        model.RunDateTime = dr.GetDateTime(dr.GetOrdinal("RunDateTime"));
                        model.TimeZone = dr.GetString(dr.GetOrdinal("TimeZone"));
                        model.TimeOffset = dr.GetTimeSpan(dr.GetOrdinal("TimeOffset"));
                        // Reverses the shift added in setParameters: a nonzero offset was stored
                        // with span24Hours added, so that span is subtracted here. If span24Hours
                        // is one day, an offset of -05:00 is saved as 19:00:00 and read back as
                        // 19:00 - 24:00 = -05:00. A zero offset is neither shifted on write nor on
                        // read.
                        if (model.TimeOffset != Constants.zeroTimeSpan) model.TimeOffset -= MMLibD.Constants.span24Hours; // lower DB limit is '00:00:00.0000000'
                        model.CurrentDateTime = dr.GetDateTime(dr.GetOrdinal("CurrentDateTime"));
                        model.EndDateTime = dr.GetDateTime(dr.GetOrdinal("EndDateTime"));
                        model.IntervalMonths = dr.GetInt16(dr.GetOrdinal("IntervalMonths"));
                        model.IntervalWeeks = dr.GetInt16(dr.GetOrdinal("IntervalWeeks"));
                        model.IntervalDays = dr.GetInt16(dr.GetOrdinal("IntervalDays"));
                        model.IntervalHours = dr.GetInt16(dr.GetOrdinal("IntervalHours"));
                        model.IntervalMinutes = dr.GetInt16(dr.GetOrdinal("IntervalMinutes"));
                        model.ConcurrentRunInd = dr.GetBoolean(dr.GetOrdinal("ConcurrentRunInd"));
                        model.OverrunWarningAfter = dr.GetTimeSpan(dr.GetOrdinal("OverrunWarningAfter"));
                        model.OverrunTerminateAfter = dr.GetTimeSpan(dr.GetOrdinal("OverrunTerminateAfter"));
                        model.MissedIgnoreInd = dr.GetBoolean(dr.GetOrdinal("MissedIgnoreInd"));
                        model.MissedRunCatchUpInd = dr.GetBoolean(dr.GetOrdinal("MissedRunCatchUpInd"));
                        model.FailIgnoreInd = dr.GetBoolean(dr.GetOrdinal("FailIgnoreInd"));
                        model.FailNotifyByTextInd = dr.GetBoolean(dr.GetOrdinal("FailNotifyByTextInd"));
                        model.FailNotifyByEmailInd = dr.GetBoolean(dr.GetOrdinal("FailNotifyByEmailInd"));
                        model.FailNotifyBySoundInd = dr.GetBoolean(dr.GetOrdinal("FailNotifyBySoundInd"));
                        model.FailSoundId = dr.GetInt16(dr.GetOrdinal("FailSoundId"));
                        model.FailSoundFile = dr.GetString(dr.GetOrdinal("FailSoundFile"));
                        model.FailUseDefaultContactsInd = dr.GetBoolean(dr.GetOrdinal("FailUseDefaultContactsInd"));
                        model.FailSuspendInd = dr.GetBoolean(dr.GetOrdinal("FailSuspendInd"));
                        model.DraftInd = dr.GetBoolean(dr.GetOrdinal("DraftInd"));
                        model.BuildFailedInd = dr.GetBoolean(dr.GetOrdinal("BuildFailedInd"));
                        model.CompletedInd = dr.GetBoolean(dr.GetOrdinal("CompletedInd"));
                        model.SuspendedInd = dr.GetBoolean(dr.GetOrdinal("SuspendedInd"));
                        model.DisabledInd = dr.GetBoolean(dr.GetOrdinal("DisabledInd"));
                        model.CreateId = dr.GetInt32(dr.GetOrdinal("CreateId"));
                        model.CreateDate = dr.GetDateTime(dr.GetOrdinal("CreateDate"));
                        model.UpdateId = dr.GetInt32(dr.GetOrdinal("UpdateId"));
                        model.UpdateDate = dr.GetDateTime(dr.GetOrdinal("UpdateDate"));
                        // Comes from the joined frequency row, not from the workflow table. It is
                        // an empty string when no frequency row matched.
                        model.FrequencyKeyword = dr.GetString(dr.GetOrdinal("FrequencyKeyword"));
                        workflowList.Add(model);
                    }
                    // The explicit closes cover the success path. On an exception the using block
                    // still disposes the connection.
                    dr.Close();
                    con.Close();
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    return false;
                }
            }
        }

        //  ==========  Write  ==========

        //  user automation workflow

        //  INSERT

        public bool Insert(UserAutomationWorkflowModel model, ref int outWorkflowId, out string message, int idOffset = 0) {
            // message is set at entry so the out parameter is assigned on every path.
            // outWorkflowId is written only on success, so after a failure the caller's value is
            // unchanged.
            message = "";

            //  run
            string comText = "INSERT INTO [dbo].[UserAutomationWorkflow] ( " +
                              "[WorkflowId], [CompanyId], [WorkflowName], [ViaLauncherInd], [ViaWinServiceInd], [Description], [SingleTaskInd], [TriggerBy], [TriggerFolder], [TriggerFile], [TriggerFileDeleteInd], [TriggerDeleteAtEndInd], [TriggerArchive], [TriggerWorkflowId], " +
                              "[FrequencyId], [RunDateTime], [TimeZone], [TimeOffset], [CurrentDateTime], [EndDateTime], [IntervalMonths], [IntervalWeeks], [IntervalDays], [IntervalHours], [IntervalMinutes], [ConcurrentRunInd], " +
                              "[OverrunWarningAfter], [OverrunTerminateAfter], [MissedIgnoreInd], [MissedRunCatchUpInd], [FailIgnoreInd], [FailSuspendInd], [FailNotifyByTextInd], [FailNotifyByEmailInd], [FailNotifyBySoundInd], " +
                              "[FailSoundId], [FailSoundFile], [FailUseDefaultContactsInd], [BuildFailedInd], [DraftInd], [CompletedInd], [SuspendedInd], [DisabledInd], " +
                              "[CreateId], [CreateDate], [UpdateId], [UpdateDate] ) VALUES ( " +
                              "@WorkflowId, @CompanyId, @WorkflowName, @ViaLauncherInd, @ViaWinServiceInd, @Description, @SingleTaskInd, @TriggerBy, @TriggerFolder, @TriggerFile, @TriggerFileDeleteInd, @TriggerDeleteAtEndInd, @TriggerArchive, @TriggerWorkflowId, " +
                              "@FrequencyId, @RunDateTime, @TimeZone, @TimeOffset, @CurrentDateTime, @EndDateTime, @IntervalMonths, @IntervalWeeks, @IntervalDays, @IntervalHours, @IntervalMinutes, @ConcurrentRunInd, " +
                              "@OverrunWarningAfter, @OverrunTerminateAfter, @MissedIgnoreInd, @MissedRunCatchUpInd, @FailIgnoreInd, @FailSuspendInd, @FailNotifyByTextInd, @FailNotifyByEmailInd, @FailNotifyBySoundInd, " +
                              "@FailSoundId, @FailSoundFile, @FailUseDefaultContactsInd, @BuildFailedInd, @DraftInd, @CompletedInd, @SuspendedInd, @DisabledInd, " +
                              "@UserId, GETUTCDATE(), @UserId, GETUTCDATE() ); ";
            // WorkflowId comes from the database sequence, not from the caller. CreateId and
            // UpdateId both take @UserId, and CreateDate and UpdateDate both take the server's UTC
            // time.
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                try {
                    // The sequence read and the INSERT run one after the other on this single
                    // connection. A sequence value that has been drawn is not given back if the
                    // INSERT then throws, so workflow ids can have gaps.
                    con.Open();

                    //generate new id
                    SqlCommand comSeq = con.CreateCommand();
                    comSeq.Connection = con;
                    comSeq.CommandText = "SELECT NEXT VALUE FOR [dbo].[SEQ_UserAutomationWorkflowId]; ";
                    // idOffset is added to the sequence value. For example, a sequence value of
                    // 100 with idOffset 5000 gives the new row WorkflowId 5100. The WorkflowId the
                    // model had on entry is overwritten as soon as the query returns a row.
                    SqlDataReader drSeq = comSeq.ExecuteReader();
                    while (drSeq.Read()) model.WorkflowId = drSeq.GetInt32(0) + idOffset;
                    drSeq.Close();

                    //insert
                    SqlCommand com = con.CreateCommand();
                    com.Connection = con;
                    com.CommandText = comText;
                    // setParameters reads model.WorkflowId, so it has to run after the sequence
                    // step has set the new id.
                    setParameters(com, model);
                    // The affected-row count is not checked. Reaching the next line only means the
                    // INSERT did not throw.
                    int result = com.ExecuteNonQuery();
                    // Sets a shared message in MMLibM.Variables as a side effect. This text is
                    // separate from the message returned through the out parameter.
                    MMLibM.Variables.homeReturningMessage = "The schedule is added";

                    con.Close();
                    // Hands the generated id, including idOffset, back to the caller.
                    outWorkflowId = model.WorkflowId;
                    message = "The workflow is started";
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    message = "The workflow start failed";
                    return false;
                }
            }
        }

        //  UPDATE

        public bool Update(UserAutomationWorkflowModel model, out string message) {
            // Only the editable columns are set. CompanyId, WorkflowId, CreateId and CreateDate
            // keep their stored values. The row is located by the company in MMLibM.Variables and
            // by model.WorkflowId, not by model.CompanyId.
            message = "";

            //  run
            string comText = "UPDATE [dbo].[UserAutomationWorkflow] SET " +
                              "[WorkflowName] = @WorkflowName, [ViaLauncherInd] = @ViaLauncherInd, [ViaWinServiceInd] = @ViaWinServiceInd, [Description] = @Description, [SingleTaskInd] = @SingleTaskInd, [TriggerBy] = @TriggerBy, [TriggerFolder] = @TriggerFolder, [TriggerFile] = @TriggerFile, [TriggerFileDeleteInd] = @TriggerFileDeleteInd, [TriggerDeleteAtEndInd] = @TriggerDeleteAtEndInd, [TriggerArchive] = @TriggerArchive, [TriggerWorkflowId] = @TriggerWorkflowId, " +
                              "[FrequencyId] = @FrequencyId, [RunDateTime] = @RunDateTime, [TimeZone] = @TimeZone, [TimeOffset] = @TimeOffset, [CurrentDateTime] = @CurrentDateTime, [EndDateTime] = @EndDateTime, [IntervalMonths] = @IntervalMonths, [IntervalWeeks] = @IntervalWeeks, [IntervalDays] = @IntervalDays, [IntervalHours] = @IntervalHours, [IntervalMinutes] = @IntervalMinutes, [ConcurrentRunInd] = @ConcurrentRunInd, " +
                              "[OverrunWarningAfter] = @OverrunWarningAfter, [OverrunTerminateAfter] = @OverrunTerminateAfter, [MissedIgnoreInd] = @MissedIgnoreInd, [MissedRunCatchUpInd] = @MissedRunCatchUpInd, [FailIgnoreInd] = @FailIgnoreInd, [FailSuspendInd] = @FailSuspendInd, [FailNotifyByTextInd] = @FailNotifyByTextInd, [FailNotifyByEmailInd] = @FailNotifyByEmailInd, [FailNotifyBySoundInd] = @FailNotifyBySoundInd, " +
                              "[FailSoundId] = @FailSoundId, [FailSoundFile] = @FailSoundFile, [FailUseDefaultContactsInd] = @FailUseDefaultContactsInd, [DraftInd] = @DraftInd, [BuildFailedInd] = @BuildFailedInd, [CompletedInd] = @CompletedInd, [SuspendedInd] = @SuspendedInd, [DisabledInd] = @DisabledInd, " +
                              "[UpdateId] = @UserId, [UpdateDate] = GETUTCDATE() " +
                              "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                try {
                    con.Open();
                    SqlCommand com = new SqlCommand(comText, con);
                    // The same helper as Insert, so TimeOffset gets the same span24Hours shift
                    // that Read later reverses.
                    setParameters(com, model);
                    int result = com.ExecuteNonQuery();

                    // true means the statement ran, not that a row changed. A WorkflowId with no
                    // row for the current company still returns true, and only the message tells
                    // the two cases apart.
                    if (result > 0) message = "The workflow is updated";
                    else message = "The workflow did not update";
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    message = "The workflow update failed";
                    return false;
                }
            }
        }

        private void setParameters(SqlCommand command, UserAutomationWorkflowModel model) {
            command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
            command.Parameters.AddWithValue("@WorkflowId", model.WorkflowId);
            command.Parameters.AddWithValue("@WorkflowName", model.WorkflowName);
            command.Parameters.AddWithValue("@ViaLauncherInd", model.ViaLauncherInd);
            command.Parameters.AddWithValue("@ViaWinServiceInd", model.ViaWinServiceInd);
            command.Parameters.AddWithValue("@Description", model.Description);
            command.Parameters.AddWithValue("@SingleTaskInd", model.SingleTaskInd);
            command.Parameters.AddWithValue("@TriggerBy", model.TriggerBy);
            command.Parameters.AddWithValue("@TriggerFolder", model.TriggerFolder);
            command.Parameters.AddWithValue("@TriggerFile", model.TriggerFile);
            command.Parameters.AddWithValue("@TriggerFileDeleteInd", model.TriggerFileDeleteInd);
            command.Parameters.AddWithValue("@TriggerDeleteAtEndInd", model.TriggerDeleteAtEndInd);
            command.Parameters.AddWithValue("@TriggerArchive", model.TriggerArchive);
            command.Parameters.AddWithValue("@TriggerWorkflowId", model.TriggerWorkflowId);
            command.Parameters.AddWithValue("@FrequencyId", model.FrequencyId);
            command.Parameters.AddWithValue("@RunDateTime", model.RunDateTime);
            command.Parameters.AddWithValue("@TimeZone", model.TimeZone);
            // The opposite of the conversion in Read. Zero is passed unchanged, and any other
            // offset is passed with span24Hours added. If that span is one day, -03:30 is sent as
            // 20:30.
            if (model.TimeOffset == Constants.zeroTimeSpan) command.Parameters.AddWithValue("@TimeOffset", model.TimeOffset);
            else command.Parameters.AddWithValue("@TimeOffset", model.TimeOffset + MMLibD.Constants.span24Hours);
            command.Parameters.AddWithValue("@CurrentDateTime", model.CurrentDateTime);
            command.Parameters.AddWithValue("@EndDateTime", model.EndDateTime);
            command.Parameters.AddWithValue("@IntervalMonths", model.IntervalMonths);
            command.Parameters.AddWithValue("@IntervalWeeks", model.IntervalWeeks);
            command.Parameters.AddWithValue("@IntervalDays", model.IntervalDays);
            command.Parameters.AddWithValue("@IntervalHours", model.IntervalHours);
            command.Parameters.AddWithValue("@IntervalMinutes", model.IntervalMinutes);
            command.Parameters.AddWithValue("@ConcurrentRunInd", model.ConcurrentRunInd);
            command.Parameters.AddWithValue("@OverrunWarningAfter", model.OverrunWarningAfter);
            command.Parameters.AddWithValue("@OverrunTerminateAfter", model.OverrunTerminateAfter);
            command.Parameters.AddWithValue("@MissedIgnoreInd", model.MissedIgnoreInd);
            command.Parameters.AddWithValue("@MissedRunCatchUpInd", model.MissedRunCatchUpInd);
            command.Parameters.AddWithValue("@FailIgnoreInd", model.FailIgnoreInd);
            command.Parameters.AddWithValue("@FailSuspendInd", model.FailSuspendInd);
            command.Parameters.AddWithValue("@FailNotifyByTextInd", model.FailNotifyByTextInd);
            command.Parameters.AddWithValue("@FailNotifyByEmailInd", model.FailNotifyByEmailInd);
            command.Parameters.AddWithValue("@FailNotifyBySoundInd", model.FailNotifyBySoundInd);
            command.Parameters.AddWithValue("@FailSoundId", model.FailSoundId);
            command.Parameters.AddWithValue("@FailSoundFile", model.FailSoundFile);
            command.Parameters.AddWithValue("@FailUseDefaultContactsInd", model.FailUseDefaultContactsInd);
            command.Parameters.AddWithValue("@DraftInd", model.DraftInd);
            command.Parameters.AddWithValue("@BuildFailedInd", model.BuildFailedInd);
            command.Parameters.AddWithValue("@CompletedInd", model.CompletedInd);
            command.Parameters.AddWithValue("@SuspendedInd", model.SuspendedInd);
            command.Parameters.AddWithValue("@DisabledInd", model.DisabledInd);
            // Insert uses this one value for both CreateId and UpdateId, and Update uses it for
            // UpdateId.
            command.Parameters.AddWithValue("@UserId", MMLibM.Variables.userId);
        }

        //  DRAFT

        public bool Draft(int workflowId, bool draftInd) {
            // Changes only DraftInd and the update stamp. The method returns true once the
            // statement runs, whether or not a row with that id exists for the current company.
            string comText = "UPDATE [dbo].[UserAutomationWorkflow] SET " +
                              "[DraftInd] = @DraftInd, [UpdateId] = @UpdateId, [UpdateDate] = GETUTCDATE() " +
                              "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                try {
                    con.Open();
                    SqlCommand com = new SqlCommand(comText, con);
                    com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    com.Parameters.AddWithValue("@WorkflowId", workflowId);
                    com.Parameters.AddWithValue("@DraftInd", draftInd);
                    com.Parameters.AddWithValue("@UpdateId", MMLibM.Variables.userId);
                    int result = com.ExecuteNonQuery();
                    con.Close();
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    return false;
                }
            }
        }

        //  COMPLETE

        public bool Complete(int workflowId) {
            // Sets CompletedInd to 1 for one workflow of the current company. A completed workflow
            // is then left out of Read when activeOnly is true. As with Draft, a missing row still
            // gives true.
            string comText = "UPDATE [dbo].[UserAutomationWorkflow] SET " +
                              "[CompletedInd] = 1, [UpdateId] = @UpdateId, [UpdateDate] = GETUTCDATE() " +
                              "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                try {
                    con.Open();
                    SqlCommand com = new SqlCommand(comText, con);
                    com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    com.Parameters.AddWithValue("@WorkflowId", workflowId);
                    com.Parameters.AddWithValue("@UpdateId", MMLibM.Variables.userId);
                    int result = com.ExecuteNonQuery();
                    con.Close();
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    return false;
                }
            }
        }

        //  MULTI TASK

        //  flag the workflow to run as multi tasks
        public bool MultiTask(int workflowId) {
            // Clears SingleTaskInd only and leaves the workflow's other columns as they were. The
            // affected-row count is ignored, so true only means no exception was raised.
            string comText = "UPDATE [dbo].[UserAutomationWorkflow] SET " +
                             "[SingleTaskInd] = 0, [UpdateId] = @UpdateId, [UpdateDate] = GETUTCDATE() " +
                             "WHERE [CompanyId] = @CompanyId AND [WorkflowId] = @WorkflowId; ";
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                try {
                    con.Open();
                    SqlCommand com = new SqlCommand(comText, con);
                    com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    com.Parameters.AddWithValue("@WorkflowId", workflowId);
                    com.Parameters.AddWithValue("@UpdateId", MMLibM.Variables.userId);
                    int result = com.ExecuteNonQuery();
                    con.Close();
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    return false;
                }
            }
        }

        //  TIDY UP

        //  remove any task-less workflow

        public bool TidyUp(int workflowId, out string message) {
            message = "";
            // The current company's workflow row is deleted only when that company has no task
            // rows under that id. Calling this for a workflow that has tasks deletes nothing and
            // still returns true. On success message stays empty.
            string comText = "DELETE FROM [dbo].[UserAutomationWorkflow] " +
                             "WHERE [CompanyId] = @CompanyId " +
                             "AND [WorkflowId] = @WorkflowId " +
                             "AND NOT EXISTS ( " +
                                 "SELECT 1 FROM [dbo].[UserAutomationTask] " +
                                 "WHERE [CompanyId] = @CompanyId " +
                                 "AND [WorkflowId] = @WorkflowId ); ";
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                try {
                    con.Open();
                    SqlCommand com = con.CreateCommand();
                    com.Connection = con;
                    com.CommandText = comText;
                    // Each parameter is added once even though the statement uses it in both the
                    // DELETE and the NOT EXISTS subquery, so both uses get the same value.
                    com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                    com.Parameters.AddWithValue("@WorkflowId", workflowId);
                    int result = com.ExecuteNonQuery();
                    con.Close();
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    message = "The workflow tidy up failed";
                    return false;
                }
            }
        }

        //  CONNECTIONS

        public bool ReadConnections(int workflowId, ref List<JobConnectionLinkModel> linkList) {
            // The caller's list is cleared first. After that it gets at least one row for each
            // task of the workflow, and more rows when a task has several links.
            linkList.Clear();
            // Each task is joined to UserAutomationConnect twice. B finds links whose NextTaskId
            // is this task (its predecessor), and A finds links that start from this task (its
            // successor), with -1 when no such link exists. A task with several links yields one
            // row per combination: task 5 with incoming links from 2 and 3 and one outgoing link
            // to 7 gives rows (5, 2, 7) and (5, 3, 7). There is no ORDER BY, so the server decides
            // the row order.
            string comText = "SELECT T.[TaskId], T.[TaskType], T.[TaskName], T.[TaskShortName], " +
                              "ISNULL(B.[TaskId],-1) AS [BeforeTaskId], " +
                              "ISNULL(A.[NextTaskId],-1) AS [AfterTaskId] " +
                              "FROM [dbo].[UserAutomationTask] T " +
                              "LEFT OUTER JOIN [dbo].[UserAutomationConnect] B " +
                                 "ON B.[CompanyId] = T.[CompanyId] " +
                                 "AND B.[WorkflowId] = T.[WorkflowId] " +
                                 "AND B.[NextTaskId] = T.[TaskId] " +
                              "LEFT OUTER JOIN [dbo].[UserAutomationConnect] A " +
                                 "ON A.[CompanyId] = T.[CompanyId] " +
                                 "AND A.[WorkflowId] = T.[WorkflowId] " +
                                 "AND A.[TaskId] = T.[TaskId] " +
                              "WHERE T.[CompanyId] = @CompanyId " +
                              "AND T.[WorkflowId] = @WorkflowId ";
            using (SqlConnection con = new SqlConnection(Constants.automationConnectionString)) {
                SqlCommand com = new SqlCommand(comText, con);
                com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                com.Parameters.AddWithValue("@WorkflowId", workflowId);
                try {
                    con.Open();
                    SqlDataReader dr = com.ExecuteReader();
                    while (dr.Read()) {
                        JobConnectionLinkModel link = new JobConnectionLinkModel();
                        link.TaskId = dr.GetInt32(dr.GetOrdinal("TaskId"));
                        link.TaskName = dr.GetString(dr.GetOrdinal("TaskName"));
                        link.TaskShortName = dr.GetString(dr.GetOrdinal("TaskShortName"));
                        link.TaskType = dr.GetString(dr.GetOrdinal("TaskType"));
                        // The ISNULL defaults in the query mean these two columns are never null,
                        // so GetInt32 never meets a DBNull here.
                        link.BeforeTaskId = dr.GetInt32(dr.GetOrdinal("BeforeTaskId"));
                        link.AfterTaskId = dr.GetInt32(dr.GetOrdinal("AfterTaskId"));
                        linkList.Add(link);
                    }
                    dr.Close();
                    con.Close();
                    return true;
                } catch (Exception ex) {
                    LogMessageModel log = new LogMessageModel();
                    log.Location = myClass;
                    log.Message = ex.Message;
                    log.SilentInd = false;
                    LogMessage.Log(log);
                    return false;
                }
            }
        }
    }
}
