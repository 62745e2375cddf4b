/*
 * Shows one wizard step whose buttons each start a job through SpinOffs, using a fixed keyword,
 * and report the returned message in the status label. The browser button is the only one that
 * also passes an argument string. The progress bar comes from the WizardDriver's position. Back
 * and Next pass a -1 or +1 move to the driver before closing. Exit, or a close by other means,
 * hides this window and shows the parent, with ended guarding against doing it twice. Each job
 * button disables the whole grid until its call returns.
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
  public partial class Wizard16IdleApps : MMLibW.WindowBase
  {
    private Window inParent;
    private WizardDriver inWizardDriver;
    private const string myName = nameof(Wizard16IdleApps);

    private bool isVisible = true;
    private  bool started= false;
    private bool ended = false;
    public Wizard16IdleApps(Window parent, WizardDriver wizardDriver)
    {
      InitializeComponent();

      MMLibM.Variables.traceLocale = myName;
      Title = MMLibW.Variables.executableName;

      inParent = parent;
      inWizardDriver = wizardDriver;

      sourceData.Content = "";
      sourceName.Content= MMLibM.Variables.traceLocale;

      // With Maximum 100, wizardCurrent 1 and wizardCount 5 this gives 100 * 2 / 5 = 40.
      progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;
      ShowMessage("");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      started = true;
    }
    private void Window_Activated(object sender, EventArgs e)
    {
      // isVisible starts true, so the reset below runs only after something has set it false.
      if (isVisible)
        return;

      isVisible = true;
      MMLibM.Variables.traceLocale = myName;
      ShowMessage("");
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Only a close not started by Back, Next or Exit leaves ended false, and that close must
      // bring the parent back.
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
      // Setting ended before Close stops Window_Closing from calling ReturnToParent a second time.
      ended = true;
      ReturnToParent();
      Close();
    }
    private void ReturnToParent()
    {
      Hide();
      inParent.Show();
    }

    private void ButtonIdleBird_Click(object sender, RoutedEventArgs e)
    {
      // Disabling gridWhole blocks every button, navigation included, during the synchronous call.
      gridWhole.IsEnabled = false;
      RunJobNow("mmidlebird");
      gridWhole.IsEnabled = true;
    }

    private void ButtonIdleCar_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("mmidlecar");
      gridWhole.IsEnabled = true;
    }

    private void ButtonIdleTime_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("mmidletime");
      gridWhole.IsEnabled = true;
    }

    private void ButtonIdlePlayer_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("mmidleplayer");
      gridWhole.IsEnabled = true;
    }

    private void ButtonIdleBrowser_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      // This is the only caller that passes arguments, so it is the only one that takes the second
      // SpinMine overload.
      RunJobNow("mmidlebrowser", "https:\\www.google.com");
      gridWhole.IsEnabled = true;
    }

    private void RunJobNow(string keyword, string arguments="")
    {
      // The second argument is true, so the wait message uses the Firebrick colour.
      ShowMessage("Please wait...",true);

      SpinOffs spin= new SpinOffs();
      string returnMessage;
      string returnInformation;
      // The empty-string default selects the SpinMine overload without arguments, so a caller
      // cannot pass an empty argument string to the other overload.
      if (arguments == "")
      {
        if (spin.SpinMine(keyword, out returnMessage, out returnInformation))
          ShowMessage(returnMessage, false);
        else
          ShowMessage(returnMessage);
      }
      else
      {
        if (spin.SpinMine(keyword, arguments, out returnMessage, out returnInformation))
          ShowMessage(returnMessage, false);
        else
          ShowMessage(returnMessage);
      }
    }
    private void ShowMessage(string message, bool error = true)
    {
      labelStatusMsg.Content = "";
      if (!error)
        labelStatusMsg.Background= Brushes.Gray;
      else
        labelStatusMsg.Background = Brushes.Firebrick;

      // Trim makes a whitespace-only message empty, which hides the label; the colour is already
      // set for the next visible message.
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
