/*
 * Runs as an unattended reporter. Once the window has rendered, it loads preferences, deletes
 * report files left by earlier runs, and then writes up to three job reports (summary,
 * submissions, pending) as .xlsx or CSV files before closing itself. A report is produced only
 * when its file-type preference is non-empty. Its data is read into one of the list fields and
 * then written by the matching Export method, and all three Export methods share the same file
 * naming, the Excel-to-CSV fallback and the title/header/rows/save sequence. Every failure sets
 * the static exitCode, which Window_Closing passes to Shutdown.ExitApplication as the process exit
 * status.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using BeldaTec;
using MMLibD;
using MMLibL;
using MMLibM;

namespace EvdeNex
{
  /// <summary>
  /// Interaction logic for HomeWindow.xaml
  /// </summary>
  public partial class HomeWindow : MMLibM.WindowBase
  {
    /// <summary>
    /// Used as the trace locale and as the Location of every log entry written from this window.
    /// </summary>
    private const string myName = "HomeWindow";

    /// <summary>
    /// True when the close was started by code (a startup failure or the end of the run).
    /// Window_Closing then skips the confirmation prompt and leaves exitCode as it stands.
    /// </summary>
    private bool isClosing;
    /// <summary>
    /// Each list is filled by ref by a read call in Window_Rendered and consumed only by the
    /// matching Export method, so one list backs one report.
    /// </summary>
    private List<SysPendingSummaryModel> summaryList = new();
    private List<SysAutomationJobReportModel> submissionsList = new();
    private List<SysAutomationPendingModel> pendingList = new();
    /// <summary>
    /// Source rows for BuildPending only. Workflows that pass its filters become pending entries
    /// without a run time.
    /// </summary>
    private List<UserAutomationWorkflowModel> workflowList = new();

    /// <summary>
    /// Static so the static exception handlers can set it. 9 means the start or a report failed,
    /// 8 that the user stopped the run, 99 an unhandled exception, and the default 0 means success.
    /// </summary>
    private static uint exitCode;

    public HomeWindow()
    {
      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
      // Both handlers are attached before InitializeComponent and the startup driver, so
      // exceptions thrown during the rest of construction also reach them.
      System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

      InitializeComponent();

      // Tags later trace output with this window's name.
      MMLibM.Variables.traceLocale = myName;
      MMLibD.Variables.clientIsWindowsApp = true;

      WindowStartupLocation = WindowStartupLocation.CenterScreen;

      labelCopyright.Content = BeldaTec.Constants.copyright + "  -  All Rights Reserved";
      labelTrademark.Content = "DalraDor Logo, 'DalraDor' and 'DalraDor Automation' are trademarks of DalraDor LLC";

      // The chained assignment stores the same text in the shared page-title constant and in the
      // window title.
      Title = BeldaTec.Constants.pageTitle = "RenteTor: Jobs Reporter";

      // A false ReturnStatus ends the application here. The window closes before any preferences
      // are read or reports are written.
      StartupAppReturn startupReturn = new StartupApplicationMainDriver().LetsGo(this, "rentetor", "EvdeNex", 1, 1, false);
      if (startupReturn.ReturnStatus == false)
      {
        string failedLocation;
        // An empty failure location is replaced by a fixed placeholder, so the message never ends
        // without a location.
        if (startupReturn.FailedLocation == "")
          failedLocation = "(####)";
        else
          failedLocation = startupReturn.FailedLocation;
        MMLibM.MessageBox.Show(this, "Application startup failed! Contact your administrator.  " + failedLocation);
        // Exit code 9 marks a failed start. Setting isClosing first lets Window_Closing skip its
        // confirmation prompt, and the return keeps the connection-string lookup below from
        // running.
        exitCode = 9;
        isClosing = true;
        Close();
        return;
      }

      // Only reached after a successful startup. The "automation" connection string is stored in a
      // shared constant rather than in a field of this window.
      BeldaTec.Constants.automationConnectionString = DBFunctions.GetConnectionString("automation");
    }

    /// <summary>
    /// Reports a WinForms thread exception to the console, a message box and the log. It does not
    /// end the process; it only sets exit code 99, which is used when the window later closes.
    /// </summary>
    private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
      string outString = e.Exception.Message + " Please see application log and contact support.";
      Console.WriteLine(outString);
      System.Windows.Forms.MessageBox.Show(outString, "Unhandled Thread Exception");
      LogToFile.LogActivity(outString);
      LogToFile.LogActivity("An error was encountered; please contact support");
      LogToFile.LogActivity("*** Fatal Error ***");
      exitCode = 99;
    }

    /// <summary>
    /// Same reporting as Application_ThreadException, but for exceptions no other handler caught
    /// anywhere in the AppDomain. It also sets exit code 99.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      string outString = (e.ExceptionObject as Exception).Message + " Please see application log and contact support.";
      Console.WriteLine(outString);
      System.Windows.Forms.MessageBox.Show(outString, "Unhandled UI Exception");
      LogToFile.LogActivity(outString);
      LogToFile.LogActivity("An error was encountered; please contact support");
      LogToFile.LogActivity("*** Fatal Error ***");
      exitCode = 99;
    }

    /// <summary>
    /// Lets the saved user configuration restore its settings, but keeps the window at its designed
    /// size. If the restore changed the height or width, both are put back and the window is
    /// re-centred.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      double h = this.Height;
      double w = this.Width;
      UserRunConfig userRunConfig = new();
      userRunConfig.Restore(this);
      if (h != this.Height || w != this.Width)
      {
        this.Height = h;
        this.Width = w;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }
    }

    /// <summary>
    /// Does the whole reporting run once the window is first drawn, then closes the window, so the
    /// user never interacts with it.
    /// </summary>
    private void Window_Rendered(object sender, EventArgs e)
    {
      Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
      // Pumps the message queue so the wait cursor is shown before the long synchronous work below
      // blocks the thread.
      System.Windows.Forms.Application.DoEvents();

      // Kept ahead of the report checks below, which all read BeldaTec.Preferences.
      PreferencesStartup preferencesStartup = new();
      preferencesStartup.Update(MMLibM.Preferences.preferencesList);

      // Runs after the preferences update because the paths it deletes are built from the report
      // file-name and folder preferences.
      DeleteDriver();

      // One instance serves both the summary read and the pending read below.
      SysPendingReadWrite sysPendingReadWrite = new();

      LogToFile.LogActivity(" ");

      // An empty file type turns this report off. Each report is checked on its own, so a failure
      // sets exitCode to 9 but the later reports still run, and a later success never clears the
      // 9.
      if (BeldaTec.Preferences.reportJobsSummaryFileType != "")
      {
        if (sysPendingReadWrite.Summary(ref summaryList) == false)
          exitCode = 9;
        else
        {
          if (ExportSummary(BeldaTec.Preferences.reportJobsSummaryFileType) == false)
            exitCode = 9;
          else
            LogToFile.LogActivity("Summary Report Generated");
        }
      }

      if (BeldaTec.Preferences.reportJobsSubmissionFileType != "")
      {
        SysAutomationJobLog sysAutomationJobLog = new();
        // Fills submissionsList with job-log rows for the span from the empty date to the ultimate
        // date, which the two date constants bound.
        if (sysAutomationJobLog.Read(0, 2, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref submissionsList) == false)
          exitCode = 9;
        else
        {
          if (ExportSubmission(BeldaTec.Preferences.reportJobsSubmissionFileType) == false)
            exitCode = 9;
          else
            LogToFile.LogActivity("Submission Report Generated");
        }
      }

      if (BeldaTec.Preferences.reportJobsPendingFileType != "")
      {
        // BuildPending first adds workflow-derived entries to pendingList. The Read call then
        // receives the same list by ref for the pending rows from storage.
        if (BuildPending() == false)
          exitCode = 9;
        else
        {
          if (sysPendingReadWrite.Read(-1, true, true, ref pendingList) == false)
            exitCode = 9;
          else
          {
            if (ExportPending(BeldaTec.Preferences.reportJobsPendingFileType) == false)
              exitCode = 9;
            else
              LogToFile.LogActivity("Pending Report Generated");
          }
        }
      }

      Mouse.OverrideCursor = null;

      LogToFile.LogActivity(" ");

      // Marks this as a code-initiated close, so Window_Closing does not ask for confirmation and
      // passes on the exitCode built above.
      isClosing = true;
      this.Close();
    }

    /// <summary>
    /// A close the code did not start (isClosing false) asks the user for confirmation. Declining
    /// cancels the close. Accepting sets exit code 8, which overrides any earlier code. Every close
    /// that goes ahead ends in ExitApplication.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (isClosing == false)
      {
        if (MMLibM.MessageBox.Show(this, "Confirm", "Are you sure you want to stop reporting?", true) == false)
        {
          e.Cancel = true;
          return;
        }
        exitCode = 8;
      }
      // The uint is cast to int for the exit status: 0 when nothing failed, 8, 9 or 99 otherwise.
      Shutdown.ExitApplication(this, (int)exitCode);
    }

    /// <summary>
    /// Returns false only when the workflow read fails. Otherwise it appends one pending entry per
    /// qualifying workflow and returns true, even when none qualify.
    /// </summary>
    private bool BuildPending()
    {
      if (new UserAutomationWorkflowReadWrite().Read(-1, true, true, true, ref workflowList) == false)
        return false;
      for (int i = 0; i < workflowList.Count; i++)
      {
        // Drops draft, completed, suspended and disabled workflows, plus those triggered by
        // "schedule". Only event-driven or manual workflows reach the pending list from here.
        if (workflowList[i].DraftInd == true || workflowList[i].CompletedInd == true || workflowList[i].SuspendedInd == true || workflowList[i].DisabledInd == true || workflowList[i].TriggerBy == "schedule")
          continue;
        SysAutomationPendingModel model = new();
        // Maps the trigger code to a display name. Any other trigger value leaves TriggerByName at
        // the model's default.
        if (workflowList[i].TriggerBy == "file")
          model.TriggerByName = "File Arrival";
        else if (workflowList[i].TriggerBy == "job")
          model.TriggerByName = "Ending Job";
        else if (workflowList[i].TriggerBy == "manual")
          model.TriggerByName = "Manual or Job";
        // These entries have no fixed run time. The empty date makes ExportPending print "N/A" in
        // both time columns.
        model.RunDateTime = MMLibD.Constants.emptyDate;
        model.TimeOffset = workflowList[i].TimeOffset;
        model.WorkflowId = workflowList[i].WorkflowId;
        model.WorkflowName = workflowList[i].WorkflowName;
        pendingList.Add(model);
      }
      return true;
    }

    /// <summary>
    /// Writes summaryList as a titled .xlsx workbook or a CSV file and returns true on success.
    /// Failures are logged silently and returned as false rather than thrown to the caller.
    /// </summary>
    private bool ExportSummary(string inFileType)
    {
      // "csv" maps to CSV, and "xlsx" and "either" both map to Excel. Any other value matches
      // neither branch below, so no file is written and the method still returns true.
      string exportFileType = inFileType;
      if (inFileType == "csv")
        exportFileType = "CSV";
      if (inFileType == "xlsx")
        exportFileType = "Excel";
      if (inFileType == "either")
        exportFileType = "Excel";

      // The path is the report folder (or the application path when none is set), then the
      // file-name preference, then the file-time preference; the extension is added once the
      // format is settled. For example, folder D:\Rpt, name Jobs and time _0930 give
      // D:\Rpt\Jobs_0930.xlsx.
      string fileDirectoryAndName;
      if (BeldaTec.Preferences.reportFileFolder == "")
        fileDirectoryAndName = MMLibM.Constants.applicationPath;
      else
        fileDirectoryAndName = BeldaTec.Preferences.reportFileFolder + @"\";
      fileDirectoryAndName = fileDirectoryAndName + BeldaTec.Preferences.reportJobsSummaryFileName + BeldaTec.Preferences.reportJobsSummaryFileTime;  

      try
      {
        string[] exportHeader = new string[] { "Job Name", "Status", "Submit Via", "Trigger By", "Frequency", "Pending Count", "Min Run Date", "Max Run Date", "Min Local Date", "Max Local Date" };
        int columnCount = exportHeader.Length;

        ExportFunctions exportFunctions = new();
        ExportToCSV exportToCSV = new();
        bool convertToCSV = false;

        if (exportFileType == "Excel")
        {
          // When Start fails, "either" falls back to CSV. An explicit "xlsx" request fails
          // instead, and the convertToCSV flag returned by Start picks the log message.
          if (exportFunctions.Start(exportFileType, out convertToCSV, true))
            fileDirectoryAndName += ".xlsx";
          else
          {
            if (inFileType == "either")
              exportFileType = "CSV";
            else
            {
              LogMessageModel logMessageModel = new();
              logMessageModel.Location = myName;
              if (convertToCSV)
                logMessageModel.Message = "Excel failed for report export";
              else
                logMessageModel.Message = "Excel is missing or not registered";
              logMessageModel.SilentInd = true;
              LogMessage.Log(logMessageModel);
              return false;
            }
          }
        }
        // Reached both by a direct CSV request and by the fallback from a failed Excel start,
        // because exportFileType was switched to "CSV" above.
        if (exportFileType == "CSV")
        {
          fileDirectoryAndName += ".csv";
          // Unlike the submission and pending exports, this CSV start passes the delimiter and
          // qualifier preferences.
          if (exportToCSV.Start(exportFileType, fileDirectoryAndName, BeldaTec.Preferences.reportCSVDelimeter, BeldaTec.Preferences.reportCSVQualifer, true) == false)
          {
            LogMessage.Log(new LogMessageModel() { Location = myName, Message = "CSV export failed", SilentInd = true });
            return false;
          }
        }
        if (exportFileType == "Excel")
        {
          // The title and subtitle rows are each merged across all header columns, so they span
          // the width of the table.
          if (exportFunctions.Title("Jobs Summary Report", 30, 14) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.Merge(1, columnCount) == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          // The timestamp is in UTC, formatted like 2024-01-31 17:05:00.
          string subtitle = "As of " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
          if (exportFunctions.Subtitle(subtitle, 20, 10) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.Merge(1, columnCount) == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          // The header is written as an ordinary data row, and HeadingFont then styles it; CSV
          // output gets the same header without styling.
          if (exportFunctions.DataRow(columnCount, exportHeader) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.HeadingFont() == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "CSV")
          if (exportToCSV.DataRow(columnCount, exportHeader) == false)
            throw new ArgumentException("Export to CSV failed!");

        // Each summary row gives ten values in header order. columnCount stays tied to the header
        // array, so a column added here must also be added to exportHeader.
        for (int i = 0; i < summaryList.Count; i++)
        {
          List<string> exportDetail = new();

          exportDetail.Add(summaryList[i].WorkflowName);
          exportDetail.Add(summaryList[i].Status);
          exportDetail.Add(summaryList[i].SubmitVia);
          exportDetail.Add(Stringing.PrepNameString(summaryList[i].TriggerBy));
          exportDetail.Add(summaryList[i].FrequencyName);
          exportDetail.Add(summaryList[i].PendingCount.ToString());
          exportDetail.Add(summaryList[i].ShowMinUTCDateTime);
          exportDetail.Add(summaryList[i].ShowMaxUTCDateTime);
          exportDetail.Add(summaryList[i].ShowMinLocalDateTime);
          exportDetail.Add(summaryList[i].ShowMaxLocalDateTime);

          if (exportFileType == "Excel")
            if (exportFunctions.DataRow(columnCount, exportDetail) == false)
              throw new ArgumentException("Export to Excel failed!");
          if (exportFileType == "CSV")
            if (exportToCSV.DataRow(columnCount, exportDetail) == false)
              throw new ArgumentException("Export to CSV failed!");
        }

        if (exportFileType == "Excel")
        {
          // Save must come before End; End(false) then closes the workbook. Both steps throw into
          // the catch below on failure.
          if (exportFunctions.Save(fileDirectoryAndName) == false)
            throw new ArgumentException("Export Save to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          if (exportFunctions.End(false) == false)
            throw new ArgumentException("Export Save to Excel failed!");
        }
        if (exportFileType == "CSV")
          exportToCSV.End();
        return true;
      }
      catch (Exception e)
      {
        // Every ArgumentException thrown above lands here. Its message is logged silently and the
        // caller sees only false.
        LogMessage.Log(new LogMessageModel() { Location = myName, Message = e.Message, SilentInd = true });
        return false;
      }
    }

    /// <summary>
    /// Same flow as ExportSummary for submissionsList: file naming, format mapping, Excel-to-CSV
    /// fallback, title, UTC subtitle, header and rows. Only the title, the eight columns and the
    /// CSV start arguments differ.
    /// </summary>
    private bool ExportSubmission(string inFileType)
    {
      string exportFileType = inFileType;
      if (inFileType == "csv")
        exportFileType = "CSV";
      if (inFileType == "xlsx")
        exportFileType = "Excel";
      if (inFileType == "either")
        exportFileType = "Excel";


      string fileDirectoryAndName;
      if (BeldaTec.Preferences.reportFileFolder == "")
        fileDirectoryAndName = MMLibM.Constants.applicationPath;
      else
        fileDirectoryAndName = BeldaTec.Preferences.reportFileFolder + @"\";
      fileDirectoryAndName = fileDirectoryAndName + BeldaTec.Preferences.reportJobsSubmissionFileName + BeldaTec.Preferences.reportJobsSubmissionFileTime;

      try
      {
        string[] exportHeader = new string[] { "Start UTC Time", "Start Local Time", "Laps Time", "Job Name", "Submit Via", "Status", "Triggered By", "Message" };
        int columnCount = exportHeader.Length;

        ExportFunctions exportFunctions = new();
        ExportToCSV exportToCSV = new();
        bool convertToCSV = false;

        if (exportFileType == "Excel")
        {
          if (exportFunctions.Start(exportFileType, out convertToCSV, true))
            fileDirectoryAndName += ".xlsx";
          else
          {
            if (inFileType == "either")
              exportFileType = "CSV";
            else
            {
              LogMessageModel logMessageModel = new();
              logMessageModel.Location = myName;
              if (convertToCSV)
                logMessageModel.Message = "Excel failed for report export";
              else
                logMessageModel.Message = "Excel is missing or not registered";
              logMessageModel.SilentInd = true;
              LogMessage.Log(logMessageModel);
              return false;
            }
          }
        }
        if (exportFileType == "CSV")
        {
          fileDirectoryAndName += ".csv";
          // This CSV start takes no delimiter or qualifier arguments.
          if (exportToCSV.Start(exportFileType, fileDirectoryAndName, true) == false)
          {
            LogMessage.Log(new LogMessageModel() { Location = myName, Message = "CSV export failed", SilentInd = true });
            return false;
          }
        }
        if (exportFileType == "Excel")
        {
          if (exportFunctions.Title("Submissions Report", 30, 14) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.Merge(1, columnCount) == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          string subtitle = "As of " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
          if (exportFunctions.Subtitle(subtitle, 20, 10) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.Merge(1, columnCount) == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          if (exportFunctions.DataRow(columnCount, exportHeader) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.HeadingFont() == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "CSV")
          if (exportToCSV.DataRow(columnCount, exportHeader) == false)
            throw new ArgumentException("Export to CSV failed!");

        // Each row writes eight values in the order of exportHeader, starting with the UTC and
        // local start times.
        for (int i = 0; i < submissionsList.Count; i++)
        {
          List<string> exportDetail = new();

          exportDetail.Add(submissionsList[i].ShowUTCTime);
          exportDetail.Add(submissionsList[i].ShowLocalTime);
          exportDetail.Add(submissionsList[i].ShowLapsTime);
          exportDetail.Add(submissionsList[i].WorkflowName);
          exportDetail.Add(submissionsList[i].SubmittedVia);
          exportDetail.Add(submissionsList[i].Status);
          exportDetail.Add(submissionsList[i].TriggeredBy);
          exportDetail.Add(submissionsList[i].Message);

          if (exportFileType == "Excel")
            if (exportFunctions.DataRow(columnCount, exportDetail) == false)
              throw new ArgumentException("Export to Excel failed!");
          if (exportFileType == "CSV")
            if (exportToCSV.DataRow(columnCount, exportDetail) == false)
              throw new ArgumentException("Export to CSV failed!");
        }

        if (exportFileType == "Excel")
        {
          if (exportFunctions.Save(fileDirectoryAndName) == false)
            throw new ArgumentException("Export Save to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          if (exportFunctions.End(false) == false)
            throw new ArgumentException("Export Save to Excel failed!");
        }
        if (exportFileType == "CSV")
          exportToCSV.End();
        return true;
      }
      catch (Exception e)
      {
        LogMessage.Log(new LogMessageModel() { Location = myName, Message = e.Message, SilentInd = true });
        return false;
      }
    }

    /// <summary>
    /// Writes pendingList the same way as the other exports, but caps the output both by time and
    /// by row count.
    /// </summary>
    private bool ExportPending(string inFileType)
    {
      string exportFileType = inFileType;
      if (inFileType == "csv")
        exportFileType = "CSV";
      if (inFileType == "xlsx")
        exportFileType = "Excel";
      if (inFileType == "either")
        exportFileType = "Excel";

      DateTime latestDateTime;
      int pendingMaxRows;
      // Rows due more than two days after now are not written.
      latestDateTime= DateTime.UtcNow.AddDays(2);
      // With the check i > pendingMaxRows, indexes 0 through 1000 pass, so at most 1001 data rows
      // are written.
      pendingMaxRows = 1000;

      string fileDirectoryAndName;
      if (BeldaTec.Preferences.reportFileFolder == "")
        fileDirectoryAndName = MMLibM.Constants.applicationPath;
      else
        fileDirectoryAndName = BeldaTec.Preferences.reportFileFolder + @"\";
      fileDirectoryAndName = fileDirectoryAndName + BeldaTec.Preferences.reportJobsPendingFileName + BeldaTec.Preferences.reportJobsPendingFileTime;

      try
      {
        string[] exportHeader = new string[] { "Trigger By", "Submit Via", "Scheduled UTC Time", "Scheduled Local Time", "Job Name" };
        int columnCount = exportHeader.Length;

        ExportFunctions exportFunctions = new();
        ExportToCSV exportToCSV = new();
        bool convertToCSV = false;

        if (exportFileType == "Excel")
        {
          if (exportFunctions.Start(exportFileType, out convertToCSV, true))
            fileDirectoryAndName += ".xlsx";
          else
          {
            if (inFileType == "either")
              exportFileType = "CSV";
            else
            {
              LogMessageModel logMessageModel = new();
              logMessageModel.Location = myName;
              if (convertToCSV)
                logMessageModel.Message = "Excel failed for report export";
              else
                logMessageModel.Message = "Excel is missing or not registered";
              logMessageModel.SilentInd = true;
              LogMessage.Log(logMessageModel);
              return false;
            }
          }
        }
        if (exportFileType == "CSV")
        {
          fileDirectoryAndName += ".csv";
          if (exportToCSV.Start(exportFileType, fileDirectoryAndName, true) == false)
          {
            LogMessage.Log(new LogMessageModel() { Location = myName, Message = "CSV export failed", SilentInd = true });
            return false;
          }
        }
        if (exportFileType == "Excel")
        {
          if (exportFunctions.Title("Pending Jobs Report", 30, 14) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.Merge(1, columnCount) == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          string subtitle = "As of " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
          if (exportFunctions.Subtitle(subtitle, 20, 10) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.Merge(1, columnCount) == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          if (exportFunctions.DataRow(columnCount, exportHeader) == false)
            throw new ArgumentException("Export to Excel failed!");
          if (exportFunctions.HeadingFont() == false)
            throw new ArgumentException("Export to Excel failed!");
        }
        if (exportFileType == "CSV")
          if (exportToCSV.DataRow(columnCount, exportHeader) == false)
            throw new ArgumentException("Export to CSV failed!");


        for (int i = 0; i < pendingList.Count; i++)
        {
          // The loop stops at the first row later than the two-day limit instead of skipping it,
          // so no row after that one is written, whatever its time.
          if (pendingList[i].RunDateTime > latestDateTime || i > pendingMaxRows)
            break;

          List<string> exportDetail = new();

          string viaString;
          // A stored SubmitVia text wins. Otherwise the two indicator flags build the label, and
          // "N/A" is used when neither is set.
          if (!string.IsNullOrEmpty(pendingList[i].SubmitVia))
            viaString = pendingList[i].SubmitVia;
          else if (pendingList[i].ViaLauncherInd && pendingList[i].ViaWinServiceInd)
            viaString = "Win Service or Launcher";
          else if (pendingList[i].ViaWinServiceInd)
            viaString = "Win Service";
          else if (pendingList[i].ViaLauncherInd)
            viaString = "Launcher";
          else
            viaString = "N/A";

          exportDetail.Add(Stringing.PrepNameString(pendingList[i].TriggerByName));
          exportDetail.Add(viaString);
          // Entries with the empty date, such as those added by BuildPending, show "N/A" instead
          // of formatted times.
          if (pendingList[i].RunDateTime == MMLibD.Constants.emptyDate)
          {
            exportDetail.Add("N/A");
            exportDetail.Add("N/A");
          }
          else
          {
            exportDetail.Add(pendingList[i].UTCDateTime);
            exportDetail.Add(pendingList[i].LocalDateTime);
          }
          exportDetail.Add(pendingList[i].WorkflowName);

          if (exportFileType == "Excel")
            if (exportFunctions.DataRow(columnCount, exportDetail) == false)
              throw new ArgumentException("Export to Excel failed!");
          if (exportFileType == "CSV")
            if (exportToCSV.DataRow(columnCount, exportDetail) == false)
              throw new ArgumentException("Export to CSV failed!");
        }

        if (exportFileType == "Excel")
        {
          if (exportFunctions.Save(fileDirectoryAndName) == false)
            throw new ArgumentException("Export Save to Excel failed!");
        }
        if (exportFileType == "Excel")
        {
          // The message differs from the other exports, but the effect is the same: a logged
          // failure and a false return.
          if (exportFunctions.End(false) == false)
            throw new ArgumentException("Export to Excel may have failed!");
        }
        if (exportFileType == "CSV")
          exportToCSV.End();
        return true;
      }
      catch (Exception e)
      {
        LogMessage.Log(new LogMessageModel() { Location = myName, Message = e.Message, SilentInd = true });
        return false;
      }
    }

    /// <summary>
    /// Clears old output for all three reports on every run, including reports whose file type is
    /// currently empty.
    /// </summary>
    private void DeleteDriver()
    {
      DeleteByReport(BeldaTec.Preferences.reportJobsSummaryFileName);
      DeleteByReport(BeldaTec.Preferences.reportJobsSubmissionFileName);
      DeleteByReport(BeldaTec.Preferences.reportJobsPendingFileName);
    }

    /// <summary>
    /// Tries six candidate paths: the application path, its Reports subfolder and the configured
    /// report folder, each with .xlsx and .csv. Names are used without the file-time suffix, so
    /// only files named exactly after the preference are removed.
    /// </summary>
    private void DeleteByReport(string deleteReport)
    {
      string deleteFile = MMLibM.Constants.applicationPath + deleteReport + ".xlsx";
      DeleteFile(deleteFile);
      deleteFile = MMLibM.Constants.applicationPath + @"Reports\" + deleteReport + ".xlsx";
      DeleteFile(deleteFile);
      deleteFile = BeldaTec.Preferences.reportFileFolder + "\\" + deleteReport + ".xlsx";
      DeleteFile(deleteFile);
      deleteFile = MMLibM.Constants.applicationPath + deleteReport + ".csv";
      DeleteFile(deleteFile);
      deleteFile = MMLibM.Constants.applicationPath + @"Reports\" + deleteReport + ".csv";
      DeleteFile(deleteFile);
      deleteFile = BeldaTec.Preferences.reportFileFolder + "\\" + deleteReport + ".csv";
      DeleteFile(deleteFile);
    }

    /// <summary>
    /// Deletes the file only if it exists. An IOException, such as a file held open elsewhere, is
    /// logged silently, and the next path is still tried.
    /// </summary>
    private void DeleteFile(string deleteName)
    {
      try
      {
        if (System.IO.File.Exists(deleteName) == true)
          System.IO.File.Delete(deleteName);
      }
      catch (System.IO.IOException e)
      {
        LogMessage.Log(new LogMessageModel() { Location = myName, SubLocation = "DeleteFile", Message = e.Message, SilentInd = true });
      }
    }
  }
}
