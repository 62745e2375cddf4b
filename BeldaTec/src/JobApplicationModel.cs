/*
 * Carries one automation application and its executable: ids, keywords, the command's folder,
 * executable and parameters, a description and an assist flag. Ids start at -1 and strings empty,
 * so a new instance holds no null strings.
 */
using System;

namespace BeldaTec
{
    public class JobApplicationModel
    {
        public int AutomationAppId { get; set; } = -1;
        public int ApplicationId { get; set; } = -1;
        public int ExecutableId { get; set; } = -1;
        public string AutomationAppName { get; set; } = "";
        public string ShortName { get; set; } = "";
        public string ApplicationKeyword { get; set; } = "";
        public string ExecutableKeyword { get; set; } = "";
        public string CommandFolder { get; set; } = "";
        public string CommandExec { get; set; } = "";
        public string CommandParameters { get; set; } = "";
        public string Description { get; set; } = "";
        public bool AssistAvailInd { get; set; } = false;
    }
}
