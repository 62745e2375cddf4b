using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeldaTec;
using Newtonsoft.Json;
using Xunit;

namespace Tests;

/// <summary>
/// The data layer's jobs on the SQL Server stand-in, called as the designer, launcher and reporter call them.
/// </summary>
[Collection("db")]
public sealed class DataTests(SqlServerFixture db)
{
    /// <summary>
    /// Tomorrow's date at 06:00, with no minutes or seconds, so formatted times compare exactly
    /// against the "at" pattern.
    /// </summary>
    internal static readonly DateTime run = DateTime.UtcNow.Date.AddDays(1).AddHours(6);
    /// <summary>
    /// Expected local time is run + offset, e.g. 06:00 becomes 01:00 the same day.
    /// </summary>
    internal static readonly TimeSpan offset = TimeSpan.FromHours(-5);
    private const string at = "yyyy-MM-dd HH:mm:ss";

    // The designer's save of Start -> Process -> End, ending with its Finish (draft flag cleared).
    internal static int Workflow(string name, out List<UserAutomationTaskModel> tasks)
    {
        // Each id starts at -1 and is passed by ref, so each Insert can replace it.
        int id = -1, taskId = -1, connectId = -1;
        // The round-trip test expects FrequencyId 4 to read back as the keyword "daily" and the
        // summary test expects it as the name "Daily".
        Assert.True(new UserAutomationWorkflowReadWrite().Insert(new UserAutomationWorkflowModel { WorkflowName = name, ViaLauncherInd = true,
            TriggerBy = "schedule", FrequencyId = 4, RunDateTime = run, TimeOffset = offset, OverrunWarningAfter = new TimeSpan(1, 30, 0) }, ref id, out _));
        // ControlLeft becomes 0, 10.5 and 21. Only Process gets a command and exit code
        // 4000000000, which is above int.MaxValue, so reading it back checks the full unsigned
        // range.
        tasks = new[] { "Start", "Process", "End" }.Select((type, i) => new UserAutomationTaskModel { WorkflowId = id, TaskType = type, TaskName = type,
            TaskShortName = type, ControlLeft = 10.5 * i, CommandExec = type == "Process" ? "/bin/echo" : "", ExitCode = type == "Process" ? 4000000000 : 0 }).ToList();
        // The connector loop below reads tasks[i].TaskId, so each Insert must fill in the model's
        // own TaskId.
        foreach (UserAutomationTaskModel task in tasks)
            Assert.True(new UserAutomationTaskReadWrite().Insert(task, ref taskId, out _));
        // Two connectors for three tasks: Start to Process, then Process to End.
        for (int i = 1; i < tasks.Count; i++)
            Assert.True(new UserAutomationConnectReadWrite().Insert(new UserAutomationConnectModel { WorkflowId = id, TaskId = tasks[i - 1].TaskId, NextTaskId = tasks[i].TaskId }, ref connectId, out _));
        // The draft flag is cleared only after tasks and connectors exist, as the designer's
        // Finish does.
        Assert.True(new UserAutomationWorkflowReadWrite().Draft(id, false));
        return id;
    }

    /// <summary>
    /// Assert.Single fails the calling test unless exactly one workflow row comes back for the id.
    /// </summary>
    internal static UserAutomationWorkflowModel Read(int id)
    {
        List<UserAutomationWorkflowModel> list = new();
        Assert.True(new UserAutomationWorkflowReadWrite().Read(id, false, false, false, ref list));
        return Assert.Single(list);
    }

    /// <summary>
    /// A task filter of -1 returns every task of the workflow, which is how the round-trip test
    /// gets all three back.
    /// </summary>
    private static (List<UserAutomationTaskModel>, List<UserAutomationConnectModel>, List<UserAutomationNotifyModel>) Children(int id)
    {
        List<UserAutomationTaskModel> tasks = new();
        List<UserAutomationConnectModel> links = new();
        List<UserAutomationNotifyModel> notify = new();
        Assert.True(new UserAutomationTaskReadWrite().ReadTasks(id, -1, ref tasks));
        Assert.True(new UserAutomationConnectReadWrite().Read(id, ref links));
        Assert.True(new UserAutomationNotifyReadWrite().Read(id, ref notify));
        return (tasks, links, notify);
    }

