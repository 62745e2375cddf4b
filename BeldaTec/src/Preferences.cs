/*
 * Holds program-wide settings as mutable static fields with starting values;
 * PreferencesStartup.Update overwrites them from imported keyword/value pairs, and SendEmail reads
 * the mail settings.
 */
using System;
namespace BeldaTec
{
    public static class Preferences
    {
        public static TimeSpan launcherPollingInterval = new TimeSpan(0, 0, 0, 10); // days, hours, minutes, seconds
        public static TimeSpan servicePollingInterval = new TimeSpan(0, 0, 0, 10); // days, hours, minutes, seconds

        public static TimeSpan launcherRefreshInterval = new TimeSpan(0, 1, 0, 0); // days, hours, minutes, seconds
        public static TimeSpan serviceRefreshInterval = new TimeSpan(0, 1, 0, 0); // days, hours, minutes, seconds

        public static string smtpHost = "";
        /// <summary>
        /// -1 marks the port as unset; SendEmail refuses to send while it is negative.
        /// </summary>
        public static int smtpPort = -1;
        /// <summary>
        /// Seconds; SendEmail multiplies this by 1000 for SmtpClient.Timeout.
        /// </summary>
        public static int smtpTimeout = 3;
        public static bool smtpEnableSsl = false;
        public static bool smtpDefaultCredentials = false;
        public static string senderEmail = "";
        public static string senderPassword = "";
        public static bool senderVerified = false;
        public static string defaultJobsFileType = "csv";

        public static string reportFileFolder = "";
        /// <summary>
        /// Left empty here; PreferencesStartup.Update turns an empty delimiter and qualifier into a
        /// comma and a double quote.
        /// </summary>
        public static string reportCSVDelimeter = "";
        public static string reportCSVQualifer = "";

        /// <summary>
        /// An empty name is replaced at startup by the matching default base name plus its time
        /// suffix, and its type becomes xlsx.
        /// </summary>
        public static string reportJobsSummaryFileName = "";
        public static string reportJobsSubmissionFileName = "";
        public static string reportJobsPendingFileName = "";

        /// <summary>
        /// Starts empty; PreferencesStartup sets it to its timestamp suffix when the matching Time
        /// keyword is true.
        /// </summary>
        public static string reportJobsSummaryFileTime = "";
        public static string reportJobsSubmissionFileTime = "";
        public static string reportJobsPendingFileTime = "";

        public static string reportJobsSummaryFileType = "";
        public static string reportJobsSubmissionFileType = "";
        public static string reportJobsPendingFileType = "";

        /// <summary>
        /// Lower bounds for intervals: PreferencesStartup replaces a shorter interval with the
        /// default, not with the minimum.
        /// </summary>
        public static TimeSpan minPolling = new TimeSpan(0, 0, 0, 10); // days, hours, minutes, seconds
        public static TimeSpan defaultPolling = new TimeSpan(0, 0, 0, 10); // days, hours, minutes, seconds

        public static TimeSpan minRefresh = new TimeSpan(0, 0, 10, 0); // days, hours, minutes, seconds
        public static TimeSpan defaultRefresh = new TimeSpan(0, 1, 0, 0); // days, hours, minutes, seconds

        public const string defaultJobsSummaryFileName = "JobsSummaryReport";
        public const string defaultJobsSubmissionFileName = "JobsSubmissionReport";
        public const string defaultJobsPendingFileName = "JobsPendingReport";

        public static int pendingDaysAhead = 30;
        public static int pendingMinimumCount = 5;
    }
}
