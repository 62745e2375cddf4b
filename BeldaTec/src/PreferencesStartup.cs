/*
 * Turns a list of keyword/value pairs into the shared static Preferences. Update feeds each pair
 * to ImportPreferences, which writes most settings straight into Preferences. The twelve hour,
 * minute and second parts of the four intervals go into private fields on this instance instead.
 * Once all pairs are read, Update combines those parts into TimeSpans, swaps any below the minimum
 * for the default, and fills empty report settings. Defaults are applied after the import, so
 * configured values win and only gaps are filled.
 */
using System;
using System.Collections.Generic;
using MMLibM;

namespace BeldaTec
{
    public class PreferencesStartup
    {
        /// <summary>
        /// Timestamp suffix taken once, when the instance is built: a dash, the date as year, month
        /// and day, another dash, then hours, minutes and seconds. Every report that asks for a
        /// time suffix through this instance gets the same text.
        /// </summary>
        private string fileNameDateTime = DateTime.Now.ToString("-yyyyMMdd-HHmmss");

        /// <summary>
        /// Interval parts start at 0 and persist on the instance, so a keyword missing from the
        /// list counts as 0, and a second Update call keeps the parts set by the first.
        /// </summary>
        private int launcherPollingHours = 0;
        private int launcherPollingMinutes = 0;
        private int launcherPollingSeconds = 0;

        private int launcherRefreshHours = 0;
        private int launcherRefreshMinutes = 0;
        private int launcherRefreshSeconds = 0;

        private int servicePollingHours = 0;
        private int servicePollingMinutes = 0;
        private int servicePollingSeconds = 0;

        private int serviceRefreshHours = 0;
        private int serviceRefreshMinutes = 0;
        private int serviceRefreshSeconds = 0;

        /// <summary>
        /// When a keyword repeats, the last pair in the list wins, since each pair overwrites the
        /// same target; keywords that ImportPreferences does not name are ignored.
        /// </summary>
        public void Update(List<PreferencesModel> preferencesList)
        {
            foreach (PreferencesModel model in preferencesList)
                ImportPreferences(model.Keyword, model.Value);

            // Parts beyond their usual range carry over: 0 hours, 90 minutes and 0 seconds give 1
            // hour 30 minutes. A total too large for a TimeSpan throws here and leaves Update.
            TimeSpan launcherPolling = new TimeSpan(0, launcherPollingHours, launcherPollingMinutes, launcherPollingSeconds, 0);
            TimeSpan launcherRefresh = new TimeSpan(0, launcherRefreshHours, launcherRefreshMinutes, launcherRefreshSeconds, 0);

            TimeSpan servicePolling = new TimeSpan(0, servicePollingHours, servicePollingMinutes, servicePollingSeconds, 0);
            TimeSpan serviceRefresh = new TimeSpan(0, serviceRefreshHours, serviceRefreshMinutes, serviceRefreshSeconds, 0);

            // Anything below the minimum, including zero and negative totals, is replaced by the
            // default rather than raised to the minimum. Example: polling of 0h 0m 5s is under the
            // 10-second minPolling and becomes defaultPolling, while a refresh of 0h 5m 0s is
            // under the 10-minute minRefresh and becomes defaultRefresh, one hour as initialized.
            if (launcherPolling < Preferences.minPolling)
                launcherPolling = Preferences.defaultPolling;
            if (launcherRefresh < Preferences.minRefresh)
                launcherRefresh = Preferences.defaultRefresh;

            if (servicePolling < Preferences.minPolling)
                servicePolling = Preferences.defaultPolling;
            if (serviceRefresh < Preferences.minRefresh)
                serviceRefresh = Preferences.defaultRefresh;

            // The checked values replace the static intervals in Preferences for the whole
            // program.
            Preferences.launcherPollingInterval = launcherPolling;
            Preferences.launcherRefreshInterval = launcherRefresh;

            Preferences.servicePollingInterval = servicePolling;
            Preferences.serviceRefreshInterval = serviceRefresh;


            // Because ImportPreferences trims values, a delimiter configured as a space or a tab
            // arrives empty and becomes a comma here; any non-empty value is kept as given.
            if (Preferences.reportCSVDelimeter == "")
                Preferences.reportCSVDelimeter = ",";
            if (Preferences.reportCSVQualifer == "")
                Preferences.reportCSVQualifer = "\"";
            // A missing file name gets the same base text as
            // Preferences.defaultJobsSubmissionFileName plus any time suffix, and its type is
            // forced to xlsx, overriding a JobsSubmissionType read earlier. With
            // JobsSubmissionTime true, the name is the base text followed by fileNameDateTime; a
            // configured name never gets the suffix here.
            if (Preferences.reportJobsSubmissionFileName == "")
            {
                Preferences.reportJobsSubmissionFileName = "JobsSubmissionReport" + Preferences.reportJobsSubmissionFileTime;
                Preferences.reportJobsSubmissionFileType = "xlsx";
            }
            // Same rule as the submission report, applied to the pending report.
            if (Preferences.reportJobsPendingFileName == "")
            {
                Preferences.reportJobsPendingFileName = "JobsPendingReport" + Preferences.reportJobsPendingFileTime;
                Preferences.reportJobsPendingFileType = "xlsx";
            }
            if (Preferences.reportJobsSummaryFileName == "")
            {
                Preferences.reportJobsSummaryFileName = "JobsSummaryReport" + Preferences.reportJobsSummaryFileTime;
                Preferences.reportJobsSummaryFileType = "xlsx";
            }
        }

