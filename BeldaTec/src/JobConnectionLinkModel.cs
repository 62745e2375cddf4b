/*
 * Holds a task's id, names and type with the ids of the tasks before and after it; ids start at -1
 * and text starts empty.
 */
namespace BeldaTec
{
    public class JobConnectionLinkModel
    {
        public int TaskId { get; set; } = -1;
        public string TaskName { get; set; } = "";
        public string TaskShortName { get; set; } = "";
        public string TaskType { get; set; } = "";
        public int BeforeTaskId { get; set; } = -1;
        public int AfterTaskId { get; set; } = -1;
    }
}
