/*
 * Bundles one workflow with its tasks, connections, reports and notifications in a single object.
 * Every property starts as a new empty instance, so none is null unless a caller sets it.
 */
using System.Collections.Generic;

namespace BeldaTec
{
    public class UserAutomationImportExport {
        public UserAutomationWorkflowModel Workflow {get;set;} = new UserAutomationWorkflowModel();
        public List<UserAutomationTaskModel> TaskList { get; set; } = new List<UserAutomationTaskModel>();
        public List<UserAutomationConnectModel> ConnectList { get; set; } = new List<UserAutomationConnectModel>();
        public List<UserAutomationReportModel> ReportList { get; set; } = new List<UserAutomationReportModel>();

        public List<UserAutomationNotifyModel> NotifyList { get; set; } = new List<UserAutomationNotifyModel>();
    }
}