    private static List<SysAutomationPendingModel> Pending(int id)
    {
        List<SysAutomationPendingModel> rows = new();
        Assert.True(new SysPendingReadWrite().Read(id, false, false, ref rows));
        return rows;
    }

    /// <summary>
    /// The Process task is updated after the save, so the read-back also covers Update.
    /// </summary>
    [Fact]
    public void WorkflowWithTasksAndConnectorsReadsBackAsWritten()
    {
        int id = Workflow("Round trip", out List<UserAutomationTaskModel> tasks);
        tasks[1].CommandParameters = "-n hi";
        Assert.True(new UserAutomationTaskReadWrite().Update(tasks[1], out string message));
        Assert.Equal("The task is updated", message);

        UserAutomationWorkflowModel workflow = Read(id);
        // DraftInd must be false because Workflow ends by clearing the draft flag.
        Assert.Equal(("Round trip", "daily", run, offset, new TimeSpan(1, 30, 0), false),
            (workflow.WorkflowName, workflow.FrequencyKeyword, workflow.RunDateTime, workflow.TimeOffset, workflow.OverrunWarningAfter, workflow.DraftInd));
        (List<UserAutomationTaskModel> read, List<UserAutomationConnectModel> links, _) = Children(id);
        Assert.Equal(tasks.Select(t => t.TaskId), read.Select(t => t.TaskId));
        Assert.Equal(("Process", 10.5, "/bin/echo", "-n hi", 4000000000u), (read[1].TaskType, read[1].ControlLeft, read[1].CommandExec, read[1].CommandParameters, read[1].ExitCode));
        // Connectors must come back in insert order, as (from, next) task id pairs.
        Assert.Equal(new[] { (tasks[0].TaskId, tasks[1].TaskId), (tasks[1].TaskId, tasks[2].TaskId) }, links.Select(c => (c.TaskId, c.NextTaskId)));

        // A start dialog's cancel tidies up under its own company only.
        MMLibM.Variables.companyId = 2;
        // TidyUp runs under company 2 while the workflow belongs to company 1. The name check
        // below shows the workflow survives, and finally restores company 1 for later tests.
        try { Assert.True(new UserAutomationWorkflowReadWrite().TidyUp(id, out _)); }
        finally { MMLibM.Variables.companyId = 1; }
        Assert.Equal("Round trip", Read(id).WorkflowName);
    }

