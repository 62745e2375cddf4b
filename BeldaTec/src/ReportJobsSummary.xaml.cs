/*
 * Shows a grid of pending-job summaries that can be filtered by workflow name. The grid is first
 * filled after the window has rendered. The search box, the search and clear buttons and refresh
 * each rebuild it. Every rebuild reads the whole summary set again through SysPendingReadWrite,
 * then keeps only the rows whose name contains the search text, ignoring case. The status label
 * below the grid is driven only through ShowMessage.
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
using System.Windows.Media.TextFormatting;
using System.Data.SqlTypes;
using System.Reflection.Emit;
using System.Windows.Media.Animation;

namespace BeldaTec
{
  public partial class ReportJobsSummary : MMLibM.WindowBase
  {
    #region global
    private const string myClass = "ReportJobsSummary";

    private System.Windows.Window inParent;
    private bool isVisible = true;
    private bool started = false;
    public bool closing = false;
    private List<SysPendingSummaryModel> summaryList = new List<SysPendingSummaryModel>();
    #endregion
    #region preprocessing
    public ReportJobsSummary(System.Windows.Window parent)
    {
      InitializeComponent();
      // The trace locale is a shared static, so whichever window was constructed most recently
      // owns it.
      MMLibM.Variables.traceLocale = myClass;
      this.Title = Constants.pageTitle;
      inParent = parent;
      sourceData.Content = "";
      sourceName.Content = MMLibM.Variables.traceLocale;
      // An empty message hides the status label until a rebuild writes the row count.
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
      // Building here rather than in the constructor lets the empty window appear before the wait
      // cursor and the data read start.
      RebuildReport();
      started = true;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // closing is public so code holding this window can see that it is shutting down. Focus is
      // handed back to the window that opened it.
      closing = true;
      inParent.Focus();
    }

    private void ButtonExit_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void ButtonInstructions_Click(object sender, RoutedEventArgs e)
    {
      Instructions instructions = new Instructions(this, "rentetor-report-jobs");
      instructions.Show();
    }

    private void textSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      // Any key clears the status label, but only Return trims the text and reruns the search.
      ShowMessage("", true);
      if (e.Key == Key.Return)
      {
        textSearch.Text = textSearch.Text.Trim();
        RebuildReport();
        textSearch.Focus();
      }
    }

    private void ButtonSearch_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("", true);
      textSearch.Text = textSearch.Text.Trim();
      RebuildReport();
      textSearch.Focus();
    }

    private void ButtonSearchClear_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("", true);
      textSearch.Text = "";
      RebuildReport();
      textSearch.Focus();
    }

    private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
    {
      ShowMessage("", true);
      RebuildReport();
    }

    #endregion
    #region Report
    public void RebuildReport()
    {
      Mouse.OverrideCursor = Cursors.Wait;
      // Pumping the message queue lets the wait cursor show before the read blocks the UI thread.
      System.Windows.Forms.Application.DoEvents();

      dataGridReport.Items.Clear();
      summaryList.Clear();

      string srchFor = textSearch.Text.ToLower();
      int count = 0;
      SysPendingReadWrite worker = new SysPendingReadWrite();
      // The list is refilled by reference. Whatever it holds is still filtered and shown when the
      // call returns false.
      bool ok = worker.Summary(ref summaryList);
      for (int a = 0; a < summaryList.Count; a++)
      {
        if (srchFor != "")
        {
          string checkMe = summaryList[a].WorkflowName.ToLower();
          // Removing every occurrence of the search text and comparing the result is a substring
          // test. For example, search "pay" against "Payroll Daily" gives "roll daily", which
          // differs, so the row is kept. A name without "pay" comes back unchanged and is skipped.
          string withoutStr = checkMe.Replace(srchFor, "");
          if (checkMe == withoutStr) continue;
        }
        dataGridReport.Items.Add(summaryList[a]);
        count++;
      }
      if (!ok) ShowMessage("An error was encountered; please see the error log", true);
      else ShowMessage("Showing " + count.ToString("##,,##0") + " jobs", true);
      Mouse.OverrideCursor = null;
    }
    #endregion
    #region utility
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
