/*
 * Holds static state shared by any code that can reach this public class: two counters starting at
 * zero, a dialog-updated flag, and model instances for a workflow, task, decision list, notify,
 * question and pause. Every model field is created once when the class is first used.
 */
using System;
using System.Collections.Generic;
using BeldaTec;

namespace MelleVan {
	public static class Variables {
		public static Int32
		taskCount = 0;
		public static Int32
		workflowCount = 0;
		public static Boolean
		dialogUpdated = false;
		/// <summary>
		/// These start as new empty instances rather than null, so readers need no null check
		/// unless some code assigns null.
		/// </summary>
		public static UserAutomationWorkflowModel
		dialogWorkflow = new UserAutomationWorkflowModel();
		public static UserAutomationTaskModel
		dialogTask = new UserAutomationTaskModel();
		public static List<UserAutomationValueModel>
		decisions = new List<UserAutomationValueModel>();
		public static UserAutomationNotifyModel
		notify = new UserAutomationNotifyModel();
		public static UserAutomationQuestionModel
		question = new UserAutomationQuestionModel();
		public static UserAutomationPauseModel
		pause = new UserAutomationPauseModel();
		/// <summary>
		/// Starts as an empty string, not null.
		/// </summary>
		public static String
		showLast = "";
	};
}
