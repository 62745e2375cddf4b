/*
 * Reads and saves the company's preference rows in the automation database. Both reads go through
 * one query, filtered by company and by application, executable and keyword, each filter off for
 * -1 or an empty keyword; ReadPreference then picks one row from the result. Write updates each
 * row and inserts it when no row matched, all in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using MMLibD;

namespace MMLibM
{
    /// <summary>
    /// The company's preference rows in the automation database's UserPreferences. An id of -1
    /// reads every application or executable; a row with ExecutableId 0 holds for every executable
    /// of its application.
    /// </summary>
    public class UserPreferencesReadWrite
    {
        private const string myClass = "UserPreferencesReadWrite";

        /// <summary>
        /// An empty keyword reads every keyword; the caller's list is cleared and refilled in
        /// place.
        /// </summary>
        public bool ReadAll(ref List<PreferencesModel> preferencesList, out string errorMsg, int applicationId, int executableId)
        {
            return Read(preferencesList, out errorMsg, "", applicationId, executableId);
        }

        /// <summary>
        /// The keyword's row; when both an executable's own row and the shared row exist, the
        /// executable's own.
        /// </summary>
        public bool ReadPreference(out PreferencesModel preference, out string errorMsg, string keyword, int applicationId, int executableId)
        {
            List<PreferencesModel> list = new List<PreferencesModel>();
            preference = null;
            if (!Read(list, out errorMsg, keyword, applicationId, executableId))
                return false;
            if (list.Count == 0)
            {
                errorMsg = "The preference " + keyword + " is missing";
                return false;
            }
            // Rows are ordered by ApplicationId then ExecutableId, so within one application the
            // shared row (ExecutableId 0) comes before the executable's own. For application 3 and
            // executable 7, rows (3,0,Theme) and (3,7,Theme) give the second; with only the first,
            // that one is returned.
            preference = list[list.Count - 1];
            return true;
        }

        private bool Read(List<PreferencesModel> preferencesList, out string errorMsg, string keyword, int applicationId, int executableId)
        {
            // Cleared first, so the list never keeps rows from an earlier read.
            preferencesList.Clear();
            errorMsg = "";
            // With applicationId 3, executableId 7 and keyword '', this reads the company's rows
            // of application 3 with ExecutableId 0 or 7, every keyword; with executableId -1 it
            // reads every executable's rows.
            string inputCommand = "SELECT [ApplicationId], [ExecutableId], [Keyword], [Value], [PreferenceSubjectId], [DisabledInd] " +
                " FROM [dbo].[UserPreferences] WHERE [CompanyId] = @CompanyId " +
                " AND (@ApplicationId = -1 OR [ApplicationId] = @ApplicationId) " +
                " AND (@ExecutableId = -1 OR [ExecutableId] = 0 OR [ExecutableId] = @ExecutableId) " +
                " AND (@Keyword = '' OR [Keyword] = @Keyword) " +
                " ORDER BY [ApplicationId], [ExecutableId], [Keyword]";
            // GetConnectionString returns "" when the start file had no automation database; Open
            // then fails into the catch.
            using (SqlConnection connection = new SqlConnection(DBFunctions.GetConnectionString("automation")))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                // The company id comes from the start driver, so these methods need a successful
                // start.
                command.Parameters.AddWithValue("@CompanyId", Variables.companyId);
                command.Parameters.AddWithValue("@ApplicationId", applicationId);
                command.Parameters.AddWithValue("@ExecutableId", executableId);
                command.Parameters.AddWithValue("@Keyword", keyword);
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    // GetInt16 and GetBoolean mean the id columns are smallint and DisabledInd is
                    // bit; a different type throws into the catch.
                    while (data.Read())
                        preferencesList.Add(new PreferencesModel
                        {
                            ApplicationId = data.GetInt16(0),
                            ExecutableId = data.GetInt16(1),
                            Keyword = data.GetString(2),
                            Value = data.GetString(3),
                            PreferenceSubjectId = data.GetInt16(4),
                            DisabledInd = data.GetBoolean(5)
                        });
                    data.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    // errorMsg carries the reason to the caller; the log entry is silent, so
                    // nothing is shown.
                    errorMsg = "Preferences could not be read: " + ex.Message;
                    LogMessage.Log(new LogMessageModel { Location = myClass, Message = ex.Message, SilentInd = true });
                    return false;
                }
            }
        }

        /// <summary>
        /// Updates each row in one transaction, adding the rows that are not there yet.
        /// </summary>
        public bool Write(List<PreferencesModel> preferencesList, out string errorMsg)
        {
            errorMsg = "";
            using (SqlConnection connection = new SqlConnection(DBFunctions.GetConnectionString("automation")))
            {
                try
                {
                    connection.Open();
                    // Every command below joins this transaction; an exception skips the Commit,
                    // and disposing the connection with the transaction open rolls it back, so a
                    // failure keeps none of the list's changes.
                    SqlTransaction transaction = connection.BeginTransaction();
                    foreach (PreferencesModel preference in preferencesList)
                    {
                        // A row is keyed by company, application, executable and keyword; the
                        // update runs first.
                        SqlCommand command = new SqlCommand("UPDATE [dbo].[UserPreferences] SET [Value] = @Value, [PreferenceSubjectId] = @PreferenceSubjectId, [DisabledInd] = @DisabledInd " +
                            " WHERE [CompanyId] = @CompanyId AND [ApplicationId] = @ApplicationId AND [ExecutableId] = @ExecutableId AND [Keyword] = @Keyword", connection, transaction);
                        command.Parameters.AddWithValue("@CompanyId", Variables.companyId);
                        command.Parameters.AddWithValue("@ApplicationId", preference.ApplicationId);
                        command.Parameters.AddWithValue("@ExecutableId", preference.ExecutableId);
                        command.Parameters.AddWithValue("@Keyword", preference.Keyword);
                        command.Parameters.AddWithValue("@Value", preference.Value);
                        command.Parameters.AddWithValue("@PreferenceSubjectId", preference.PreferenceSubjectId);
                        command.Parameters.AddWithValue("@DisabledInd", preference.DisabledInd);
                        // A row count above 0 means the row existed; otherwise the same command
                        // and parameters are reused with INSERT text.
                        if (command.ExecuteNonQuery() > 0)
                            continue;
                        command.CommandText = "INSERT INTO [dbo].[UserPreferences] ([CompanyId], [ApplicationId], [ExecutableId], [Keyword], [Value], [PreferenceSubjectId], [DisabledInd]) " +
                            " VALUES (@CompanyId, @ApplicationId, @ExecutableId, @Keyword, @Value, @PreferenceSubjectId, @DisabledInd)";
                        command.ExecuteNonQuery();
                    }
                    // An empty list commits nothing and returns true.
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    errorMsg = "Preferences could not be saved: " + ex.Message;
                    LogMessage.Log(new LogMessageModel { Location = myClass, Message = ex.Message, SilentInd = true });
                    return false;
                }
            }
        }
    }
}