        /// <summary>
        /// Routes one pair by exact, case-sensitive keyword match; interval parts go to this
        /// instance's fields and every other setting goes directly into Preferences.
        /// </summary>
        private void ImportPreferences(string keyword, string value)
        {
            // Trimming means host, address, password and file values lose leading and trailing
            // blanks before they are stored.
            value = value.Trim();

            switch (keyword)
            {
                case "LauncherPollingHours":
                    // A value that is not a whole number, such as 1.5 or empty text, leaves the
                    // part at 0.
                    if (!int.TryParse(value, out launcherPollingHours))
                        launcherPollingHours = 0;
                    break;

                case "LauncherPollingMinutes":
                    if (!int.TryParse(value, out launcherPollingMinutes))
                        launcherPollingMinutes = 0;
                    break;

                case "LauncherPollingSeconds":
                    if (!int.TryParse(value, out launcherPollingSeconds))
                        launcherPollingSeconds = 0;
                    break;

                case "LauncherRefreshHours":
                    if (!int.TryParse(value, out launcherRefreshHours))
                        launcherRefreshHours = 0;
                    break;

                case "LauncherRefreshMinutes":
                    if (!int.TryParse(value, out launcherRefreshMinutes))
                        launcherRefreshMinutes = 0;
                    break;

                case "LauncherRefreshSeconds":
                    if (!int.TryParse(value, out launcherRefreshSeconds))
                        launcherRefreshSeconds = 0;
                    break;

                case "ServicePollingHours":
                    if (!int.TryParse(value, out servicePollingHours))
                        servicePollingHours = 0;
                    break;

                case "ServicePollingMinutes":
                    if (!int.TryParse(value, out servicePollingMinutes))
                        servicePollingMinutes = 0;
                    break;

                case "ServicePollingSeconds":
                    if (!int.TryParse(value, out servicePollingSeconds))
                        servicePollingSeconds = 0;
                    break;

                case "ServiceRefreshHours":
                    if (!int.TryParse(value, out serviceRefreshHours))
                        serviceRefreshHours = 0;
                    break;

                case "ServiceRefreshMinutes":
                    if (!int.TryParse(value, out serviceRefreshMinutes))
                        serviceRefreshMinutes = 0;
                    break;

                case "ServiceRefreshSeconds":
                    if (!int.TryParse(value, out serviceRefreshSeconds))
                        serviceRefreshSeconds = 0;
                    break;

                case "SenderSMTPHost":
                    Preferences.smtpHost = value;
                    break;

                case "SenderSMTPPort":
                    // Unparsable port or timeout text falls back to 587 or 3000 instead of keeping
                    // the earlier value, because TryParse has already overwritten the field with
                    // 0.
                    if (!int.TryParse(value, out Preferences.smtpPort))
                        Preferences.smtpPort = 587;
                    break;

                case "SenderSMTPTimeout":
                    if (!int.TryParse(value, out Preferences.smtpTimeout))
                        Preferences.smtpTimeout = 3000;
                    break;

                case "SenderEnableSSL":
                    // Only true or false, in any letter case, changes the flag; other text such as
                    // yes leaves the previous value.
                    if (value.ToLower() == "true")
                        Preferences.smtpEnableSsl = true;
                    if (value.ToLower() == "false")
                        Preferences.smtpEnableSsl = false;
                    break;

                case "SenderDefaultCredentials":
                    if (value.ToLower() == "true")
                        Preferences.smtpDefaultCredentials = true;
                    if (value.ToLower() == "false")
                        Preferences.smtpDefaultCredentials = false;
                    break;

                case "SenderEmailAddress":
                    Preferences.senderEmail = value;
                    break;

                case "SenderEmailPassword":
                    Preferences.senderPassword = value;
                    break;

                case "ReportingFolder":
                    Preferences.reportFileFolder = value;
                    break;

                case "ReportingCSVDelimeter":
                    Preferences.reportCSVDelimeter = value;
                    break;

                case "ReportingCSVQualifier":
                    Preferences.reportCSVQualifer = value;
                    break;

                case "JobsSubmissionFile":
                    Preferences.reportJobsSubmissionFileName = value;
                    break;

                case "JobsSubmissionTime":
                    // Only true, in any case, sets the suffix; false or any other text leaves
                    // whatever suffix Preferences already holds, which starts empty.
                    if (value.ToLower() == "true")
                        Preferences.reportJobsSubmissionFileTime = fileNameDateTime;
                    break;

                case "JobsSubmissionType":
                    Preferences.reportJobsSubmissionFileType = value;
                    break;

                case "JobsPendingFile":
                    Preferences.reportJobsPendingFileName = value;
                    break;

                case "JobsPendingTime":
                    if (value.ToLower() == "true")
                        Preferences.reportJobsPendingFileTime = fileNameDateTime;
                    break;

                case "JobsPendingType":
                    Preferences.reportJobsPendingFileType = value;
                    break;

                case "JobsSummaryFile":
                    Preferences.reportJobsSummaryFileName = value;
                    break;

                case "JobsSummaryTime":
                    if (value.ToLower() == "true")
                        Preferences.reportJobsSummaryFileTime = fileNameDateTime;
                    break;

                case "JobsSummaryType":
                    Preferences.reportJobsSummaryFileType = value;
                    break;


            }
        }
    }
}
