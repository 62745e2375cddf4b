/*
 * Shows a company's single-task automation workflows in a list and lets the user pick one,
 * returning its id and full model through public fields. PopulateReport builds the query from the
 * radio buttons and fills the list, first from the constructor and then again each time a radio
 * button is checked after startup. Select_Click loads the chosen workflow, stores the
 * disabled-filter choice in the shared Variables.showLast so the next dialog opens with it, and
 * closes. If the user cancels, SelectedWorkflowId stays -1 and SelectedWorkflow stays a blank
 * model.
 */
using BeldaTec;
using MMLibD;
using MMLibM;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using static BeldaTec.Constants;
using static BeldaTec.Functions;

namespace MelleVan
{
    public partial class TaskSelectDialog : WindowBase
    {
        private readonly Window inParent;
        /// <summary>
        /// Stays false until the constructor ends, so radio buttons checked during setup do not
        /// trigger extra list reloads.
        /// </summary>
        private bool started;
        private const string myClass = "TaskSelectDialog";
        public int SelectedWorkflowId = -1;
        public UserAutomationWorkflowModel SelectedWorkflow = new UserAutomationWorkflowModel();

        public TaskSelectDialog(Window parent, string titleMore = "")
        {
            InitializeComponent();
            inParent = parent;
            labelTitle.Content += titleMore;

            // Restores the filter from the last time a task was picked. Any value other than "All"
            // or "Only", including the "Non" that Select_Click writes, selects the "none disabled"
            // option.
            switch(Variables.showLast)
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

            PopulateReport();

            // A long list makes the window grow by 200 and move up by 100, so it stays roughly
            // centred. For example, 26 rows trigger this and 25 do not.
            if (reportResult.Items.Count > 25)
            {
                Top -= 100;
                Height += 200;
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
            // Each list row's DataContext is the ReportFields value that PopulateReport added, so
            // the cast recovers the clicked row.
            ReportFields fields = (ReportFields)((FrameworkElement)sender).DataContext;
            // This is set before the read, so the field holds the clicked id even when the read
            // below fails and the dialog stays open.
            SelectedWorkflowId = fields.WorkflowId;
            List<UserAutomationWorkflowModel> workArray = new List<UserAutomationWorkflowModel>();
            UserAutomationWorkflowReadWrite workAccess = new UserAutomationWorkflowReadWrite();

            // On failure or when nothing is found, the method only sets the shared home message
            // and returns without closing, so the user can pick again or cancel.
            if (!workAccess.Read(SelectedWorkflowId, false, false, false, ref workArray))
            {
                MMLibM.Variables.homeReturningMessage = "An error was encountered; please see the error log";
                return;
            }
            else if (workArray.Count == 0)
            {
                MMLibM.Variables.homeReturningMessage = "Could not find the workflow";
                return;
            }

            SelectedWorkflow = workArray[0];

            // The stored values "All", "Only" and "Non" are the ones the constructor's switch
            // reads back.
            if (radioDisabledAll.IsChecked == true)
            {
                Variables.showLast = "All";
            }
            else if (radioDisabledOnly.IsChecked == true)
            {
                Variables.showLast = "Only";
            }
            else
            {
                Variables.showLast = "Non";
            }

            Close();
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            if (!started)
            {
                return;
            }

            PopulateReport();
        }

        private void PopulateReport()
        {
            // Clears the list first, so a failed query leaves it empty or partly filled rather
            // than showing stale rows.
            reportResult.Items.Clear();

            string sqlClause;

                sqlClause = "SELECT [WorkflowId], [WorkflowName], [UpdateDate], " + 
                    "[DraftInd], [BuildFailedInd], [CompletedInd], [SuspendedInd], [DisabledInd] " +
                    "FROM [dbo].[UserAutomationWorkflow] WHERE [CompanyId] = @CompanyId AND [SingleTaskInd] = 1 ";
            
            // "None" keeps only enabled rows, "Only" keeps only disabled rows, and "All" adds no
            // condition. The company id always goes in as a parameter rather than as concatenated
            // text.
            if (radioDisabledNone.IsChecked == true)
            {
                sqlClause += "AND [DisabledInd] = 0 ";
            }

            if (radioDisabledOnly.IsChecked == true)
            {
                sqlClause += "AND [DisabledInd] = 1 ";
            }

            if (radioSortDate.IsChecked == true)
            {
                sqlClause += "ORDER BY [UpdateDate] DESC; ";
            }
            else
            {
                sqlClause += "ORDER BY [WorkflowName]; ";
            }

            using (SqlConnection conn = new SqlConnection(automationConnectionString))
            {
                SqlCommand cmd = new SqlCommand(sqlClause, conn);
                cmd.Parameters.AddWithValue("@CompanyId", MMLibM.Variables.companyId);

                try
                {
                    conn.Open();

                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        bool isDisabled = reader.GetBoolean(reader.GetOrdinal("DisabledInd"));
                        bool isSuspended = reader.GetBoolean(reader.GetOrdinal("SuspendedInd"));
                        bool isCompleted = reader.GetBoolean(reader.GetOrdinal("CompletedInd"));
                        bool isDraft = reader.GetBoolean(reader.GetOrdinal("DraftInd"));
                        bool isFailed = reader.GetBoolean(reader.GetOrdinal("BuildFailedInd"));
                        // A non-empty status is shown in brackets after the name. For example, a
                        // status "S" turns "Backup" into "Backup (S)", while an empty status
                        // leaves the name unchanged.
                        string jobStatus = DeriveJobStatus(isDraft, isFailed, isCompleted, isSuspended, isDisabled);

                        if (jobStatus != "")
                        {
                            jobStatus = " (" + jobStatus + ")";
                        }

                        ReportFields newRow = new ReportFields
                        {
                            WorkflowId = reader.GetInt32(reader.GetOrdinal("WorkflowId")),
                            WorkflowName = reader.GetString(reader.GetOrdinal("WorkflowName")) + jobStatus
                        };

                        reportResult.Items.Add(newRow);
                    }

                    reader.Close();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    LogMessage.Log(new LogMessageModel { Location = myClass, Message = ex.Message, SilentInd = false });
                }
            }
        }

        /// <summary>
        /// The row model for the list: the id that Select_Click uses and the display name with its
        /// status suffix.
        /// </summary>
        public struct ReportFields
        {
            public int WorkflowId { get; set; }

            public string WorkflowName { get; set; }
        }
    }
}
