/*
 * Lists the editors of one workflow and returns the one the user clicks. The constructor loads
 * rows through UserAutomationTaskReadWrite.ReadEditors and shows only those with a non-empty
 * EditKeyword. Select_Click copies the clicked row's TaskId and EditKeyword into public fields and
 * closes. After the dialog closes, the caller reads those fields.
 */
using System.Windows;
using System.Windows.Documents;
using System.Collections.Generic;
using BeldaTec;
using MMLibM;

namespace MelleVan
{
	public partial class WorkflowEditorsDialog : WindowBase
	{
		Window inParent;
		int inWorkflowId;
		const string myClass = "WorkflowEditorsDialog";
		List<UserAutomationEditorsModel> editorsList = new List<UserAutomationEditorsModel>();
		bool started = false;
		/// <summary>
		/// Stays -1, and SelectedEditKeyword stays "", when the dialog is closed by Cancel or the
		/// title bar.
		/// </summary>
		public int SelectedTaskId = -1;
		public string SelectedEditKeyword = "";

		public WorkflowEditorsDialog(Window parent, int workflowId)
		{
			InitializeComponent();
			MMLibM.Variables.traceLocale = myClass;
			Title = "RenteTor: Jobs Designer";
			inParent = parent;
			inWorkflowId = workflowId;
			PopulateReport();
			started = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ShowInTaskbar = false;
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Select_Click(object sender, RoutedEventArgs e)
		{
			// The row is read from the button's own binding, not from reportResult.SelectedItem.
			UserAutomationEditorsModel clickedRow = (UserAutomationEditorsModel)((FrameworkElement)sender).DataContext;
			SelectedTaskId = clickedRow.TaskId;
			SelectedEditKeyword = clickedRow.EditKeyword;
			Close();
		}

		private void PopulateReport()
		{
			reportResult.Items.Clear();
			UserAutomationTaskReadWrite editorReader = new UserAutomationTaskReadWrite();
			// On a failed read the grid stays empty and no message is shown.
			if (!editorReader.ReadEditors(inWorkflowId, ref editorsList))
			{
				return;
			}
			foreach (UserAutomationEditorsModel editorItem in editorsList)
			{
				// Rows with an empty EditKeyword are left out, so they can't be selected.
				if (editorItem.EditKeyword != "")
				{
					reportResult.Items.Add(editorItem);
				}
			}
		}
	}
}