    [Fact]
    public void ContactsCarryTheirCarrierAndNotifyLinks()
    {
        // The random eight-character tag keeps names unique, so reading contacts by tag returns
        // only this test's two contacts.
        int id = Workflow("Contacts", out List<UserAutomationTaskModel> tasks), step = tasks[1].TaskId;
        string tag = Guid.NewGuid().ToString("N")[..8];
        UserAutomationContactReadWrite contacts = new();
        UserAutomationContactModel ann = new() { ContactName = "Ann " + tag, MobilePhone = "5551234567", MobileCarrierId = 2, EmailAddress = "ann@example.com" };
        UserAutomationContactModel bob = new() { ContactName = "Bob " + tag, MobilePhone = "", MobileCarrierId = -1, EmailAddress = "bob@example.com" };
        // With &&, Bob is inserted only if Ann's insert succeeded.
        Assert.True(contacts.Insert(ann, out _) && contacts.Insert(bob, out _));
        List<UserAutomationNotifyModel> links = new() { new() { WorkflowId = id, TaskId = step, ContactId = ann.ContactId } };
        Assert.True(new UserAutomationNotifyReadWrite().Insert(ref links, out _));

        List<UserAutomationContactDisplay> found = new();
        Assert.True(contacts.Read(tag, ref found));
        // Carrier id 2 reads back as "T-Mobile"; carrier -1 gives an empty carrier name.
        Assert.Equal(new[] { ("Ann " + tag, "T-Mobile"), ("Bob " + tag, "") }, found.Select(c => (c.ContactName, c.CarrierName)));
        // ReadOuter returns both contacts. Ann, who is linked to the step, is Selected and carries
        // her notify id and text domain; Bob, who is not linked, has NotifyId -1.
        Assert.True(contacts.ReadOuter(id, step, ref found));
        Assert.Equal((true, "tmomail.net", links[0].NotifyId), found.Where(c => c.ContactId == ann.ContactId).Select(c => (c.Selected, c.TextDomain, c.NotifyId)).Single());
        Assert.Equal((false, -1), found.Where(c => c.ContactId == bob.ContactId).Select(c => (c.Selected, c.NotifyId)).Single());
        // ReadInner returns only the contacts linked to the step.
        Assert.True(contacts.ReadInner(id, step, ref found));
        Assert.Equal(new[] { ann.ContactId }, found.Select(c => c.ContactId));

        ann.EmailAddress = "ann@example.org";
        ann.DisabledInd = true;
        // The update changes the email and disables Ann; the carrier id must stay 2.
        Assert.True(contacts.Update(ann, out _));
        UserAutomationContactModel read = new();
        Assert.True(contacts.Read(ann.ContactId, ref read));
        Assert.Equal(("ann@example.org", 2, true), (read.EmailAddress, read.MobileCarrierId, read.DisabledInd));
        Assert.True(contacts.ReadInner(id, step, ref found));
        // Once Ann is disabled, ReadInner returns no one, although her notify link still exists.
        Assert.Empty(found);
    }

    [Fact]
    public void PendingRunsAreGeneratedSummedAndDeleted()
    {
        int id = Workflow("Pending", out _);
        SysPendingReadWrite pending = new();
        // Generating runs for a daily workflow yields more than ten rows one day apart, starting
        // at run.
        Assert.True(new JobPending().Generate(Read(id), out _));
        List<SysAutomationPendingModel> rows = Pending(id);
        Assert.True(rows.Count > 10);
        // LocalDateTime is stored as text, run + offset in the "at" format.
        Assert.Equal((run, run.AddDays(1), (run + offset).ToString(at)), (rows[0].RunDateTime, rows[1].RunDateTime, rows[0].LocalDateTime));

        List<SysPendingSummaryModel> summary = new();
        Assert.True(pending.Summary(ref summary));
        SysPendingSummaryModel mine = summary.Single(s => s.WorkflowId == id);
        // The summary row reports the pending count, the status, the launcher route and both the
        // UTC and local times of the earliest run.
        Assert.Equal((rows.Count, "Active", "Launcher App", "Daily", run.ToString(at), (run + offset).ToString(at)),
            (mine.PendingCount, mine.Status, mine.SubmitVia, mine.FrequencyName, mine.ShowMinUTCDateTime, mine.ShowMinLocalDateTime));

        // An extra run at run + 1h is added and the first generated row is removed, so run + 1h
        // becomes the earliest pending row.
        Assert.True(pending.Insert(id, new List<DateTime> { run.AddHours(1) }, out _));
        Assert.True(pending.Delete(id, rows[0].PendingId, out _));
        Assert.Equal(run.AddHours(1), Pending(id)[0].RunDateTime);
        // A pending id of -1 deletes every pending row of the workflow.
        Assert.True(pending.Delete(id, -1, out _));
        Assert.Empty(Pending(id));
    }

