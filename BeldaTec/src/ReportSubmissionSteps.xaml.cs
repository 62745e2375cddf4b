/*
 * Shows the logged steps of one automation job, identified by its job-log id, with the workflow
 * name above the grid. The steps are read once in the constructor through SysAutomationStepLog and
 * are not refreshed. popInd marks the window as a pop-up over a hidden parent. When it is set, the
 * window stays out of the taskbar and returns focus to the parent on close. On closing, the window
 * hides itself, passes its position to the parent and shows the parent again.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MMLibD;
using MMLibM;
using System.Collections.Generic;

namespace BeldaTec
{
  public partial class ReportSubmissionSteps : MMLibM.WindowBase
  {
    #region global
    private const string myClass = "ReportSubmissionSteps";

    private System.Windows.Window inParent;
    private int inAutomationJobLogId;
    private string inWorkflowName;
    private bool inPopInd = false;
    private bool isVisible = true;
    private bool started = false;
    public bool closing = false;
    private List<SysAutomationStepReportModel> stepLog = new List<SysAutomationStepReportModel>();
    #endregion
    #region preprocessing
    public ReportSubmissionSteps(System.Windows.Window parent, int automationJobLogId, string workflowName, bool popInd)
    {
      InitializeComponent();
      MMLibM.Variables.traceLocale = myClass;
      this.Title = Constants.pageTitle;
      inParent = parent;
      inAutomationJobLogId = automationJobLogId;
      inWorkflowName = workflowName;
      inPopInd = popInd;
      sourceData.Content = "";
      sourceName.Content = MMLibM.Variables.traceLocale;
      labelWorkflowName.Content = inWorkflowName;
      // The grid is filled before the window is shown, so no render event is needed.
      PopulateScreen();
      started = true;
    }
    #endregion
    #region events
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      if (inPopInd) this.ShowInTaskbar = false;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // The owner reads this public flag when it is next activated to drop its reference to this
      // window.
      closing = true;
      if (inPopInd) inParent.Focus();
      // The parent is shown again here because ReportSubmissions hides itself before opening this
      // window.
      ReturnToParent();
    }

    private void ButtonExit_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void ReturnToParent()
    {
      this.Hide();
      // This window and its parent are passed to Display.RestoreWindowCoordinates before the
      // parent is shown again.
      Display.RestoreWindowCoordinates(this, inParent);
      inParent.Show();
    }

    private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
    {
      Instructions instructions = new Instructions(this, "rentetor-report-job-steps");
      instructions.Show();
    }
    #endregion
    #region Report
    private void PopulateScreen()
    {
      dataGridReport.Items.Clear();
      stepLog.Clear();
      SysAutomationStepLog worker = new SysAutomationStepLog();
      // On a failed read the grid is left empty and no message is shown.
      if (!worker.ReadSteps(inAutomationJobLogId, ref stepLog)) return;
      foreach (SysAutomationStepReportModel reportModel in stepLog)
        dataGridReport.Items.Add(reportModel);
    }
    #endregion
  }
}
