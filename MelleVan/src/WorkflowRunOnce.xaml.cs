/*
 * Schedules a single run of one workflow at a chosen date, time and time zone, and shows that
 * workflow's pending run and run history. Window_Rendered loads the workflow and labels its
 * submission route. It disables Save for a draft or for a workflow with no route, then fills the
 * zone list and the history grid. Save runs Validate, which turns the entered time into UTC, then
 * Save, which forecasts timestamps for a one-time run and inserts them as pending entries. Every
 * exit hides this window and shows the parent through ReturnToParent. The isClosing flag stops
 * Window_Closing from running the cancel path a second time.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;
using BeldaTec;
using MMLibD;
using MMLibIdle;
using MMLibL;
using MMLibM;

namespace MelleVan
{
	public partial class WorkflowRunOnce : WindowBase
	{
		/// <summary>
		/// The window behind this one, shown again when this dialog exits.
		/// </summary>
		Window inParent;
		const string myClass = "WorkflowRunOnce";
		int inWorkflowId;
		/// <summary>
		/// Replaced in Window_Rendered by a clone of the first job read; Save changes this copy
		/// before forecasting.
		/// </summary>
		UserAutomationWorkflowModel workflowModel = new UserAutomationWorkflowModel();
		bool isVisible = true;
		bool isClosing = false;
		/// <summary>
		/// After Validate succeeds this holds the run time already converted to UTC, which Save
		/// passes to the forecaster.
		/// </summary>
		DateTime selectedRunDateTime = MMLibD.Constants.emptyDate;
		string selectedTimeZone = "";
		/// <summary>
		/// Offset of the chosen zone from UTC on the entered run date, taken when Validate runs.
		/// </summary>
		TimeSpan selectedTimeOffset = BeldaTec.Constants.zeroTimeSpan;
		/// <summary>
		/// Kept in the same order as comboBoxTimeZone's items, so the combo's SelectedIndex indexes
		/// straight into this list.
		/// </summary>
		List<TimeZoneInfo> timeZones = new List<TimeZoneInfo>();
		/// <summary>
		/// Drawn as the first row of the history grid; when BuildPendingJob finds no pending entry,
		/// the row keeps the values it already had.
		/// </summary>
		SysAutomationJobReportModel pendingJob = new SysAutomationJobReportModel();
		List<SysAutomationJobReportModel> historyList = new List<SysAutomationJobReportModel>();
		/// <summary>
		/// Set true only at the end of Window_Rendered, so RadioHistory_Checked ignores checks made
		/// before the lists are built.
		/// </summary>
		bool started = false;

		public WorkflowRunOnce(Window parent, int workflowId)
		{
			InitializeComponent();
			MMLibM.Variables.traceLocale = myClass;
			Title = "RenteTor: Jobs Designer";
			inParent = parent;
			inWorkflowId = workflowId;
			ShowMessage("", true);
		}

		private void Window_Rendered(object sender, EventArgs e)
		{
			List<UserAutomationWorkflowModel> topLevelJobs = new List<UserAutomationWorkflowModel>();
			// A failed read leaves Save disabled and stops before any label, zone or history is
			// filled.
			if (!new UserAutomationWorkflowReadWrite().Read(inWorkflowId, false, false, false, ref topLevelJobs))
			{
				ShowMessage("An error was encountered; please see the error log", true);
				buttonSave.IsEnabled = false;
				return;
			}
			// Read succeeded but found no job; the message shown is whatever
			// MMLibM.Variables.homeReturningMessage already holds.
			if (topLevelJobs.Count == 0)
			{
				ShowMessage(MMLibM.Variables.homeReturningMessage, MMLibM.Variables.homeReturningError);
				buttonSave.IsEnabled = false;
				return;
			}
			// Only the first job returned is used.
			workflowModel = (UserAutomationWorkflowModel)topLevelJobs[0].Clone();
			labelWorkflowName.Content = workflowModel.WorkflowName;
			// A draft job disables Save, but its name, route and history are still shown.
			if (workflowModel.DraftInd)
			{
				buttonSave.IsEnabled = false;
				ShowMessage("This job is in 'draft' maintenance state, so it cannot be run this way!");
			}
			if (workflowModel.ViaLauncherInd && workflowModel.ViaWinServiceInd)
			{
				labelSubmissionVia.Content = "Win Service or Launcher App";
			}
			else if (workflowModel.ViaLauncherInd)
			{
				labelSubmissionVia.Content = "Launcher App";
			}
			else if (workflowModel.ViaWinServiceInd)
			{
				labelSubmissionVia.Content = "Win Service";
			}
			else
			{
				// With neither launcher nor Windows service flagged, the job can't be run from
				// here, so Save is disabled.
				labelSubmissionVia.Content = "N/A";
				buttonSave.IsEnabled = false;
				ShowMessage("This job is set up for external submission, so it cannot be run this way!", true);
			}
			// BuildHistoryList and DisplayHistoryList both clear the status label, so the draft or
			// route message is kept here and shown again afterwards. If the history read fails,
			// its error takes precedence.
			string keptMessage = labelStatusMsg.Content as string ?? "";
			PopulateTimeZones();
			bool historyRead = BuildHistoryList();
			DisplayHistoryList();
			if (!historyRead)
			{
				ShowMessage("An error was encountered; please see the error log", true);
			}
			else if (keptMessage != "")
			{
				ShowMessage(keptMessage, true);
			}
			started = true;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Closing from the title bar takes the cancel path; after Save or Cancel, isClosing is
			// already true, so this is skipped.
			if (!isClosing)
			{
				CancelMaint();
			}
		}

		private void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			ShowMessage("", true);
			if (!Validate())
			{
				return;
			}
			// Disabled before Save so a second click can't insert the run twice; it stays disabled
			// if Save fails.
			buttonSave.IsEnabled = false;
			if (!Save())
			{
				return;
			}
			isClosing = true;
			ReturnToParent();
			Close();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			CancelMaint();
			Close();
		}

		private void CancelMaint()
		{
			// Leaves a cancel message in the shared homeReturningMessage and marks the window as
			// closing before the parent is shown.
			MMLibM.Variables.homeReturningMessage = "''Run Once' is cancelled";
			isClosing = true;
			ReturnToParent();
		}

		private void ReturnToParent()
		{
			// Hiding first lets the parent take this window's coordinates before it is shown.
			Hide();
			Display.RestoreWindowCoordinates(this, inParent);
			inParent.Show();
		}

		private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
		{
			Instructions dialogWindow = new Instructions(this, "rentetor-workflow-run");
			dialogWindow.Show();
		}

		private void PopulateTimeZones()
		{
			// Fills timeZones and the combo in the same loop so their indexes match.
			foreach (TimeZoneInfo tzInfo in TimeZoneInfo.GetSystemTimeZones())
			{
				timeZones.Add(tzInfo);
				comboBoxTimeZone.Items.Add(tzInfo.DisplayName);
			}
			comboBoxTimeZone.SelectedIndex = -1;
			// First tries an exact Id match with the local zone.
			TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;
			for (int idx = 0; idx < timeZones.Count; idx++)
			{
				if (timeZones[idx].Id == timeZoneInfo.Id)
				{
					comboBoxTimeZone.SelectedIndex = idx;
					break;
				}
			}
			TimeSpan localOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
			// If there is no Id match, falls back to the first zone whose current offset equals
			// the local one. For example, local +01:00 selects the first listed zone at +01:00
			// now. If nothing matches, the combo stays at -1 and Validate asks for a zone.
			if (comboBoxTimeZone.SelectedIndex < 0)
			{
				for (int idx = 0; idx < timeZones.Count; idx++)
				{
					if (timeZones[idx].GetUtcOffset(DateTime.UtcNow) == localOffset)
					{
						comboBoxTimeZone.SelectedIndex = idx;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Turns the entered wall-clock time into UTC by subtracting the chosen zone's run-date
		/// offset. For example, 14:30:00 in a zone at +02:00 gives 12:30:00, which must still be
		/// later than DateTime.UtcNow. Fields are trimmed and written back so the user sees what
		/// was checked.
		/// </summary>
		private bool Validate()
		{
			ShowMessage("", true);
			textRunTimeHH.Text = textRunTimeHH.Text.Trim();
			textRunTimeMM.Text = textRunTimeMM.Text.Trim();
			textRunTimeSS.Text = textRunTimeSS.Text.Trim();
			// Checks run in a fixed order, date, blanks, hour, minute, seconds, zone, and only the
			// first failure is reported.
			if (!datePickerRunDate.SelectedDate.HasValue)
			{
				ShowMessage("Date must be selected", true);
				return false;
			}
			if ((textRunTimeHH.Text == "") || (textRunTimeMM.Text == "") || (textRunTimeSS.Text == ""))
			{
				ShowMessage("Time must be selected", true);
				return false;
			}
			DateTime pickedDate = (DateTime)datePickerRunDate.SelectedDate;
			int hourPart;
			if (!Int32.TryParse(textRunTimeHH.Text, out hourPart) || (hourPart < 0) || (hourPart > 23))
			{
				ShowMessage("Invalid hour, must be between 0 and 23", true);
				return false;
			}
			int minutePart;
			if (!Int32.TryParse(textRunTimeMM.Text, out minutePart) || (minutePart < 0) || (minutePart > 59))
			{
				ShowMessage("Invalid minute, must be between 0 and 59", true);
				return false;
			}
			int secondPart;
			if (!Int32.TryParse(textRunTimeSS.Text, out secondPart) || (secondPart < 0) || (secondPart > 59))
			{
				ShowMessage("Invalid seconds, must be between 0 and 59", true);
				return false;
			}
			// Built as a plain wall-clock time that is read as a time in the chosen zone.
			selectedRunDateTime = new DateTime(pickedDate.Year, pickedDate.Month, pickedDate.Day, hourPart, minutePart, secondPart);
			if (comboBoxTimeZone.SelectedIndex < 0)
			{
				ShowMessage("Time zone must be selected", true);
				return false;
			}
			selectedTimeZone = timeZones[comboBoxTimeZone.SelectedIndex].Id;
			// The offset is the one in force at the entered date and time, so a zone at +01:00 in
			// winter and +02:00 in summer uses +02:00 for a summer date.
			selectedTimeOffset = timeZones[comboBoxTimeZone.SelectedIndex].GetUtcOffset(selectedRunDateTime);
			TimeSpan localOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
			if (comboBoxTimeZone.SelectedIndex < 0)
			{
				for (int idx = 0; idx < timeZones.Count; idx++)
				{
					if (timeZones[idx].GetUtcOffset(DateTime.UtcNow) == localOffset)
					{
						comboBoxTimeZone.SelectedIndex = idx;
						break;
					}
				}
			}
			selectedRunDateTime = selectedRunDateTime - selectedTimeOffset;
			// Both sides are UTC here. For example, 08:00 in a -05:00 zone becomes 13:00 and fails
			// if it is now 13:00:01 UTC.
			if (selectedRunDateTime < DateTime.UtcNow)
			{
				ShowMessage("Run date and time must be in the future", true);
				return false;
			}
			return true;
		}

		private bool Save()
		{
			// These changes are made only on the in-memory model, so the forecaster sees an active
			// one-time job; the model itself isn't written here.
			workflowModel.FrequencyKeyword = "onetime";
			workflowModel.DisabledInd = false;
			workflowModel.CompletedInd = false;
			workflowModel.SuspendedInd = false;
			List<DateTime> targetTimestamps = new List<DateTime>();
			ScheduleForecaster forecaster = new ScheduleForecaster();
			// Forecasts from now, using selectedRunDateTime as both the start and the end of the
			// window.
			forecaster.Forecast(workflowModel, DateTime.UtcNow, selectedRunDateTime, selectedRunDateTime, ref targetTimestamps, 0, 0);

			string errorMsg;
			// Only the forecast timestamps are inserted; on failure the library's message is shown
			// and the window stays open.
			if (!new SysPendingReadWrite().Insert(workflowModel.WorkflowId, targetTimestamps, out errorMsg))
			{
				ShowMessage(errorMsg, true);
				return false;
			}
			return true;
		}

		private void GridSelection_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ShowMessage("", true);
		}

		/// <summary>
		/// Switches the grid between UTC and local times without reading the data again.
		/// </summary>
		private void RadioHistory_Checked(object sender, RoutedEventArgs e)
		{
			if (!started)
			{
				return;
			}
			DisplayHistoryList();
		}

		private void ButtonRefreshHistory_Click(object sender, RoutedEventArgs e)
		{
			BuildHistoryList();
			DisplayHistoryList();
		}

		private void BuildPendingJob()
		{
			List<JobCompiledModel> jobPlan = new List<JobCompiledModel>();
			JobListCompiler jobCompiler = new JobListCompiler();
			// Compiles the plan only to read the workflow's current flags and submission route.
			jobCompiler.Build(inWorkflowId, false, true, true, ref jobPlan);
			if (jobPlan.Count > 0)
			{
				// For a workflow that won't run on schedule, the row shows a status derived from
				// its flags and "Pending" as its times.
				if ((jobPlan[0].workflow.DisabledInd == true) ||
					(jobPlan[0].workflow.DraftInd == true) ||
					(jobPlan[0].workflow.CompletedInd == true) ||
					(jobPlan[0].workflow.SuspendedInd == true) ||
					(jobPlan[0].workflow.TriggerBy != "schedule"))
				{
					string jobStatus = BeldaTec.Functions.DeriveJobStatus(jobPlan[0].workflow.DraftInd,
						jobPlan[0].workflow.BuildFailedInd, jobPlan[0].workflow.CompletedInd, jobPlan[0].workflow.SuspendedInd, jobPlan[0].workflow.DisabledInd);
					// An empty derived status falls back to "Pending".
					if (jobStatus == "")
					{
						pendingJob.Status = "Pending";
					}
					else
					{
						pendingJob.Status = jobStatus;
					}
					if (jobPlan[0].viaLauncherInd && jobPlan[0].viaWinServiceInd)
					{
						pendingJob.SubmittedVia = "Any";
					}
					else if (jobPlan[0].viaLauncherInd)
					{
						pendingJob.SubmittedVia = "Launcher";
					}
					else if (jobPlan[0].viaWinServiceInd)
					{
						pendingJob.SubmittedVia = "Win Service";
					}
					else
					{
						pendingJob.SubmittedVia = "N/A";
					}
					pendingJob.ShowStartTime = "Pending";
					pendingJob.ShowUTCTime = "Pending";
					pendingJob.ShowLocalTime = "Pending";
					pendingJob.ShowLapsTime = "";
					pendingJob.Message = "";
					pendingJob.AutomationJobLogId = -1;

					return;
				}
			}
			List<SysAutomationPendingModel> pendingJobs = new List<SysAutomationPendingModel>();
			SysPendingReadWrite pendingReader = new SysPendingReadWrite();
			// Otherwise the first pending entry supplies the row's UTC and local times; a failed
			// read or no entry leaves pendingJob as it was.
			if (!pendingReader.Read(inWorkflowId, true, true, ref pendingJobs))
			{
				return;
			}
			if (pendingJobs.Count == 0)
			{
				return;
			}
			if (pendingJobs[0].ViaLauncherInd && pendingJobs[0].ViaWinServiceInd)
			{
				pendingJob.SubmittedVia = "Any";
			}
			else if (pendingJobs[0].ViaLauncherInd)
			{
				pendingJob.SubmittedVia = "Launcher";
			}
			else if (pendingJobs[0].ViaWinServiceInd)
			{
				pendingJob.SubmittedVia = "Win Service";
			}
			else
			{
				pendingJob.SubmittedVia = "N/A";
			}
			pendingJob.ShowUTCTime = pendingJobs[0].UTCDateTime;
			pendingJob.ShowLocalTime = pendingJobs[0].LocalDateTime;
			pendingJob.ShowLapsTime = "";
			pendingJob.Status = "Pending";
			pendingJob.Message = "";
			pendingJob.AutomationJobLogId = -1;
		}

		private bool BuildHistoryList()
		{
			ShowMessage("", true);
			// Clears the log rows and rebuilds the pending row before reading the log for this
			// workflow between MMLibD.Constants.emptyDate and ultimateDate.
			historyList.Clear();
			BuildPendingJob();
			SysAutomationJobLog historyReader = new SysAutomationJobLog();
			if (!historyReader.Read(100, 0, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref historyList, -1, inWorkflowId))
			{
				ShowMessage("An error was encountered; please see the error log", true);
				// Returns false only when the log read fails; problems building the pending row
				// don't change the result.
				return false;
			}
			return true;
		}

		private void DisplayHistoryList()
		{
			ShowMessage("", true);
			reportHistory.Items.Clear();
			string onLineDateTime;
			// The radio choice decides whether ShowStartTime receives the UTC or the local string.
			if (radioSubmissionUTC.IsChecked == true)
			{
				onLineDateTime = pendingJob.ShowUTCTime;
			}
			else
			{
				onLineDateTime = pendingJob.ShowLocalTime;
			}
			// The pending row always comes first, then the log rows in the order they were read;
			// new row objects leave historyList unchanged.
			reportHistory.Items.Add(new SysAutomationJobReportModel()
			{
				ShowStartTime = onLineDateTime,
				ShowLapsTime = pendingJob.ShowLapsTime,
				SubmittedVia = pendingJob.SubmittedVia,
				Status = pendingJob.Status,
				Message = pendingJob.Message,
				AutomationJobLogId = pendingJob.AutomationJobLogId,
			});
			for (int idx = 0; idx < historyList.Count; idx++)
			{
				if (radioSubmissionUTC.IsChecked == true)
				{
					onLineDateTime = historyList[idx].ShowUTCTime;
				}
				else
				{
					onLineDateTime = historyList[idx].ShowLocalTime;
				}
				reportHistory.Items.Add(new SysAutomationJobReportModel()
				{
					ShowStartTime = onLineDateTime,
					ShowLapsTime = historyList[idx].ShowLapsTime,
					SubmittedVia = historyList[idx].SubmittedVia,
					Status = historyList[idx].Status,
					Message = historyList[idx].Message,
					AutomationJobLogId = historyList[idx].AutomationJobLogId,
				});
			}
		}

		/// <summary>
		/// Error defaults to true (Firebrick); false gives CadetBlue. The message is trimmed, so
		/// whitespace alone hides the label. Trim is called on the message, so it must not be null.
		/// </summary>
		private void ShowMessage(string message, bool error = true)
		{
			labelStatusMsg.Content = "";
			if (!error)
			{
				labelStatusMsg.Background = Brushes.CadetBlue;
			}
			else
			{
				labelStatusMsg.Background = Brushes.Firebrick;
			}
			message = message.Trim();
			if (message == "")
			{
				labelStatusMsg.Visibility = Visibility.Hidden;
			}
			else
			{
				labelStatusMsg.Visibility = Visibility.Visible;
			}
			labelStatusMsg.Content = message;
		}

		private void reportHistory_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}
	}
}