    [Fact]
    public void AUtcWorkflowsLogsShowItsRunsAtUtc()
    {
        int id = -1;
        // TimeOffset is left at its default here, so the shown local time must equal the UTC start
        // time.
        Assert.True(new UserAutomationWorkflowReadWrite().Insert(new UserAutomationWorkflowModel { WorkflowName = "Utc", ViaLauncherInd = true,
            TriggerBy = "schedule", FrequencyId = 4, RunDateTime = run }, ref id, out _));
        SysAutomationJobLogModel job = new() { WorkflowId = id, ViaLauncherInd = true, StartTime = run };
        Assert.True(new SysAutomationJobLog().Insert(ref job));
        List<SysAutomationJobReportModel> jobs = new();
        // The date range runs from the library's empty date to its ultimate date, and the last
        // argument is the workflow id, so only this job comes back.
        Assert.True(new SysAutomationJobLog().Read(0, 2, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref jobs, -1, id));
        Assert.Equal(run.ToString(at), Assert.Single(jobs).ShowLocalTime);
        List<SysAutomationStepReportModel> steps = new();
        Assert.True(new SysAutomationStepLog().ReadSteps(job.AutomationJobLogId, ref steps));
        // steps[0] is the "(job start)" row, which also shows the job's start time.
        Assert.Equal(run.ToString(at), steps[0].ShowLocalTime);
    }

    [Fact]
    public void JobAndStepLogsAreWrittenUpdatedAndRead()
    {
        int id = Workflow("Logged", out List<UserAutomationTaskModel> tasks);
        // Start is the current hour with zero minutes and seconds, so elapsed times come out as
        // whole seconds.
        DateTime start = DateTime.UtcNow.Date.AddHours(DateTime.UtcNow.Hour);
        SysAutomationJobLogModel job = new() { WorkflowId = id, ViaLauncherInd = true, StartTime = start };
        Assert.True(new SysAutomationJobLog().Insert(ref job));
        SysAutomationStepLogModel step = new() { AutomationJobLogId = job.AutomationJobLogId, WorkflowId = id, TaskId = tasks[1].TaskId, StartTime = start };
        Assert.True(new SysAutomationStepLog().Insert(ref step));
        List<SysAutomationJobReportModel> jobs = new();
        Assert.True(new SysAutomationJobLog().Read(0, 2, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref jobs, -1, id));
        // A job with no end time yet reads back as "Submitted".
        Assert.Equal("Submitted", Assert.Single(jobs).Status);

        (step.EndTime, step.HasExitedInd, step.ExitCode) = (start.AddSeconds(30), true, 3000000000);
        Assert.True(new SysAutomationStepLog().Update(step));
        (job.EndTime, job.JobEndedInd, job.Message) = (start.AddSeconds(90), true, " Job ended ");
        Assert.True(new SysAutomationJobLog().Update(job));
        // Updating a blank model returns false instead of throwing.
        Assert.False(new SysAutomationJobLog().Update(new SysAutomationJobLogModel()));
        Assert.True(new SysAutomationJobLog().Read(0, 2, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref jobs, -1, id));
        SysAutomationJobReportModel read = Assert.Single(jobs);
        // A 90-second job shows "00:01:30.00". The message " Job ended " comes back trimmed, and
        // the workflow name is joined in.
        Assert.Equal(("Ended", "Launcher", "00:01:30.00", (start + offset).ToString(at), "Job ended", "Logged"),
            (read.Status, read.SubmittedVia, read.ShowLapsTime, read.ShowLocalTime, read.Message, read.WorkflowName));

        List<SysAutomationStepReportModel> steps = new();
        Assert.True(new SysAutomationStepLog().ReadSteps(job.AutomationJobLogId, ref steps));
        // The step report wraps the real steps between "(job start)" and "(job end)" rows.
        Assert.Equal(new[] { "(job start)", "Process", "(job end)" }, steps.Select(s => s.TaskName));
        Assert.Equal(("Exited", "3000000000", "00:00:30.00"), (steps[1].Status, steps[1].ShowExitCode, steps[1].ShowLapsTime));
        // ReadJob reports the same job as "Completed", with the 30-second elapsed time of its
        // step.
        Assert.True(new SysAutomationStepLog().ReadJob(5, ref jobs, job.AutomationJobLogId));
        read = Assert.Single(jobs);
        Assert.Equal(("Completed", "Launcher", "00:00:30.00"), (read.Status, read.SubmittedVia, read.ShowLapsTime));
    }

