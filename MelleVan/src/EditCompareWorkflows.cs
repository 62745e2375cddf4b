/*
 * Decides whether two workflow models hold the same settings by comparing their properties one at
 * a time with each type's != operator. The single static method keeps no state and walks a fixed
 * list of checks: identity, launch mode, trigger, schedule, overrun, missed-run,
 * failure-notification and status fields. It returns false at the first mismatch. Properties not
 * named in the list have no effect on the result.
 */
using System;
using BeldaTec;
using BeldaTecExt;
using MMLibD;
using MMLibL;

namespace MelleVan {
	public static class EditCompareWorkflows {

		/// <summary>
		/// Returns true only when every property checked below is equal in both models; passing
		/// null for either argument throws NullReferenceException at the first property read.
		/// Because checks stop at the first difference, their order changes how much work is done
		/// but never the result.
		/// </summary>
		public static Boolean
		Compare(UserAutomationWorkflowModel workflow1,
				UserAutomationWorkflowModel workflow2) {

			// Id and name are compared first, so models of different workflows are rejected before
			// any trigger or schedule fields are read.
			if (workflow1.WorkflowId != workflow2.WorkflowId) { return false; }
			if (workflow1.WorkflowName != workflow2.WorkflowName) { return false; }
			if (workflow1.ViaLauncherInd != workflow2.ViaLauncherInd) {
				return false;
			}
			if (workflow1.ViaWinServiceInd != workflow2.ViaWinServiceInd) {
				return false;
			}
			if (workflow1.Description != workflow2.Description) { return false; }
			if (workflow1.SingleTaskInd != workflow2.SingleTaskInd) {
				return false;
			}
			if (workflow1.TriggerBy != workflow2.TriggerBy) { return false; }
			if (workflow1.TriggerFolder != workflow2.TriggerFolder) {
				return false;
			}
			if (workflow1.TriggerFile != workflow2.TriggerFile) { return false;}
			if (workflow1.TriggerFileDeleteInd
				!=
				workflow2.TriggerFileDeleteInd) { return false; }
			if (workflow1.TriggerDeleteAtEndInd
				!=
				workflow2.TriggerDeleteAtEndInd) { return false; }
			if (workflow1.TriggerArchive != workflow2.TriggerArchive) {
				return false;
			}
			if (workflow1.TriggerWorkflowId
				!=
				workflow2.TriggerWorkflowId) { return false; }
			if (workflow1.FrequencyId != workflow2.FrequencyId) {
				return false;
			}
			// The date-time fields, including CurrentDateTime, are part of the comparison, so two
			// models that differ only in these values are reported as different.
			if (workflow1.RunDateTime != workflow2.RunDateTime) {
				return false;
			}
			if (workflow1.CurrentDateTime != workflow2.CurrentDateTime) {
				return false;
			}
			if (workflow1.TimeZone != workflow2.TimeZone) { return false; }
			if (workflow1.TimeOffset != workflow2.TimeOffset) {return false;}
			if (workflow1.EndDateTime != workflow2.EndDateTime) {
				return false;
			}
			if (workflow1.IntervalMonths != workflow2.IntervalMonths) {
				return false;
			}
			if (workflow1.IntervalWeeks != workflow2.IntervalWeeks) {
				return false;
			}
			if (workflow1.IntervalDays != workflow2.IntervalDays) {
				return false;
			}
			if (workflow1.IntervalHours != workflow2.IntervalHours) {
				return false;
			}
			if (workflow1.IntervalMinutes != workflow2.IntervalMinutes) {
				return false;
			}
			if (workflow1.ConcurrentRunInd != workflow2.ConcurrentRunInd) {
				return false;
			}
			if (workflow1.OverrunWarningAfter != workflow2.OverrunWarningAfter) {
				return false;
			}
			if (workflow1.OverrunTerminateAfter
				!=
				workflow2.OverrunTerminateAfter) { return false; }
			if (workflow1.MissedIgnoreInd != workflow2.MissedIgnoreInd) {
				return false;
			}
			if (workflow1.MissedRunCatchUpInd
				!=
				workflow2.MissedRunCatchUpInd) { return false; }
			if (workflow1.FailIgnoreInd != workflow2.FailIgnoreInd) {
				return false;
			}
			if (workflow1.FailSuspendInd != workflow2.FailSuspendInd) {
				return false;
			}
			if (workflow1.FailNotifyByTextInd
				!=
				workflow2.FailNotifyByTextInd) { return false; }
			if (workflow1.FailNotifyByEmailInd != workflow2.FailNotifyByEmailInd) {
				return false;
			}
			if (workflow1.FailNotifyBySoundInd != workflow2.FailNotifyBySoundInd) {
				return false;
			}
			if (workflow1.FailSoundId != workflow2.FailSoundId) {
				return false;
			}
			if (workflow1.FailSoundFile != workflow2.FailSoundFile) {
				return false;
			}
			if (workflow1.FailUseDefaultContactsInd
				!=
				workflow2.FailUseDefaultContactsInd) { return false; }
			// Status flags are compared too, so models differing only in draft, build-failed,
			// completed, suspended or disabled state are not equal.
			if (workflow1.DraftInd != workflow2.DraftInd) { return false; }
			if (workflow1.BuildFailedInd != workflow2.BuildFailedInd) {
				return false;
			}
			if (workflow1.CompletedInd != workflow2.CompletedInd) {
				return false;
			}
			if (workflow1.SuspendedInd != workflow2.SuspendedInd) {
				return false;
			}
			if (workflow1.DisabledInd != workflow2.DisabledInd) { return false; }
			if (workflow1.FrequencyKeyword != workflow2.FrequencyKeyword) {
				return false;
			}
			// Reached only when none of the checks above found a difference.
			return true;
		}

	}
}
