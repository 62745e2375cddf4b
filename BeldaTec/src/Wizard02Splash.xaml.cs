/*
 * Shows a splash step of the setup wizard that holds only a progress bar, a status label and the
 * Back, Next and Exit buttons. Back and Next pass the move to WizardDriver.SetupMovement and close
 * this window. Exit, or a close that no button started, hides the window and shows the parent.
 * ShowMessage is the single place that sets the status label, and it starts empty so the label
 * begins hidden.
 */
namespace BeldaTec {
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  public partial class Wizard02Splash : WindowBase {
    Window inParent;
    WizardDriver inWizardDriver;

    const string myName = "Wizard02Splash";

    bool isVisible = true;
    bool ended = false;

    public Wizard02Splash(Window parent, WizardDriver wizardDriver) {
      InitializeComponent();
      MMLibM.Variables.traceLocale = myName;

      Title = MMLibW.Variables.executableName;

      inParent = parent;
      inWizardDriver = wizardDriver;

      sourceData.Content = "";
      sourceName.Content = MMLibM.Variables.traceLocale;

      // Same step-based fraction as the other wizard windows: the step index plus one, divided by
      // the step count.
      progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;

      ShowMessage("");
    } // constructor

    // EVENT ACTIONS ------------- -------------  -------------  -------------  -------------  -------------

    private void Window_Loaded(object sender, RoutedEventArgs e) {

    }

    private void Window_Activated(object sender, EventArgs e) {
      if (isVisible) {
        return;
      }

      isVisible = true;
      MMLibM.Variables.traceLocale = myName;
      ShowMessage("");
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      if (!ended) {
        ReturnToParent();
      }
    }

    private void ButtonBack_Click(object sender, RoutedEventArgs e) {
      inWizardDriver.SetupMovement(this, -1);

      ended = true;
      Close();
    }

    private void ButtonNext_Click(object sender, RoutedEventArgs e) {
      inWizardDriver.SetupMovement(this, 1);

      ended = true;
      Close();
    }

    private void ButtonExit_Click(object sender, RoutedEventArgs e) {
      ended = true;
      ReturnToParent();
      Close();
    }

    // ACTIONS -------------  -------------  -------------  -------------  -------------  -------------  

    private void ReturnToParent() {
      Hide();
      inParent.Show();
    }

    /// <summary>
    /// An empty or blank message hides the label. The error flag, true by default, picks the
    /// Firebrick background, and false picks Gray. The message must not be null because it is
    /// trimmed.
    /// </summary>
    private void ShowMessage(string message, bool error = true) {
      labelStatusMsg.Content = "";
      if (!error) labelStatusMsg.Background = Brushes.Gray; else labelStatusMsg.Background = Brushes.Firebrick;

      message = message.Trim();
      if (message == "") labelStatusMsg.Visibility = Visibility.Hidden; else labelStatusMsg.Visibility = Visibility.Visible;
      labelStatusMsg.Content = message;
    }
  }
}
