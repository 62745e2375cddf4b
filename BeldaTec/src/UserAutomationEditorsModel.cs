/*
 * Data holder joining a workflow and a task with an editor's keyword, name and description plus
 * state flags. Ids start at -1 and strings start empty; DraftInd alone starts true and the other
 * four flags start false, so a new instance reads as a draft.
 */
namespace BeldaTec
{
    public class UserAutomationEditorsModel
    {
        public int WorkflowId { get; set; } = -1;
        public string WorkflowName { get; set; } = "";
        public int TaskId { get; set; } = -1;
        public string TaskName { get; set; } = "";
        public string TaskShortName { get; set; } = "";
        public string TaskDescription { get; set; } = "";
        public string TaskType { get; set; } = "";
        public string EditKeyword { get; set; } = "";
        public string EditName { get; set; } = "";
        public string EditorDescription { get; set; } = "";
        public string ShowName { get; set; } = "";
        public bool DraftInd { get; set; } = true;
        public bool BuildFailedInd { get; set; } = false;
        public bool CompletedInd { get; set; } = false;
        public bool SuspendedInd { get; set; } = false;
        public bool DisabledInd { get; set; } = false;
    }
}
