/*
 * Lists automation job submissions over a time window and lets the user open the steps of any one
 * of them. The time window comes from back-day radios, or from optional from and to date pickers
 * that clear the radios. RebuildReport reads the data into submissionsList. DisplaySubmissionsList
 * then copies it into the grid, skipping ended jobs when the abnormal-status filter is checked, so
 * changing that filter does not read again. Opening details hides this window and keeps the child
 * in formSteps. Window_Activated drops that reference once the child reports it is closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;
using MMLibD;
using MMLibM;
using System.Collections.Generic;

namespace BeldaTec
{
  public partial class ReportSubmissions : MMLibM.WindowBase
  {
    #region global
    private const string myClass = "ReportSubmissions";

    private System.Windows.Window inParent;
    private bool isVisible = true;
    private bool started = false;
    public bool closing = false;
    public ReportSubmissionSteps formSteps = null;
    /// <summary>
    /// These two sentinels mean no lower or upper bound; RebuildReport compares against them to
    /// decide whether a date range is set.
    /// </summary>
    private DateTime fromDate = MMLibD.Constants.emptyDate;
    private DateTime toDate = MMLibD.Constants.ultimateDate;
    private List<SysAutomationJobReportModel> submissionsList = new List<SysAutomationJobReportModel>();
    #endregion
    #region preprocessing
    public ReportSubmissions(System.Windows.Window parent)
    {
      InitializeComponent();
      MMLibM.Variables.traceLocale = myClass;
      this.Title = Constants.pageTitle;
      inParent = parent;
      sourceData.Content = "";
      sourceName.Content = MMLibM.Variables.traceLocale;
      ShowMessage("", true);
    }
    #endregion
    #region events
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.ShowInTaskbar = false;
    }

    private void Window_Rendered(object sender, EventArgs e)
    {
      RebuildReport();
      started = true;
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      pageLogo.Focus(); // to remove the focus from the DataGrid
      if (formSteps != null)
      {
        // When the child has closed, this activation only drops the reference; isVisible stays
        // false until the next activation, which clears the message.
        try { if (formSteps.closing) formSteps = null; }
        catch { formSteps = null; }
        return;
      }
      if (isVisible) return;
      isVisible = true;
      ShowMessage("", true);
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      closing = true;
      inParent.Focus();
    }

    private void ButtonExit_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
    {
      Instructions instructions = new Instructions(this, "rentetor-report-submission");
      instructions.Show();
    }

    private void ButtonReset_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("", true);
      // started is false while the default radio is set, so RadioReport_Checked does not trigger a
      // second rebuild.
      started = false;
      fromDate = MMLibD.Constants.emptyDate;
      toDate = MMLibD.Constants.ultimateDate;
      radioBack2Days.IsChecked = true;
      datePickerFromDate.SelectedDate = null;
      datePickerToDate.SelectedDate = null;
      started = true;
      RebuildReport();
    }

    private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("", true);
      RebuildReport();
    }

    private void RadioReport_Checked(object sender, RoutedEventArgs e)
    {
      if (!started) return;
      ShowMessage("", true);
      RebuildReport();
    }

    private void DatePickerFromDate_Changed(object sender, SelectionChangedEventArgs e)
    {
      ShowMessage("", true);
      if (!datePickerFromDate.SelectedDate.HasValue) fromDate = MMLibD.Constants.emptyDate;
      else
      {
        fromDate = datePickerFromDate.SelectedDate.Value;
        // A chosen date overrides the back-day radios, so they are cleared.
        ClearRadio();
      }
      RebuildReport();
    }

    private void DatePickerToDate_Changed(object sender, SelectionChangedEventArgs e)
    {
      ShowMessage("", true);
      if (!datePickerToDate.SelectedDate.HasValue) toDate = MMLibD.Constants.ultimateDate;
      else
      {
        // The end of the chosen day is included. For example, picking 5 March gives 5 March
        // 23:59:59.059 (23 h, 59 min, 59 s, 59 ms added).
        toDate = datePickerToDate.SelectedDate.Value + new TimeSpan(0, 23, 59, 59, 59);
        ClearRadio();
      }
      RebuildReport();
    }

    private void ClearRadio()
    {
      // Guarding with started keeps these radio changes from starting rebuilds of their own.
      started = false;
      radioBack1Day.IsChecked = false;
      radioBack2Days.IsChecked = false;
      radioBack7Days.IsChecked = false;
      radioBack31Days.IsChecked = false;
      started = true;
    }
    #endregion
    #region Report
    public void RebuildReport()
    {
      Mouse.OverrideCursor = Cursors.Wait;
      System.Windows.Forms.Application.DoEvents();

      // deal with the back days radios
      int backDays = 0;
      if (radioBack1Day.IsChecked == true) backDays = 1;
      if (radioBack2Days.IsChecked == true) backDays = 2;
      if (radioBack7Days.IsChecked == true) backDays = 7;
      if (radioBack31Days.IsChecked == true) backDays = 31;
      // With no dates and no radio checked, as after ClearRadio followed by clearing both pickers,
      // the read falls back to two days back.
      if (fromDate == MMLibD.Constants.emptyDate && toDate == MMLibD.Constants.ultimateDate && backDays == 0)
        backDays = 2;
      // get the data
      SysAutomationJobLog worker = new SysAutomationJobLog();
      // The list is filled by reference and displayed even when the read fails, after the error
      // message has been set.
      if (!worker.Read(0, backDays, fromDate, toDate, ref submissionsList, -1, -1)) 
        ShowMessage("An error was encountered; please see the error log", true);
      // put the data on screen
      DisplaySubmissionsList();
      Mouse.OverrideCursor = null;
    }

    private void RadioFilter_Checked(object sender, RoutedEventArgs e)
    {
      if (!started) return;
      ShowMessage("", true);
      // Only the cached list is filtered again; nothing is reread.
      DisplaySubmissionsList();
    }

    private void ButtonSubmissionDetails_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("", true);
      int automationJobLogId =
        ((SysAutomationJobReportModel)((FrameworkElement)sender).DataContext).AutomationJobLogId;
      string workflowName = ((SysAutomationJobReportModel)((FrameworkElement)sender).DataContext).WorkflowName;
      this.Hide();
      isVisible = false;
      // This window is hidden and marked not visible until the step window returns; popInd true
      // makes that window restore this one on close.
      formSteps = new ReportSubmissionSteps(this, automationJobLogId, workflowName, true);
      MMLibM.Display.CloneWindowCoordinates(this, formSteps);
      formSteps.Show();
    }
    #endregion
    #region utility
    private void DisplaySubmissionsList()
    {
      int count = 0;
      dataGridReport.Items.Clear();
      for (int a = 0; a < submissionsList.Count; a++)
      {
        // With the abnormal filter on, only submissions whose Status is exactly "Ended" are left
        // out.
        if (radioStatusAbnormal.IsChecked == true && submissionsList[a].Status == "Ended") continue;
        dataGridReport.Items.Add(new SysAutomationJobReportModel
        {
          ShowUTCTime = submissionsList[a].ShowUTCTime,
          ShowLocalTime = submissionsList[a].ShowLocalTime,
          ShowLapsTime = submissionsList[a].ShowLapsTime,
          WorkflowName = submissionsList[a].WorkflowName,
          SubmittedVia = submissionsList[a].SubmittedVia,
          Status = submissionsList[a].Status,
          TriggeredBy = submissionsList[a].TriggeredBy,
          Message = submissionsList[a].Message,
          WorkflowId = submissionsList[a].WorkflowId,
          AutomationJobLogId = submissionsList[a].AutomationJobLogId
        });
        count++;
      }
      // The label content is compared with the empty literal as an object reference. When that
      // comparison holds, the count is written. Otherwise an earlier message, such as the read
      // error, is left in place.
      if (labelStatusMsg.Content == (object)"") ShowMessage("Showing " + count.ToString("##,,##0") + " submissions", true);
    }

    private void ShowMessage(string message, bool error = true)
    {
      // The label is emptied first; the background is then set from the error flag, and an empty
      // or whitespace-only message hides it.
      labelStatusMsg.Content = "";
      if (!error) labelStatusMsg.Background = System.Windows.Media.Brushes.Gray;
      else labelStatusMsg.Background = System.Windows.Media.Brushes.Firebrick;
      message = message.Trim();
      if (message == "") labelStatusMsg.Visibility = System.Windows.Visibility.Hidden;
      else labelStatusMsg.Visibility = System.Windows.Visibility.Visible;
      labelStatusMsg.Content = message;
    }
    #endregion
  }
}
