/*
 * Dialog that edits a private copy of an automation task and writes it to storage on Save. Save
 * skips the write for an existing task equal to Variables.dialogTask, inserts when TaskId is
 * negative, otherwise updates, and on success copies the saved task back into
 * Variables.dialogTask.
 */
using BeldaTec;
using MMLibM;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MelleVan
{
	/// <summary>
	/// Interaction logic for EditTaskQuestionDialog.xaml
	/// </summary>
	public partial class EditTaskQuestionDialog : WindowBase
	{
		private Window inParent = null;
		private const string myClass = "EditTaskQuestionDialog";
		private string saveTraceLocale = null;
		private bool started = false;
		private UserAutomationTaskModel newTask = new UserAutomationTaskModel();

		public EditTaskQuestionDialog(Window parent, UserAutomationTaskModel task,
			string workflowName)
			{
			InitializeComponent();
			MMLibM.Variables.traceLocale = myClass;
			saveTraceLocale = MMLibM.Variables.traceLocale;

			inParent = parent;

			// ReportFiles gets its own list so list edits made here stay in the dialog's copy.
			newTask = (UserAutomationTaskModel)task.Clone();
			newTask.ReportFiles = new List<string>(task.ReportFiles);
			labelWorkflowName.Content = workflowName;

			PopulateScreen();

			// An empty message hides the status label.
			ShowMessage("");
			started = true;
			}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ShowInTaskbar = false;
		}

		private void ButtonSave_Click(object sender, RoutedEventArgs e)
			{
			ShowMessage("");
			bool ok = Save();
			if (!ok)
				{
				return;
				}

			DialogResult = true;
			Close();
			}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
			{
			BeldaTec.Variables.dialogMessage = "Input conditions editing cancelled";
			DialogResult = false;
			Close();
			}

		private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
			{
			Instructions instructions = new Instructions(this, "rentetor-edit-question");
			instructions.Show();
			}

		private void PopulateScreen()
			{
			}

		private bool Save()
			{
			// An existing task (TaskId 0 or more) equal to the last saved copy counts as saved
			// with no write; a new task with a negative id always goes to storage.
			if(newTask.TaskId >= 0 && EditCompareTasks.Compare(Variables.dialogTask, newTask))
				{
				return true;
				}

			// This is set before the write, so it is true even when the insert or update fails.
			Variables.dialogUpdated = true;

			//
			// Update DB
			//
			bool ok = false;
			string message = "";
			int taskId = newTask.TaskId;
			UserAutomationTaskReadWrite taskReadWrite = new UserAutomationTaskReadWrite();
			if(newTask.TaskId < 0)
				{
				// Insert returns the new id through taskId, which is then copied into newTask
				// below.
				ok = taskReadWrite.Insert(newTask, ref taskId, out message);
				}
			else
				{
				ok = taskReadWrite.Update(newTask, out message);
				}
			// error defaults to true, so this message shows on a Firebrick background even after a
			// successful write.
			ShowMessage(message);
			if(ok == true)
				{
				BeldaTec.Variables.dialogMessage = message;

				newTask.TaskId = taskId;

				// The saved task is cloned again, with its own ReportFiles list, so the comparison
				// on the next Save checks against it.
				Variables.dialogTask = (UserAutomationTaskModel)newTask.Clone();
				Variables.dialogTask.ReportFiles = new List<string>(newTask.ReportFiles);
				}

			return ok;
			}

		private void ShowMessage(string message, bool error = true)
			{
			labelStatusMsg.Content = "";

			if (error == false)
				{
				labelStatusMsg.Background = Brushes.CadetBlue;
				}
			else
				{
				labelStatusMsg.Background = Brushes.Firebrick;
				}

			// A whitespace-only message trims to empty and hides the label.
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

			return;
			}
		}
	}
