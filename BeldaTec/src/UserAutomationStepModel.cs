/*
 * Describes one workflow step. It holds the following task, the command folder, executable and
 * parameters to run, and the exit code and criteria. It also holds text, email and sound
 * notification flags, report files, message text, a workflow to submit, and a pause split into
 * hours, minutes and seconds.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;

namespace BeldaTec
{
    public class UserAutomationStepModel
    {
        /// <summary>
        /// MemberwiseClone copies the ReportFiles reference, not the list, so adding a file to a
        /// clone's ReportFiles also changes the original's list.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int WorkflowId { get; set; } = -1;
        public int TaskId { get; set; } = -1;
        public int NextTaskId { get; set; } = -1;
        public String TaskShortName { get; set; } = "";
        public String TaskType { get; set; } = "";
        public int ParentTaskId { get; set; } = -1;
        public int AutomationAppId { get; set; } = -1;
        public String CommandFolder { get; set; } = "";
        public String CommandExec { get; set; } = "";
        public String CommandParameters { get; set; } = "";
        /// <summary>
        /// Unsigned, so an exit code can never be negative here; it starts at 0.
        /// </summary>
        public uint ExitCode { get; set; } = 0;
        public String Criteria { get; set; } = "";
        public bool NotifyByTextInd { get; set; } = false;
        public bool NotifyByEmailInd { get; set; } = false;
        public bool NotifyBySoundInd { get; set; } = false;
        public int SoundId { get; set; } = -1;
        public String SoundFile { get; set; } = "";
        public bool UseDefaultContactsInd { get; set; } = false;
        public String ReportFolder { get; set; } = "";
        public List<String> ReportFiles { get; set; } = new List<string>();
        public String MessageSubject { get; set; } = "";
        public String MessageBody { get; set; } = "";
        public int SubmitWorkflowId { get; set; } = -1;
        public int PauseHours { get; set; } = 0;
        public int PauseMinutes { get; set; } = 0;
        public int PauseSeconds { get; set; } = 0;

    }
}
