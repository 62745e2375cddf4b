/*
 * Runs the launcher's home window: its constructor hooks global exception handlers, builds the UI,
 * then runs a startup check through StartupApplicationServiceDriver and disables the app grid if
 * that check fails. Each app button disables the whole grid, runs one keyword through RunJobNow
 * and enables it again. RunJobNow reports its outcome through ShowMessage, which owns the status
 * label's colour, visibility and text. The Start Here button hides this window and opens the first
 * wizard page, and isVisible tracks that hidden state until the window is activated again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using MMLibM;
using MMLibD;
using BeldaTec;
using MMLibL;

namespace RenteTor
{
  public partial class HomeWindow : WindowBase
  {
    private const string myName = "HomeWindow";
    private bool started;
    private bool isVisible = true;

    public HomeWindow()
    {
      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

      // Both handlers are attached before InitializeComponent, so exceptions raised while the UI
      // is built are also caught and logged.
      System.Windows.Forms.Application.ThreadException +=
                  new ThreadExceptionEventHandler(Application_ThreadException);
      AppDomain.CurrentDomain.UnhandledException +=
                  new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

      InitializeComponent();

      MMLibM.Variables.traceLocale = myName;
      MMLibD.Variables.clientIsWindowsApp = true;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      labelCopyright.Content = BeldaTec.Constants.copyright + "  -  All Rights Reserved";
      labelTrademark.Content = "DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of DalraDor LLC";

      // An empty message is trimmed to "" and hides the status label, so the window opens with no
      // status showing.
      ShowMessage("", true);

      Waves waves = new Waves();

      // Pop is called with a progress message before the startup check, and Kill is called once
      // the check is done.
      waves.Pop("Starting the application...");

      StartupAppReturn appReturn = new StartupApplicationServiceDriver().LetsGo(
                                               "rentetor",     // directory name
                                               "RenteTor",     // application name
                                               1,
                                               1);

      if (appReturn.ReturnStatus)
      {
        LogToFile.LogActivity("Start file successfully processed");
      }
      else
      {
        gridApps.IsEnabled = false;
        // A failure with an empty FailedLocation gives "Application installation is incomplete or
        // failed (####)! Must re-run or re-configure it."
        string failedLocation = "(####)";
        if (appReturn.FailedLocation != "")
          failedLocation = appReturn.FailedLocation;

        LogToFile.LogActivity(appReturn.FailedMessage + "  " + failedLocation);
        string message = "Application installation is incomplete or failed ";
        message += failedLocation;
        message += "! Must re-run or re-configure it.";
        ShowMessage(message, true);
      }

      waves.Kill();

      started = true;
    }

    static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
      string msg = e.Exception.Message + " Please see application log and contact support.";
      Console.WriteLine(msg);
      System.Windows.Forms.MessageBox.Show(msg, "Unhandled Thread Exception");
      LogToFile.LogActivity(msg);
      LogToFile.LogActivity("An error was encountered; please contact support");
      LogToFile.LogActivity("*** Fatal Error ***");
    }

    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // This handler and the thread one above show the same text, differing only in caption, and
      // write the same three log lines.
      string msg = (e.ExceptionObject as Exception).Message + " Please see application log and contact support.";
      Console.WriteLine(msg);
      System.Windows.Forms.MessageBox.Show(msg, "Unhandled UI Exception");
      LogToFile.LogActivity(msg);
      LogToFile.LogActivity("An error was encountered; please contact support");
      LogToFile.LogActivity("*** Fatal Error ***");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      UserRunConfig runConfig = new UserRunConfig();
      runConfig.Restore(this);
    }

    private void Window_Rendered(object sender, EventArgs e)
    {
      // The toggle always leaves the grid enabled after rendering, whatever state it had before.
      gridWhole.IsEnabled = false;
      gridWhole.IsEnabled = true;
    }

    private void Window_Activated(object sender, EventArgs e)
    {
      // Only a window hidden by ButtonStartHere_Click gets past this check, and its flag is reset
      // on activation.
      if (isVisible)
        return;

      isVisible = true;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // ButtonExit_Click calls Close, which raises this event, so both the exit button and closing
      // the window go through ExitApplication.
      Shutdown.ExitApplication(this);
    }

    private void ButtonExit_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void ButtonDesigner_Click(object sender, RoutedEventArgs e)
    {
      // The grid is disabled while RunJobNow runs on the UI thread and enabled again once it
      // returns.
      gridWhole.IsEnabled = false;
      RunJobNow("mellevan");
      gridWhole.IsEnabled = true;
      return;
    }

    private void ButtonDashboard_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("selnotec");
      gridWhole.IsEnabled = true;
      return;
    }

    private void ButtonReporter_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("evdenex");
      gridWhole.IsEnabled = true;
      return;
    }

    private void ButtonLauncher_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("mmautolauncher");
      gridWhole.IsEnabled = true;
      return;
    }

    private void ButtonAdmin_Click(object sender, RoutedEventArgs e)
    {
      gridWhole.IsEnabled = false;
      RunJobNow("zalnetor");
      gridWhole.IsEnabled = true;
      return;
    }

    private void ButtonIdleApps_Click(object sender, RoutedEventArgs e)
    {
    }

    private void RunJobNow(string keyword)
    {
      ShowMessage("Please wait...");

      string message, information;
      // A true result shows the message on grey as a normal status, and a false result shows it on
      // dark red as an error.
      if (new SpinOffs().SpinMine(keyword, out message, out information))
      {
        ShowMessage(message, false);
        return;
      }

      ShowMessage(message, true);
    }

    private void ButtonDalraDorWeb_Click(object sender, RoutedEventArgs e)
    {
      Browser.Start("https://DalraDor.example");
    }

    private void ButtonStartHere_Click(object sender, RoutedEventArgs e)
    {
      WizardDriver wd = new WizardDriver();
      wd.Initialize(this);

      Hide();
      // The flag stays false until Window_Activated sees this window activated again.
      isVisible = false;

      Wizard01Start wizard = new Wizard01Start(this, wd);
      Display.CenterDialogCoordinates(this, wizard);
      wizard.Show();
    }

    private void ShowMessage(string message, bool error = true)
    {
      labelStatusMsg.Content = "";
      if (!error)
        labelStatusMsg.Background = Brushes.Gray;
      else
        labelStatusMsg.Background = Brushes.DarkRed;

      // Trimming means a whitespace-only message such as "  " also counts as empty and hides the
      // label.
      message = message.Trim();
      if (message == "")
        labelStatusMsg.Visibility = Visibility.Hidden;
      else
        labelStatusMsg.Visibility = Visibility.Visible;

      labelStatusMsg.Content = message;
    }
  }
}
