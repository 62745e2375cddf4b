/*
 * Read and ReadExternal each build a SELECT and pass it to ReadList, which adds the optional
 * search filter and the ordering, binds the parameters and turns each row into a
 * UserAutomationAppModel. Insert and Update pass their statement to Write, which binds every model
 * field and turns the count of changed rows into success or failure. Both paths send exceptions to
 * Log together with the statement text. The two helpers share only myClass.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MMLibD;
using MMLibM;

namespace BeldaTecExt {
    /// <summary>
    /// This is data access for UserAutomationApps rows of the automation database. Every call opens
    /// its own connection and scopes its rows to MMLibM.Variables.companyId. Errors are logged and
    /// reported as false rather than thrown.
    /// </summary>
    public class UserAutomationApp {
        /// <summary>
        /// Written as Location on every log entry from this class.
        /// </summary>
        private string myClass = "UserAutomationApp";

        //  ==========  Read  ==========

        /// <summary>
        /// A negative automationAppId reads every application. A non-empty search keeps the rows
        /// whose name or description holds it, in any case. Rows come back as stored, for editing.
        /// </summary>
        public bool Read(int automationAppId, ref List<UserAutomationAppModel> list, string search) {
            // The text ends in a blank so that ReadList can append further AND clauses straight
            // after it.
            string comText = "SELECT B.[CompanyId], B.[AutomationAppId], B.[ApplicationId], B.[ExecutableId], B.[AutomationAppName], B.[ShortName], B.[CommandFolder], B.[CommandExec], " +
                             "B.[CommandParameters], B.[Description], B.[Instructions], B.[DisabledInd] FROM [dbo].[UserAutomationApps] B WHERE B.[CompanyId] = @CompanyId ";
            // With a negative id this clause is left out; ReadList still binds @Id, and the
            // statement never uses it.
            if (automationAppId >= 0) comText += "AND B.[AutomationAppId] = @Id ";
            return ReadList(comText, automationAppId, ref list, search);
        }

        /// <summary>
        /// The applications of one external application (a [MMMain] RefApplication id). As in the
        /// Process dialog, an executable's own name, short name and file in
        /// RefApplicationExecutable are shown in place of the row's.
        /// </summary>
        public bool ReadExternal(int applicationId, ref List<UserAutomationAppModel> list, string search) {
            // When the left join finds no executable, its columns are NULL, and ISNULL turns them
            // into ''. The CASE then keeps the row's own value, so an executable with an empty
            // ShortName also falls back to B.[ShortName].
            string comText = "SELECT B.[CompanyId], B.[AutomationAppId], B.[ApplicationId], B.[ExecutableId], " +
                             "CASE(ISNULL(E.[ExecutableName],'')) WHEN '' THEN B.[AutomationAppName] ELSE E.[ExecutableName] END AS [AutomationAppName], " +
                             "CASE(ISNULL(E.[ShortName],'')) WHEN '' THEN B.[ShortName] ELSE E.[ShortName] END AS [ShortName], B.[CommandFolder], " +
                             "CASE(ISNULL(E.[FileOrURL],'')) WHEN '' THEN B.[CommandExec] ELSE E.[FileOrURL] END AS [CommandExec], " +
                             "B.[CommandParameters], B.[Description], B.[Instructions], B.[DisabledInd] FROM [dbo].[UserAutomationApps] B " +
                             "LEFT OUTER JOIN [MMMain].[dbo].[RefApplicationExecutable] E ON E.[ApplicationId] = B.[ApplicationId] AND E.[ExecutableId] = B.[ExecutableId] " +
                             "WHERE B.[CompanyId] = @CompanyId AND B.[ApplicationId] = @Id ";
            // Here @Id carries the external application id, not an AutomationAppId.
            return ReadList(comText, applicationId, ref list, search);
        }

        /// <summary>
        /// list is cleared first, so it never holds rows from an earlier call. If a row fails part
        /// way, the rows read before the failure stay in list even though the method returns false.
        /// </summary>
        private bool ReadList(string comText, int id, ref List<UserAutomationAppModel> list, string search) {
            list.Clear();
            // Both the column and the pattern are lowered, so the match ignores case. In
            // ReadExternal the filter tests the row's stored name, not the executable name that
            // may be shown in its place.
            if (search != "") comText += "AND ( LOWER(B.[AutomationAppName]) LIKE @Search OR LOWER(B.[Description]) LIKE @Search ) ";
            // Appended last, after any search clause, so the ORDER BY closes the statement.
            comText += "ORDER BY [AutomationAppName]; ";
            using (SqlConnection con = new SqlConnection(DBFunctions.GetConnectionString("automation", ""))) {
                SqlCommand com = new SqlCommand(comText, con);
                com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                com.Parameters.AddWithValue("@Id", id);
                // Always bound, even when unused; a search of "Mail" becomes "%mail%".
                com.Parameters.AddWithValue("@Search", "%" + search.ToLower() + "%");
                try {
                    con.Open();
                    SqlDataReader dr = com.ExecuteReader();
                    while (dr.Read()) {
                        UserAutomationAppModel model = new UserAutomationAppModel();
                        model.CompanyId = dr.GetInt32(dr.GetOrdinal("CompanyId"));
                        // GetInt16 needs a smallint column; any other type throws, and the read
                        // fails through the catch.
                        model.AutomationAppId = dr.GetInt16(dr.GetOrdinal("AutomationAppId"));
                        model.ApplicationId = dr.GetInt16(dr.GetOrdinal("ApplicationId"));
                        model.ExecutableId = dr.GetInt16(dr.GetOrdinal("ExecutableId"));
                        // Both id pairs start out equal to the stored application and executable
                        // ids.
                        model.ExternalAppId = model.ApplicationId;
                        model.ExternalExecId = model.ExecutableId;
                        // GetString throws on a NULL column, so one NULL text column fails the
                        // whole read.
                        model.AutomationAppName = dr.GetString(dr.GetOrdinal("AutomationAppName"));
                        model.ShortName = dr.GetString(dr.GetOrdinal("ShortName"));
                        model.CommandFolder = dr.GetString(dr.GetOrdinal("CommandFolder"));
                        model.CommandExec = dr.GetString(dr.GetOrdinal("CommandExec"));
                        model.CommandParameters = dr.GetString(dr.GetOrdinal("CommandParameters"));
                        model.Description = dr.GetString(dr.GetOrdinal("Description"));
                        model.Instructions = dr.GetString(dr.GetOrdinal("Instructions"));
                        model.DisabledInd = dr.GetBoolean(dr.GetOrdinal("DisabledInd"));
                        list.Add(model);
                    }
                    dr.Close();
                    con.Close();
                    return true;
                } catch (Exception ex) {
                    // The logged query includes any search clause appended above.
                    Log(ex, comText);
                    return false;
                }
            }
        }

        //  ==========  Write  ==========

        /// <summary>
        /// The new row takes the next AutomationAppId over all companies, since the Process dialog
        /// finds an application by that id alone.
        /// </summary>
        public bool Insert(UserAutomationAppModel model, out string errMsg) {
            // MAX runs over every company's rows. If the highest id anywhere in the table is 41,
            // the new row gets 42. On an empty table ISNULL gives 0 + 1 = 1. An aggregate without
            // GROUP BY yields exactly one row, so exactly one row is inserted.
            // model.AutomationAppId is ignored, and the model is not given the new id.
            return Write("INSERT INTO [dbo].[UserAutomationApps] ( [CompanyId], [AutomationAppId], [ApplicationId], [ExecutableId], [AutomationAppName], [ShortName], " +
                         "[CommandFolder], [CommandExec], [CommandParameters], [Description], [Instructions], [DisabledInd] ) " +
                         "SELECT @CompanyId, ISNULL(MAX([AutomationAppId]),0) + 1, @ApplicationId, @ExecutableId, @AutomationAppName, @ShortName, " +
                         "@CommandFolder, @CommandExec, @CommandParameters, @Description, @Instructions, @DisabledInd FROM [dbo].[UserAutomationApps]; ",
                         model, "The application is added", "The application add failed", out errMsg);
        }

        /// <summary>
        /// Rewrites what the edit dialog edits; the external application and executable stay.
        /// </summary>
        public bool Update(UserAutomationAppModel model, out string errMsg) {
            // No row matching both the company and the id means zero rows changed, which Write
            // reports as failure.
            return Write("UPDATE [dbo].[UserAutomationApps] SET [AutomationAppName] = @AutomationAppName, [ShortName] = @ShortName, [CommandFolder] = @CommandFolder, " +
                         "[CommandExec] = @CommandExec, [CommandParameters] = @CommandParameters, [Description] = @Description, [Instructions] = @Instructions, " +
                         "[DisabledInd] = @DisabledInd WHERE [CompanyId] = @CompanyId AND [AutomationAppId] = @AutomationAppId; ",
                         model, "The application is updated", "The application update failed", out errMsg);
        }

        /// <summary>
        /// A statement that changes no row counts as failed.
        /// </summary>
        private bool Write(string comText, UserAutomationAppModel model, string doneMsg, string failMsg, out string errMsg) {
            // Every path that ends without success leaves the failure text in errMsg.
            errMsg = failMsg;
            using (SqlConnection con = new SqlConnection(DBFunctions.GetConnectionString("automation", ""))) {
                SqlCommand com = new SqlCommand(comText, con);
                // All twelve parameters are bound for both statements. Insert does not use
                // @AutomationAppId, and Update does not use @ApplicationId or @ExecutableId.
                com.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                com.Parameters.AddWithValue("@AutomationAppId", model.AutomationAppId);
                com.Parameters.AddWithValue("@ApplicationId", model.ApplicationId);
                com.Parameters.AddWithValue("@ExecutableId", model.ExecutableId);
                com.Parameters.AddWithValue("@AutomationAppName", model.AutomationAppName);
                com.Parameters.AddWithValue("@ShortName", model.ShortName);
                com.Parameters.AddWithValue("@CommandFolder", model.CommandFolder);
                com.Parameters.AddWithValue("@CommandExec", model.CommandExec);
                com.Parameters.AddWithValue("@CommandParameters", model.CommandParameters);
                com.Parameters.AddWithValue("@Description", model.Description);
                com.Parameters.AddWithValue("@Instructions", model.Instructions);
                com.Parameters.AddWithValue("@DisabledInd", model.DisabledInd);
                try {
                    con.Open();
                    int rows = com.ExecuteNonQuery();
                    con.Close();
                    // A zero count returns false without a log entry, since no exception was
                    // raised.
                    if (rows == 0) return false;
                    errMsg = doneMsg;
                    return true;
                } catch (Exception ex) {
                    Log(ex, comText);
                    return false;
                }
            }
        }

        /// <summary>
        /// Every log entry is written with SilentInd false and carries the failing statement text
        /// in Query.
        /// </summary>
        private void Log(Exception ex, string query) {
            LogMessageModel log = new LogMessageModel();
            log.Location = myClass;
            log.Message = ex.Message;
            log.Query = query;
            log.SilentInd = false;
            LogMessage.Log(log);
        }
    }
}
