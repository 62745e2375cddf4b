using System;
using System.Linq;
using BeldaTec;

namespace MelleVan {
	/// <summary>
	/// Field-by-field equality test for two task definitions, the counterpart of
	/// EditCompareWorkflows. Only the stored settings count: audit fields and the designer's
	/// control fields are left out.
	/// </summary>
	public static class EditCompareTasks {

		/// <summary>
		/// Returns true when nothing differs. Neither argument is checked for null.
		/// </summary>
		public static Boolean
		Compare(UserAutomationTaskModel task1,
				UserAutomationTaskModel task2) {

			return task1.WorkflowId == task2.WorkflowId
				&& task1.TaskId == task2.TaskId
				&& task1.TaskName == task2.TaskName
				&& task1.TaskShortName == task2.TaskShortName
				&& task1.Description == task2.Description
				&& task1.TaskType == task2.TaskType
				&& task1.ControlLeft == task2.ControlLeft
				&& task1.ControlTop == task2.ControlTop
				&& task1.ParentTaskId == task2.ParentTaskId
				&& task1.AutomationAppId == task2.AutomationAppId
				&& task1.CommandFolder == task2.CommandFolder
				&& task1.CommandExec == task2.CommandExec
				&& task1.CommandParameters == task2.CommandParameters
				&& task1.ValueSeq == task2.ValueSeq
				&& task1.ExitCode == task2.ExitCode
				&& task1.Criteria == task2.Criteria
				&& task1.NotifyByTextInd == task2.NotifyByTextInd
				&& task1.NotifyByEmailInd == task2.NotifyByEmailInd
				&& task1.NotifyBySoundInd == task2.NotifyBySoundInd
				&& task1.SoundId == task2.SoundId
				&& task1.SoundFile == task2.SoundFile
				&& task1.UseDefaultContactsInd == task2.UseDefaultContactsInd
				&& task1.ReportFolder == task2.ReportFolder
				&& task1.ReportFiles.SequenceEqual(task2.ReportFiles)
				&& task1.MessageSubject == task2.MessageSubject
				&& task1.MessageBody == task2.MessageBody
				&& task1.SubmitWorkflowId == task2.SubmitWorkflowId
				&& task1.PauseHours == task2.PauseHours
				&& task1.PauseMinutes == task2.PauseMinutes
				&& task1.PauseSeconds == task2.PauseSeconds;
		}

	}
}