    [Fact]
    public void CompiledJobHoldsItsPendingRunsAndChainedSteps()
    {
        int id = Workflow("Compiled", out List<UserAutomationTaskModel> tasks);
        // Two pending dates are inserted directly, so the compiled job's count and first and last
        // dates are known.
        Assert.True(new SysPendingReadWrite().Insert(id, new List<DateTime> { run, run.AddDays(1) }, out _));
        List<JobCompiledModel> jobs = new();
        Assert.True(new JobListCompiler().Build(id, true, true, false, ref jobs));
        JobCompiledModel job = Assert.Single(jobs);
        Assert.Equal((2, run, run.AddDays(1)), (job.pendingRowCount, job.pendingFirstDate, job.pendingLastDate));
        // Each step's NextTaskId follows the connectors: Start to Process, Process to End, and End
        // to -1 because End has no next task.
        Assert.Equal(new[] { tasks[1].TaskId, tasks[2].TaskId, -1 }, job.stepsList.Select(s => s.NextTaskId));
        Assert.Equal("/bin/echo", job.stepsList[1].CommandExec);
    }

    [Fact]
    public void ValidationFailsOnceAStepLosesItsLink()
    {
        int id = Workflow("Validated", out List<UserAutomationTaskModel> tasks);
        // A complete chain passes the check with an empty message.
        Assert.True(new JobValidations().Check(id, out string message));
        Assert.Equal("", message);
        List<JobConnectionLinkModel> connections = new();
        Assert.True(new UserAutomationWorkflowReadWrite().ReadConnections(id, ref connections));
        // For the Process step, the connections view names Start as the task before it and End as
        // the task after it.
        Assert.Equal((tasks[0].TaskId, tasks[2].TaskId), connections.Where(c => c.TaskType == "Process").Select(c => (c.BeforeTaskId, c.AfterTaskId)).Single());
        List<UserAutomationConnectModel> links = Children(id).Item2;
        // links[1] is the Process to End connector. Removing it must make validation fail.
        Assert.True(new UserAutomationConnectReadWrite().DeleteConnect(id, links[1].ConnectId, out _));
        Assert.False(new JobValidations().Check(id, out message));
        Assert.Contains("the connections are broken", message);
    }

