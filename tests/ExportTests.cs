/*
 * Tests for the CSV and Excel job exports. Each test creates a workflow through DataTests, reads
 * rows back through the data layer, and writes them with ExportToCSV or ExportFunctions into a
 * temporary folder. It then reads the file back to check headings, row counts and one known row.
 * The CSV test must save its preferences before calling Start, because Start is given the
 * delimiter and qualifier from BeldaTec.Preferences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeldaTec;
using ClosedXML.Excel;
using MMLibD;
using MMLibL;
using MMLibM;
using Xunit;

namespace Tests;

/// <summary>
/// The reporter's exports (006 EvdeNex HomeWindow.ExportSummary and ExportSubmission), on rows read from the stand-in.
/// </summary>
[Collection("db")]
public sealed class ExportTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes into its own folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("export").FullName;

    /// <summary>
    /// The delete is recursive, so it also removes the exported files.
    /// </summary>
    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void SummaryCsvTakesTheDelimiterAndQualifierSetupOptionsSaved()
    {
        int id = DataTests.Workflow("Bob's job", out _);
        Assert.True(new JobPending().Generate(DataTests.Read(id), out _));
        // These saved values become the delimiter and qualifier that are passed to Start below.
        new PreferencesStartup().Update(new List<PreferencesModel> {
            new() { Keyword = "ReportingCSVDelimeter", Value = "Semicolon" }, new() { Keyword = "ReportingCSVQualifier", Value = "Single" } });
        List<SysPendingSummaryModel> summaryList = new();
        Assert.True(new SysPendingReadWrite().Summary(ref summaryList));

        string file = Path.Combine(folder, "JobsSummaryReport.csv");
        ExportToCSV csv = new();
        Assert.True(csv.Start("CSV", file, BeldaTec.Preferences.reportCSVDelimeter, BeldaTec.Preferences.reportCSVQualifer, true));
        Assert.True(csv.DataRow(10, new[] { "Job Name", "Status", "Submit Via", "Trigger By", "Frequency", "Pending Count", "Min Run Date", "Max Run Date", "Min Local Date", "Max Local Date" }));
        foreach (SysPendingSummaryModel s in summaryList)
            Assert.True(csv.DataRow(10, new List<string> { s.WorkflowName, s.Status, s.SubmitVia, Stringing.PrepNameString(s.TriggerBy), s.FrequencyName, s.PendingCount.ToString(),
                s.ShowMinUTCDateTime, s.ShowMaxUTCDateTime, s.ShowMinLocalDateTime, s.ShowMaxLocalDateTime }));
        csv.End();

        string[] lines = File.ReadAllLines(file);
        // The expected count is one heading line plus one line per summary row, so no field may
        // contain a line break.
        Assert.Equal(summaryList.Count + 1, lines.Length);
        // Each field is wrapped in single quotes and separated by semicolons, as the preferences
        // above set.
        Assert.StartsWith("'Job Name';'Status';'Submit Via';", lines[0]);
        SysPendingSummaryModel mine = summaryList.Single(s => s.WorkflowId == id);
        // Inside the qualifier, the apostrophe in the job name is doubled. The minimum dates come
        // from DataTests.run, and the local dates add DataTests.offset to it.
        Assert.Contains($"'Bob''s job';'Active';'Launcher App';'Schedule';'Daily';'{mine.PendingCount}';'{DataTests.run:yyyy-MM-dd HH:mm:ss}';'{mine.ShowMaxUTCDateTime}';" +
            $"'{DataTests.run + DataTests.offset:yyyy-MM-dd HH:mm:ss}';'{mine.ShowMaxLocalDateTime}'", lines);
    }

    [Fact]
    public void SubmissionsWorkbookHoldsTitleHeadingsAndRows()
    {
        int id = DataTests.Workflow("Workbook job", out _);
        // The job is marked as submitted through the launcher and as ended, and the export later
        // shows these as "Launcher" and "Ended".
        SysAutomationJobLogModel job = new() { WorkflowId = id, ViaLauncherInd = true, StartTime = DateTime.UtcNow.AddMinutes(-1), EndTime = DateTime.UtcNow, JobEndedInd = true, Message = "All done" };
        Assert.True(new SysAutomationJobLog().Insert(ref job));
        List<SysAutomationJobReportModel> submissionsList = new();
        // The assertions below count against whatever rows this read returns, not against a fixed
        // number.
        Assert.True(new SysAutomationJobLog().Read(0, 2, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref submissionsList));

        string file = Path.Combine(folder, "JobsSubmissionReport.xlsx");
        string[] header = { "Start UTC Time", "Start Local Time", "Laps Time", "Job Name", "Submit Via", "Status", "Triggered By", "Message" };
        ExportFunctions xlsx = new();
        // Start must report that it is not converting to CSV; otherwise a workbook would not be
        // produced.
        Assert.True(xlsx.Start("Excel", out bool convertToCSV, true) && !convertToCSV);
        // The merge covers columns 1 to 8 of the title row, which is checked as A1:H1.
        Assert.True(xlsx.Title("Submissions Report", 30, 14) && xlsx.Merge(1, 8));
        Assert.True(xlsx.Subtitle("As of " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), 20, 10) && xlsx.Merge(1, 8));
        // The headings land on row 3, under the title and the subtitle. HeadingFont is applied
        // after the row is written, and that row is later checked as bold.
        Assert.True(xlsx.DataRow(8, header) && xlsx.HeadingFont());
        foreach (SysAutomationJobReportModel s in submissionsList)
            Assert.True(xlsx.DataRow(8, new List<string> { s.ShowUTCTime, s.ShowLocalTime, s.ShowLapsTime, s.WorkflowName, s.SubmittedVia, s.Status, s.TriggeredBy, s.Message }));
        Assert.True(xlsx.Save(file) && xlsx.End(false));

        using XLWorkbook book = new(file);
        IXLWorksheet sheet = book.Worksheet(1);
        Assert.Equal("Submissions Report", sheet.Cell(1, 1).GetString());
        Assert.Equal("A1:H1", sheet.Cell(1, 1).MergedRange().RangeAddress.ToString());
        Assert.StartsWith("As of ", sheet.Cell(2, 1).GetString());
        Assert.Equal(header, Enumerable.Range(1, 8).Select(c => sheet.Cell(3, c).GetString()));
        Assert.True(sheet.Cell(3, 1).Style.Font.Bold);
        // The last used row equals the three top rows plus one row per submission.
        Assert.Equal(submissionsList.Count + 3, sheet.LastRowUsed().RowNumber());
        IXLRow row = sheet.RowsUsed().Single(r => r.Cell(4).GetString() == "Workbook job");
        Assert.Equal(("Launcher", "Ended", "All done"), (row.Cell(5).GetString(), row.Cell(6).GetString(), row.Cell(8).GetString()));
    }
}
