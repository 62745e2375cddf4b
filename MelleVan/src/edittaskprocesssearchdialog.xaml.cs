/*
 * A WPF dialog that searches the enabled rows of UserAutomationApps by name or description and
 * lets the user pick one. Search, Enter in the box and Clear each reset the status message, reload
 * the list from the database and return focus to the search box. Pressing a row's Select button
 * stores that row's AutomationAppId and closes with DialogResult true, while Cancel sets
 * dialogMessage and closes with false. The first load runs once the window has rendered, under a
 * wait cursor.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using BeldaTec;
using MMLibD;

namespace MelleVan
{
	public partial class EditTaskProcessSearchDialog : WindowBase
	{
		private Window inParent;
		private const string myClass = "EditTaskProcessSearchDialog";
		private string saveTraceLocale;
		private List<JobApplicationModel> applicationList = new List<JobApplicationModel>();
		public string dialogMessage = "";
		/// <summary>
		/// Stays -1 unless a row is selected, and then holds the AutomationAppId, not a list
		/// position.
		/// </summary>
		public int selectedApplicationIx = -1;

		public EditTaskProcessSearchDialog(Window parent)
		{
			InitializeComponent();
			// The shared trace locale is set first, so saveTraceLocale captures myClass rather
			// than the caller's value.
			MMLibM.Variables.traceLocale = myClass;
			this.saveTraceLocale = MMLibM.Variables.traceLocale;
			this.inParent = parent;
			ShowMessage("");
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.ShowInTaskbar = false;
		}

		private void Window_Rendered(object sender, EventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			// DoEvents lets the wait cursor and rendered window paint before the blocking query
			// runs on the UI thread.
			System.Windows.Forms.Application.DoEvents();
			System.Threading.Thread.Sleep(300);
			this.PopulateSelectionList();
			Mouse.OverrideCursor = null;
			System.Windows.Forms.Application.DoEvents();
			textSearch.Focus();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.dialogMessage = "Application search was cancelled";
			this.DialogResult = false;
			this.Close();
		}

		private void ButtonSelect_Click(object sender, RoutedEventArgs e)
		{
			// The clicked button's DataContext is the JobApplicationModel bound to its row.
			this.selectedApplicationIx = ((JobApplicationModel)((FrameworkElement)sender).DataContext).AutomationAppId;
			this.DialogResult = true;
			this.Close();
		}

		private void textSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			this.ShowMessage("");
			// Only Return runs a search; any other key just hides the message.
			if (e.Key == Key.Return)
			{
				textSearch.Text = textSearch.Text.Trim();
				this.PopulateSelectionList();
				textSearch.Focus();
			}
		}

		private void ButtonSearch_Click(object sender, RoutedEventArgs e)
		{
			this.ShowMessage("");
			textSearch.Text = textSearch.Text.Trim();
			this.PopulateSelectionList();
			textSearch.Focus();
		}

		private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
		{
			this.ShowMessage("");
			textSearch.Text = "";
			this.PopulateSelectionList();
			textSearch.Focus();
		}

		private void PopulateSelectionList()
		{
			ApplicationSelections.Items.Clear();
			applicationList.Clear();
			// Lowercased text is matched against LOWER() columns, so matching ignores case: "Pay"
			// becomes "%pay%" and matches "Payroll Export".
			string searchFor = textSearch.Text.ToLower();
			string sql = "SELECT [AutomationAppId], [AutomationAppName], [Description] FROM [dbo].[UserAutomationApps] WHERE [DisabledInd] = 0 ";
			// An empty search adds no filter and lists every enabled app.
			if (searchFor != "")
			{
				sql += "AND ( LOWER([AutomationAppName]) LIKE @Search "
					+ "   OR LOWER([Description]) LIKE @Search ) ";
			}
			sql += "ORDER BY [AutomationAppName]; ";
			using (SqlConnection dbConnection = new SqlConnection(BeldaTec.Constants.automationConnectionString))
			{
				SqlCommand cmd = new SqlCommand(sql, dbConnection);
				cmd.Parameters.AddWithValue("@Search", "%" + searchFor + "%");
				try
				{
					dbConnection.Open();
					SqlDataReader reader = cmd.ExecuteReader();
					while (reader.Read())
					{
						JobApplicationModel jarm = new JobApplicationModel();
						// GetInt16 expects a smallint column, and GetString throws on NULL; either
						// failure lands in the catch with earlier rows still listed.
						jarm.AutomationAppId = reader.GetInt16(reader.GetOrdinal("AutomationAppId"));
						jarm.AutomationAppName = reader.GetString(reader.GetOrdinal("AutomationAppName"));
						jarm.Description = reader.GetString(reader.GetOrdinal("Description"));
						this.applicationList.Add(jarm);
						ApplicationSelections.Items.Add(jarm);
					}
					reader.Close();
					dbConnection.Close();
				}
				catch (Exception ex)
				{
					MMLibM.LogMessage.Log(new LogMessageModel()
					{
						Location = myClass,
						Message = ex.Message,
						SilentInd = false
					});
					this.ShowMessage("An error was encountered; please see the error log");
				}
			}
		}

		/// <summary>
		/// The error flag defaults to true, giving a red background; a blank or whitespace message
		/// collapses the label.
		/// </summary>
		private void ShowMessage(string message, Boolean error = true)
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
				labelStatusMsg.Visibility = Visibility.Collapsed;
			}
			else
			{
				labelStatusMsg.Visibility = Visibility.Visible;
			}
			labelStatusMsg.Content = message;
		}
	}
}
