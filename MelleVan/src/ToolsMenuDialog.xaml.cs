/*
 * Shows a small menu of tool choices and reports which one was picked. The constructor saves the
 * shared MMLibM.Variables.traceLocale and replaces it with this dialog's name. Each tool button
 * stores a fixed key in the public selection field and closes with DialogResult true. Close clears
 * homeReturningMessage, puts the saved locale back and returns false.
 */
using System.Windows;
using BeldaTec;
using MMLibM;

namespace MelleVan
{
	public partial class ToolsMenuDialog : WindowBase
	{
		Window inParent;
		public string selection = "";
		const string myName = "ToolsMenuDialog";
		/// <summary>
		/// Holds the caller's traceLocale so ButtonClose_Click can put it back; the tool buttons
		/// leave it set to myName.
		/// </summary>
		string saveTraceLocale;

		public ToolsMenuDialog(Window parent)
		{
			InitializeComponent();
			saveTraceLocale = MMLibM.Variables.traceLocale;
			MMLibM.Variables.traceLocale = myName;
			inParent = parent;
			this.sourceData.Content = "";
			this.sourceName.Content = MMLibM.Variables.traceLocale;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ShowInTaskbar = false;
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			MMLibM.Variables.homeReturningMessage = "";
			MMLibM.Variables.traceLocale = saveTraceLocale;
			// Setting DialogResult requires the window to have been opened with ShowDialog; false
			// tells the caller that selection is still "".
			DialogResult = false;
			Close();
		}

		private void ButtonApplications_Click(object sender, RoutedEventArgs e)
		{
			selection = "ToolApplications";
			// True tells the caller to read selection, here "ToolApplications".
			DialogResult = true;
			Close();
		}

		private void ButtonContacts_Click(object sender, RoutedEventArgs e)
		{
			selection = "ToolContacts";
			DialogResult = true;
			Close();
		}

		private void ButtonSetup_Click(object sender, RoutedEventArgs e)
		{
			selection = "ToolSetup";
			DialogResult = true;
			Close();
		}

		private void ButtonWorkflowRunOnce_Click(object sender, RoutedEventArgs e)
		{
			selection = "ToolRunOnce";
			DialogResult = true;
			Close();
		}
	}
}
