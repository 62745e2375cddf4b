/*
 * Brings a suite program up in a fixed order: prunes old log files, reads and checks start.json,
 * copies its databases, company and user into MMLibM.Variables, looks the executable keyword up in
 * the main database to fill MMLibW.Variables, then reads the preferences. The preference read
 * depends on the earlier steps, since it takes the company id and the automation connection string
 * from MMLibM.Variables and the ids just read. Each failure goes through Failed, which logs one
 * line and returns the step and the reason.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MMLibD;
using MMLibM;
using Newtonsoft.Json;

namespace MMLibL
{
    /// <summary>
    /// Starts a program of the suite from its start file, directoryName\start.json in the program's
    /// folder: the databases, the company and the user. It fills MMLibM.Variables, MMLibW.Variables
    /// (the executable's ids and name from the main database's RefApplicationExecutable) and the
    /// preferences. The licence id is no part of it.
    /// </summary>
    public class StartupApplicationMainDriver
    {
        /// <summary>
        /// The shape of start.json as Json.NET fills it; a property absent from the file keeps its
        /// default, 0 or null, which the checks below reject.
        /// </summary>
        private class StartFile
        {
            public int CompanyId;
            public int UserId;
            public List<DatabaseModel> Databases;
            public string MusicServiceUrl;
        }

        /// <summary>
        /// window is the calling window (unused: no UI here). The tree gives no meaning to the
        /// arguments marked unused; logFileCountLimit above 0 keeps that many of the program's log
        /// files.
        /// </summary>
        public StartupAppReturn LetsGo(object window, string directoryName, string executableKeyword,
            int unused4 = 1, int unused5 = 1, bool unused6 = false, int logFileCountLimit = 0, int unused8 = 0)
        {
            // Pruning runs first, so it happens even when the start then fails; the default limit
            // of 0 turns it off, as in the service driver's call.
            KeepLogFiles(logFileCountLimit);

            string file = Path.Combine(MMLibM.Constants.applicationPath, directoryName, "start.json");
            if (!File.Exists(file))
                return Failed("(start file)", "The start file " + file + " is missing");
            StartFile start;
            try
            {
                // A parse error lands in the catch; a file holding only null gives a null start,
                // which the next check rejects.
                start = JsonConvert.DeserializeObject<StartFile>(File.ReadAllText(file));
            }
            catch (Exception ex)
            {
                return Failed("(start file)", "The start file " + file + " is not valid: " + ex.Message);
            }
            // An empty Databases list passes here but fails the main and automation test below.
            if (start == null || start.CompanyId <= 0 || start.UserId <= 0 || start.Databases == null)
                return Failed("(start file)", "The start file " + file + " needs CompanyId, UserId and Databases");
            // The first bad entry ends the start; AccessMethod must be exactly lower-case
            // sqlserver.
            foreach (DatabaseModel database in start.Databases)
                if (database == null || string.IsNullOrEmpty(database.Keyword) || database.AccessMethod != "sqlserver" || string.IsNullOrEmpty(database.ConnectionString))
                    return Failed("(databases)", "A database entry of " + file + " needs a Keyword, AccessMethod sqlserver and a ConnectionString");
            DatabaseModel main = start.Databases.Find(d => d.Keyword == "main");
            if (main == null || !start.Databases.Exists(d => d.Keyword == "automation"))
                return Failed("(databases)", "The start file " + file + " needs a main and an automation database");

            // From here on the rest of the suite reads these shared values;
            // DBFunctions.GetConnectionString walks this database list.
            MMLibM.Variables.databases = start.Databases;
            MMLibM.Variables.companyId = start.CompanyId;
            MMLibM.Variables.userId = start.UserId;
            MMLibM.Variables.mainConnectionString = main.ConnectionString;
            MMLibM.Variables.mainDatabaseServer = main.DatabaseServer;
            MMLibM.Variables.mainDatabaseName = main.DatabaseName;
            MMLibM.Variables.mainDatabasePurpose = main.DatabasePurpose;
            MMLibM.Variables.musicServiceUrl = start.MusicServiceUrl ?? "";

            string inputCommand = "SELECT [ApplicationId], [ExecutableId], ISNULL([ExecutableName],'') [ExecutableName] " +
                " FROM [dbo].[RefApplicationExecutable] WHERE [ExecutableKeyword] = @ExecutableKeyword";
            using (SqlConnection connection = new SqlConnection(main.ConnectionString))
            {
                SqlCommand command = new SqlCommand(inputCommand, connection);
                // The table keeps the executable keywords in lower case.
                command.Parameters.AddWithValue("@ExecutableKeyword", executableKeyword.ToLower());
                try
                {
                    connection.Open();
                    SqlDataReader data = command.ExecuteReader();
                    // No row ends the start; only the first matching row is read.
                    if (!data.Read())
                        return Failed("(main database)", "The executable " + executableKeyword + " is not in RefApplicationExecutable");
                    MMLibW.Variables.applicationId = data.GetInt16(0);
                    MMLibW.Variables.executableId = data.GetInt16(1);
                    MMLibW.Variables.executableName = data.GetString(2);
                    data.Close();
                }
                catch (Exception ex)
                {
                    return Failed("(main database)", "The main database does not answer: " + ex.Message);
                }
            }

            List<PreferencesModel> preferencesList = new List<PreferencesModel>();
            // Reads every keyword for this application, both the rows shared by all its
            // executables (ExecutableId 0) and this executable's own.
            if (!new UserPreferencesReadWrite().ReadAll(ref preferencesList, out string errorMsg, MMLibW.Variables.applicationId, MMLibW.Variables.executableId))
                return Failed("(automation database)", errorMsg);
            // The shared list is replaced only after a successful read.
            MMLibM.Preferences.preferencesList = preferencesList;

            return new StartupAppReturn { ReturnStatus = true };
        }

        private static StartupAppReturn Failed(string location, string message)
        {
            LogToFile.LogActivity("Startup failed " + location + ": " + message);
            return new StartupAppReturn { ReturnStatus = false, FailedLocation = location, FailedMessage = message };
        }

        /// <summary>
        /// Log files are named logName-yyyyMMdd.log, so sorting the names in descending order puts
        /// the newest first, and every file after the first logFileCountLimit is deleted: with a
        /// limit of 30 and 32 files, the two oldest go. A file that cannot be deleted ends the
        /// pruning silently and leaves the rest.
        /// </summary>
        private static void KeepLogFiles(int logFileCountLimit)
        {
            string folder = Path.Combine(MMLibM.Constants.applicationPath, "Logs");
            if (logFileCountLimit <= 0 || !Directory.Exists(folder))
                return;
            try
            {
                foreach (string old in Directory.GetFiles(folder, LogMessage.logName + "-*.log").OrderByDescending(f => f).Skip(logFileCountLimit))
                    File.Delete(old);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
