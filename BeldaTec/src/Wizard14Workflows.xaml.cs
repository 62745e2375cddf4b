/*
 * Shows one wizard step that reads workflow summaries through SysPendingReadWrite into the
 * WorkflowSelections list. The constructor stores the parent window and the shared WizardDriver,
 * sets the progress bar from the driver's position and hides the status label. The list is filled
 * when the window loads, and again on activation once isVisible has been cleared. Back and Next
 * pass a -1 or +1 move to the driver and close. Exit, or a close by other means, hides this window
 * and shows the parent, and the ended flag keeps that from happening twice.
 */
using BeldaTec;
using MMLibD;
using MMLibM;
using MMLibW;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BeldaTec
{
  public partial class Wizard14Workflows : MMLibW.WindowBase
  {
    private Window inParent;
    private WizardDriver inWizardDriver;
    private const string myName = nameof(Wizard14Workflows);

    private bool isVisible = true;
    private  bool started= false;
    private bool ended = false;
    public Wizard14Workflows(Window parent, WizardDriver wizardDriver)
    {
      InitializeComponent();

      MMLibM.Variables.traceLocale = myName;
      Title = MMLibW.Variables.executableName;

      inParent = parent;
      inWizardDriver = wizardDriver;

      sourceData.Content = "";
      sourceName.Content= MMLibM.Variables.traceLocale;

      // With Maximum 100, wizardCurrent 2 and wizardCount 5 this gives 100 * 3 / 5 = 60, so the
      // last step, where wizardCurrent is wizardCount - 1, fills the bar.
      progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;
      ShowMessage("");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      ReadWorkflows();
      started = true;
    }
    private void Window_Activated(object sender, EventArgs e)
    {
      // isVisible starts true, so the first activation does nothing, and the refresh below runs
      // only after isVisible has been set false.
      if (isVisible)
        return;

      isVisible = true;
      MMLibM.Variables.traceLocale = myName;
      ShowMessage("");
      ReadWorkflows();
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // ended is still false only when the window is closed without its buttons, for example from
      // the title bar, so the parent must be shown here.
      if (!ended)
        ReturnToParent();
    }
    private void ButtonBack_Click(object sender, RoutedEventArgs e)
    {
      inWizardDriver.SetupMovement(this, -1);
      ended = true;
      Close();
    }
    private void ButtonNext_Click(object sender, RoutedEventArgs e)
    {
      inWizardDriver.SetupMovement(this, +1);
      ended = true;
      Close();
    }
    private void ButtonExit_Click(object sender, RoutedEventArgs e)
    {
      ended = true;
      ReturnToParent();
      Close();
    }
    private void ReturnToParent()
    {
      Hide();
      inParent.Show();
    }

    private void ReadWorkflows()
    {
      // DoEvents lets the wait cursor appear before the read blocks the UI thread.
      Mouse.OverrideCursor = Cursors.Wait; System.Windows.Forms.Application.DoEvents();

      List<SysPendingSummaryModel> workflows = new List<SysPendingSummaryModel>();
      SysPendingReadWrite pendingReadWrite = new SysPendingReadWrite();
      // Summary fills the list through ref; on failure the displayed list keeps its previous items
      // and only the error is shown.
      if (!pendingReadWrite.Summary(ref workflows))
      {
        Mouse.OverrideCursor = null;
        ShowMessage("Could not list the jobs"); return;
      }

      WorkflowSelections.Items.Clear();
      foreach (var workflow in workflows)
        WorkflowSelections.Items.Add(workflow);

      Mouse.OverrideCursor = null;
    }
    private void ShowMessage(string message, bool error = true)
    {
      labelStatusMsg.Content = "";
      if (!error)
        labelStatusMsg.Background= Brushes.Gray;
      else
        labelStatusMsg.Background = Brushes.Firebrick;

      message= message.Trim();
      if (message =="")
        labelStatusMsg.Visibility = Visibility.Hidden;
      else
        labelStatusMsg.Visibility = Visibility.Visible;
      labelStatusMsg.Content = message;
    }

    private struct ReportModel
    {
      public int WorkflowId { get; set; }
      public string WorkflowName { get; set; }
      public string Status { get; set; }
      public string SubmitVia { get; set; }
      public string TriggerByName { get; set; }
      public string FrequencyName { get; set; }
    }
  }
}
