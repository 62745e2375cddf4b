/*
 * Holds one value entry tied to a decision task in a workflow. It carries task names, a type, and
 * ControlLeft and ControlTop doubles that start at -1. It also has a sequence number, an exit code
 * and criteria, and four booleans (Used, Add, Change and Remove) that all start false.
 */
using System;
using System.Net.Mail;

namespace BeldaTec
{
    public class UserAutomationValueModel
    {
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int WorkflowId { get; set; } = -1;
        public int DecisionTaskId { get; set; } = -1;
        public int ValueTaskId { get; set; } = -1;
        public string TaskName { get; set; } = "";
        public string TaskShortName { get; set; } = "";
        public string Description { get; set; } = "";
        public string TaskType { get; set; } = "";
        public double ControlLeft { get; set; } = -1;
        public double ControlTop { get; set; } = -1;
        public int ValueSeq { get; set; } = -1;
        public uint ExitCode { get; set; } = 0;
        public String Criteria { get; set; } = "";
        public bool Used { get; set; } = false;
        public bool Add { get; set; } = false;
        public bool Change { get; set; } = false;
        public bool Remove { get; set; } = false;

    }
}