    [Fact]
    public void RestoreFromABackupPutsTheJobBackUnderItsIds()
    {
        int id = Workflow("Restored", out List<UserAutomationTaskModel> tasks);
        // Contact id 1 is used without being created here.
        List<UserAutomationNotifyModel> notify = new() { new() { WorkflowId = id, TaskId = tasks[1].TaskId, ContactId = 1 } };
        Assert.True(new UserAutomationNotifyReadWrite().Insert(ref notify, out _));
        var (taskList, links, notifyList) = Children(id);
        // A GUID file name in the temp folder keeps each backup file separate.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        // Two tasks' report rows, their ids out of list order.
        List<UserAutomationReportModel> reports = new() { new() { WorkflowId = id, TaskId = tasks[2].TaskId, ReportId = 1, ReportFile = "end.csv" },
            new() { WorkflowId = id, TaskId = tasks[1].TaskId, ReportId = 0, ReportFile = "step.csv" } };
        // The backup holds the workflow as it was saved, plus the two hand-made report rows.
        File.WriteAllText(file, JsonConvert.SerializeObject(new UserAutomationImportExport { Workflow = Read(id), TaskList = taskList, ConnectList = links, ReportList = reports, NotifyList = notifyList }));
        // The job is then renamed and loses its End step.
        UserAutomationWorkflowModel changed = Read(id);
        changed.WorkflowName = "Changed";
        Assert.True(new UserAutomationWorkflowReadWrite().Update(changed, out _));
        // The End task and its connectors are removed, so the restore has to recreate rows under
        // their old ids.
        Assert.True(new UserAutomationTaskReadWrite().Delete(tasks[2], out _) && new UserAutomationConnectReadWrite().DeleteTask(id, tasks[2].TaskId, out _));

        // The designer's Restore (homewindow.cs), from the file as UserAutomationRestore.Read parses it.
        UserAutomationImportExport wip = JsonConvert.DeserializeObject<UserAutomationImportExport>(File.ReadAllText(file));
        // The file is parsed twice, so the copy written as "WIP" and the target are separate
        // objects.
        UserAutomationImportExport target = JsonConvert.DeserializeObject<UserAutomationImportExport>(File.ReadAllText(file));
        File.Delete(file);
        UserAutomationRestore restore = new();
        Assert.True(restore.Insert(ref wip, "WIP", out int wipId, out _));
        Assert.True(restore.Update(wip, "WIP", target, out string message));
        Assert.Equal("The job workflow is restored", message);
        // Delete of the WIP copy returns 0 once the restore has succeeded.
        Assert.Equal(0, restore.Delete(wipId));

        // The name "Changed" reverts to "Restored", and the build-failed flag is cleared.
        Assert.Equal(("Restored", false), (Read(id).WorkflowName, Read(id).BuildFailedInd));
        var (restoredTasks, restoredLinks, restoredNotify) = Children(id);
        // Task and connector ids match the backup, not newly issued ids.
        Assert.Equal(taskList.Select(t => (t.TaskId, t.TaskType)), restoredTasks.Select(t => (t.TaskId, t.TaskType)));
        Assert.Equal(links.Select(c => (c.ConnectId, c.TaskId, c.NextTaskId)), restoredLinks.Select(c => (c.ConnectId, c.TaskId, c.NextTaskId)));
        Assert.Equal((notify[0].NotifyId, tasks[1].TaskId), restoredNotify.Select(n => (n.NotifyId, n.TaskId)).Single());
        List<UserAutomationReportModel> restoredReports = new();
        Assert.True(new UserAutomationReportReadWrite().Read(id, ref restoredReports));
        // Report files are sorted before comparing, because their ReportIds were out of list order
        // in the backup.
        Assert.Equal(new[] { "end.csv", "step.csv" }, restoredReports.Select(r => r.ReportFile).OrderBy(f => f));
    }

    [Fact]
    public void FailedStatementsReturnFalseLogAndLeaveNothingBehind()
    {
        int id = Workflow("Rolled back", out _), taskId = -1;
        // The task row goes in, then its report file row fails: the transaction is rolled back.
        UserAutomationTaskModel report = new() { WorkflowId = id, TaskType = "Report", TaskName = "Report", TaskShortName = "Report", ReportFiles = new List<string> { null } };
        Assert.False(new UserAutomationTaskReadWrite().Insert(report, ref taskId, out string message));
        // The id passed by ref stays -1 when the insert fails.
        Assert.Equal(("The step insert failed", -1), (message, taskId));
        List<UserAutomationTaskModel> read = new();
        // Reading by the model's TaskId returns nothing, so no task row was left behind.
        Assert.True(new UserAutomationTaskReadWrite().ReadTasks(id, report.TaskId, ref read));
        Assert.Empty(read);

        // A statement against a database without the table returns false and writes the log.
        string log = Path.Combine(MMLibM.Constants.applicationPath, "Logs", MMLibM.LogMessage.logName + DateTime.Now.ToString("-yyyyMMdd") + ".log");
        // The existing lines are counted, so only lines written by this call are searched.
        int logged = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
        List<SysPendingSummaryModel> summary = new();
        // The MMMain database lacks the pending table, so the statement fails there. finally
        // switches back to the automation database.
        BeldaTec.Constants.automationConnectionString = db.ConnectionString("MMMain");
        try { Assert.False(new SysPendingReadWrite().Summary(ref summary)); }
        finally { BeldaTec.Constants.automationConnectionString = db.ConnectionString("automation"); }
        Assert.Contains(File.ReadAllLines(log).Skip(logged), line => line.Contains("SysPendingReadWrite: "));
    }
}
