/*
 * Shows one wizard step whose buttons each start a job through SpinOffs, using a fixed keyword,
 * and report the returned message in the status label. The progress bar is set from the
 * WizardDriver's position. Back and Next pass a -1 or +1 move to the driver before closing. Exit,
 * or a close by other means, hides this window and shows the parent. Each job button disables the
 * whole grid while its call runs, so no second job or navigation can start until it returns.
 */
using BeldaTec;
using MMLibD;
using MMLibM;
using MMLibW;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Media;

namespace BeldaTec
{
  public partial class Wizard15AppRunway : MMLibW.WindowBase
  {
    private Window inParent;
    private WizardDriver inWizardDriver;
    private const string myName = nameof(Wizard15AppRunway);

    private bool isVisible = true;
    private  bool started= false;
    private bool ended = false;
    public Wizard15AppRunway(Window parent, WizardDriver wizardDriver)
    {
      InitializeComponent();

      MMLibM.Variables.traceLocale = myName;
      Title = MMLibW.Variables.executableName;

      inParent = parent;
      inWizardDriver = wizardDriver;

      sourceData.Content = "";
      sourceName.Content= MMLibM.Variables.traceLocale;

      // With Maximum 100, wizardCurrent 0 and wizardCount 4 the bar starts at 100 * 1 / 4 = 25.
      progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;
      ShowMessage("");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      started = true;
    }
    private void Window_Activated(object sender, EventArgs e)
    {
      // isVisible starts true, so this returns on every activation until isVisible has been set
      // false.
      if (isVisible)
        return;

      isVisible = true;
      // Every wizard window writes this shared static, so it is set again whenever this one comes
      // back.
      MMLibM.Variables.traceLocale = myName;
      ShowMessage("");
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Back, Next and Exit set ended first, so only a close by other means, such as the title
      // bar, reaches ReturnToParent here.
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
      // ended is set before Close so that Window_Closing does not show the parent a second time.
      ended = true;
      ReturnToParent();
      Close();
    }
    private void ReturnToParent()
    {
      Hide();
      inParent.Show();
    }

    private void ButtonDesigner_Click(object sender, RoutedEventArgs e)
    {
      // The grid stays disabled during the synchronous RunJobNow call and is re-enabled once it
      // returns.
      gridWhole.IsEnabled = false;
      RunJobNow("mellevan");
      gridWhole.IsEnabled = true;
    }

    private void ButtonDashboard_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("selnotec");
      gridWhole.IsEnabled = true;
    }

    private void ButtonReporter_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("evdenex");
      gridWhole.IsEnabled = true;
    }

    private void ButtonLauncher_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("mmautolauncher");
      gridWhole.IsEnabled = true;
    }

    private void ButtonService_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("mmautoservice");
      gridWhole.IsEnabled = true;
    }

    private void ButtonAdmin_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("zalnetor");
      gridWhole.IsEnabled = true;
    }

    private void RunJobNow(string keyword)
    {
      // The second argument is true, so the wait message uses the Firebrick colour.
      ShowMessage("Please wait...",true);

      SpinOffs spin= new SpinOffs();
      string returnMessage;
      string returnInformation;
      // SpinMine signals success through its return value. A success message is shown on grey and
      // a failure on Firebrick; returnInformation is not used.
      if (spin.SpinMine(keyword,out returnMessage,out returnInformation))
        ShowMessage(returnMessage,false);
      else
        ShowMessage(returnMessage);
    }
    private void ShowMessage(string message, bool error = true)
    {
      // Trim turns a whitespace-only message into an empty one, which hides the label, and any
      // other message shows it with the chosen colour.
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
