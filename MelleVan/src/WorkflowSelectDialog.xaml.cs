/*
 * Shows the current company's workflows in a list and lets the user pick one, filtered by disabled
 * state and sorted by name or by last update. PopulateReport builds the query from the radio
 * buttons and fills the list with ReportFields rows. Select_Click turns the chosen row into a full
 * workflow model through the workflow read/write class. The filter choice is kept in
 * MelleVan.Variables.showLast, which the constructor reads back the next time the dialog opens.
 * Callers read SelectedWorkflowId and SelectedWorkflow after the dialog closes.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace MelleVan
{
    /// <summary>
    /// Interaction logic for WorkflowSelectDialog.xaml
    /// </summary>
    public partial class WorkflowSelectDialog : WindowBase
    {
        /// <summary>
        /// Stays -1 when the dialog is cancelled before any pick, which tells the caller nothing
        /// was selected.
        /// </summary>
        public int SelectedWorkflowId = -1;
        public BeldaTec.UserAutomationWorkflowModel SelectedWorkflow = new BeldaTec.UserAutomationWorkflowModel();
        private Window inParent;
        private bool started = false;
        private const string myClass = "WorkflowSelectDialog";
        public WorkflowSelectDialog(Window parent, string titleMore = "")
        {
            InitializeComponent();
            inParent = parent;

            // set the screen title
            labelTitle.Content = labelTitle.Content?.ToString() + titleMore;

            // Restores the last filter. Any value other than "All" or "Only" falls to None,
            // including the "Non" that Select_Click stores.
            switch (MelleVan.Variables.showLast)
            {
                case "All":
                    radioDisabledAll.IsChecked = true;
                    break;
                case "Only":
                    radioDisabledOnly.IsChecked = true;
                    break;
                default:
                    radioDisabledNone.IsChecked = true;
                    break;
            }
            // Setting IsChecked above can raise Radio_Checked, which ignores it while started is
            // false, so the list is queried once here.
            PopulateReport();

            // EXCEPTION: some monitors reporting a mis-sized dialog
            if (reportResult.Items.Count > 25)
            {
                // tall
                Top = Top - 100;
                // Makes room for long lists. With 26 or more rows, the window moves up 100 and
                // grows 200 taller.
                Height = Height + 200;
            }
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
            // get workflow id of the workflow selected and fill the model
            SelectedWorkflowId = ((ReportFields)((FrameworkElement)sender).DataContext).WorkflowId;
            List<BeldaTec.UserAutomationWorkflowModel> models = new List<BeldaTec.UserAutomationWorkflowModel>();
            BeldaTec.UserAutomationWorkflowReadWrite workflowReadWrite = new BeldaTec.UserAutomationWorkflowReadWrite();
            // The three false flags are passed to Read, and models receives the result. On failure
            // or no match, only a home message is set and the dialog stays open.
            // SelectedWorkflowId has already been changed by then.
            bool worked = workflowReadWrite.Read(SelectedWorkflowId, false, false, false, ref models);
            if (!worked)
            {
                MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
                return;
            }
            if (models.Count == 0)
            {
                MMLibM.Variables.homeReturningMessage = "Could not find the workflow";
                return;
            }
            // Only the first model returned is used.
            SelectedWorkflow = models[0];

            // which radio list
            if (radioDisabledAll.IsChecked == true)
            {
                // Remembers the filter only when a workflow is actually picked. Cancel leaves the
                // stored choice as it was.
                Variables.showLast = "All";
            }
            else if (radioDisabledOnly.IsChecked == true)
            {
                Variables.showLast = "Only";
            }
            else  // NONE
            {
                Variables.showLast = "Non";
            }
            Close();
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            // Skips the events raised while the constructor sets the first radio state.
            if (!started) return;

            PopulateReport();
        }

        private void PopulateReport()
        {
            // clear the report
            reportResult.Items.Clear();

            // SQL statement
            string sqlText = @"SELECT [WorkflowId], [WorkflowName], [UpdateDate], [SingleTaskInd], [DraftInd], [BuildFailedInd], [CompletedInd], [SuspendedInd], [DisabledInd] " +
                "FROM [dbo].[UserAutomationWorkflow] " +
                "WHERE [CompanyId] = @CompanyId ";
            if (radioDisabledNone.IsChecked == true)
            {
                // None shows enabled workflows only, Only shows disabled ones only, and All adds
                // no filter.
                sqlText += "AND [DisabledInd] = 0 ";
            }
            if (radioDisabledOnly.IsChecked == true)
            {
                sqlText += "AND [DisabledInd] = 1 ";
            }
            if (radioSortDate.IsChecked == true)
            {
                // Newest updates are listed first when sorting by date.
                sqlText += "ORDER BY [UpdateDate] DESC; ";
            }
            else
            {
                sqlText += "ORDER BY [WorkflowName]; ";
            }

            // get records from the data store
            using (SqlConnection sqlCon = new SqlConnection(BeldaTec.Constants.automationConnectionString))
            {
                SqlCommand command = new SqlCommand(sqlText, sqlCon);
                // The company id is passed as a parameter, not pasted into the SQL text.
                command.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);
                try
                {
                    sqlCon.Open();
                    SqlDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        bool DisabledInd = dr.GetBoolean(dr.GetOrdinal("DisabledInd"));
                        bool SuspendedInd = dr.GetBoolean(dr.GetOrdinal("SuspendedInd"));
                        bool CompletedInd = dr.GetBoolean(dr.GetOrdinal("CompletedInd"));
                        bool DraftInd = dr.GetBoolean(dr.GetOrdinal("DraftInd"));
                        bool BuildFailedInd = dr.GetBoolean(dr.GetOrdinal("BuildFailedInd"));
                        bool SingleTaskInd = dr.GetBoolean(dr.GetOrdinal("SingleTaskInd"));
                        // derive the job status text
                        string JobStatus = BeldaTec.Functions.DeriveJobStatus(DraftInd, BuildFailedInd, CompletedInd, SuspendedInd, DisabledInd);
                        // A non-empty status is appended in parentheses. For example, the name
                        // "Alpha" with status "S" is listed as "Alpha (S)".
                        if (JobStatus != "") { JobStatus = $" ({JobStatus})"; }
                        reportResult.Items.Add(new ReportFields
                        {
                            WorkflowId = dr.GetInt32(dr.GetOrdinal("WorkflowId")),
                            WorkflowName = dr.GetString(dr.GetOrdinal("WorkflowName")) + JobStatus
                        });
                    }
                    dr.Close();
                    sqlCon.Close();
                }
                catch (System.Exception ex)
                {
                    // The error is logged with SilentInd false. Rows read before the failure stay
                    // in the list.
                    MMLibM.LogMessage.Log(new MMLibD.LogMessageModel
                    {
                        Location = myClass,
                        Message = ex.Message,
                        SilentInd = false
                    });
                }
            }
        }

        /// <summary>
        /// One list row. Select_Click reads it back from the clicked element's DataContext to find
        /// the WorkflowId.
        /// </summary>
        public struct ReportFields
        {
            public int WorkflowId { get; set; }
            public string WorkflowName { get; set; }
        }
    }
}
