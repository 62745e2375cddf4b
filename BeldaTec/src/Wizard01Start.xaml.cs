/*
 * Shows the opening step of a setup wizard: a welcome text that lists the setup tasks, two legal
 * notice labels and a progress bar computed from the WizardDriver's current position. The Back and
 * Next buttons hand the move to WizardDriver.SetupMovement and then close this window. Exit, or a
 * close that no button started, hides the window and shows the parent again. The ended flag keeps
 * Window_Closing from reshowing the parent once a button has already handled the close.
 */
namespace BeldaTec {
  using System;
  using System.ComponentModel;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;

  public partial class Wizard01Start : WindowBase {
    /// <summary>
    /// The window shown again when this step is left by Exit or by a close that no button started.
    /// </summary>
    Window inParent;
    WizardDriver inWizardDriver;

    const string myName = "Wizard01Start";

    bool isVisible = true;
    /// <summary>
    /// Each button handler sets this before calling Close, so Window_Closing knows the exit was
    /// already handled; it stays false only for other closes, such as the title bar.
    /// </summary>
    bool ended = false;

    public Wizard01Start(Window parent, WizardDriver wizardDriver) {
      InitializeComponent();
      // Records this window's name as the shared trace locale; the same value is read back into
      // sourceName below.
      MMLibM.Variables.traceLocale = myName;

      Title = MMLibW.Variables.executableName;

      inParent = parent;
      inWizardDriver = wizardDriver;

      sourceData.Content = "";
      sourceName.Content = MMLibM.Variables.traceLocale;

      labelLegal1.Content = Constants.copyright + ". All Rights Reserved. ";
      labelLegal2.Content = "DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of DalraDor LLC. ";

      // Fills the bar to the step number counting from one: with Maximum 100, wizardCurrent 0 and
      // wizardCount 5 it is 100 * 1 / 5 = 20.
      progressBar.Value = progressBar.Maximum * (inWizardDriver.wizardCurrent + 1) / inWizardDriver.wizardCount;

      buttonNext.Focus();
    } // constructor

    // EVENT ACTIONS ------------- -------------  -------------  -------------  -------------  -------------

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      // Builds the welcome text line by line when the window loads and assigns it to textMessage
      // in one step at the end.
      StringBuilder tSB = new StringBuilder();

      tSB.AppendLine("Thank you for choosing DalraDor Solutions for your software automation solution needs.");
      tSB.AppendLine("");
      tSB.AppendLine("We will guide you next through the steps of setting up this software for your company and needs.  This will include:");
      tSB.AppendLine("");
      // The registration and company steps are listed only when runInitialInstallation is set.
      if (inWizardDriver.runInitialInstallation) {
        tSB.AppendLine("  •  Registering your installation");
        tSB.AppendLine("  •  Providing your company information");
        tSB.AppendLine("  •  Providing your company contact information");
      }
      tSB.AppendLine("  • Set up email sender credentials to send automated job notifications ");
      tSB.AppendLine("  • Set up email recipients for automated job notifications ");
      tSB.AppendLine("  • Set up applications to be run via automated jobs ");
      tSB.AppendLine("  • Review the list of jobs along with their status");
      tSB.AppendLine("  • Review and run (spin-off) the apps packaged in this product");
      tSB.AppendLine("");
      tSB.AppendLine("This Setup will assist you in the above tasks. Please note that most information you provide are not final; you can come back later and change them again.");
      tSB.AppendLine("");
      tSB.AppendLine("Please use the buttons below to navigate through this Setup.  The 'Next' button will take you to the next step.");
      tSB.AppendLine("");

      textMessage.Text = tSB.ToString();
    }

    private void Window_Activated(object sender, EventArgs e) {
      if (isVisible) {
        return;
      }

      isVisible = true;
      MMLibM.Variables.traceLocale = myName;
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      if (!ended) {
        // Only reached for a close the buttons did not start, so the parent window is shown again.
        ReturnToParent();
      }
    }

    private void ButtonBack_Click(object sender, RoutedEventArgs e) {
      // Asks the driver to move one step back before this window closes; ended is set before Close
      // so Window_Closing leaves the parent hidden.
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
      // ended is set before ReturnToParent and Close so Window_Closing does not hide this window
      // and show the parent a second time.
      ended = true;
      ReturnToParent();
      Close();
    }

    // ACTIONS -------------  -------------  -------------  -------------  -------------  -------------  

    private void ReturnToParent() {
      Hide();
      inParent.Show();
    }
  }
}
