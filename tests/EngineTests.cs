using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeldaTec;
using MMLibL;
using MMLibM;
using Xunit;

namespace Tests;

/// <summary>
/// The launcher's job runner (004 MMAutoLauncher): jobs saved as the designers save them, run by a
/// SubmissionEngine driven as the launcher's two timers drive it, mailing to a local SMTP receiver.
/// </summary>
[Collection("db")]
public sealed class EngineTests : IDisposable
{
    private readonly SmtpReceiver smtp = new SmtpReceiver();
    private readonly string folder = Directory.CreateTempSubdirectory("engine").FullName;
    private readonly int ann, bob;
    // The launcher's start file directory, one per test so that test runs sharing the folder keep apart.
    private readonly string startDir = "engine-" + Guid.NewGuid().ToString("N");

    public EngineTests(SqlServerFixture db)
    {
        string start = Path.Combine(MMLibM.Constants.applicationPath, startDir, "start.json");
        Directory.CreateDirectory(Path.GetDirectoryName(start));
        File.WriteAllText(start, "{CompanyId:1,UserId:3,Databases:[" +
            $"{{Keyword:'automation',AccessMethod:'sqlserver',ConnectionString:'{db.ConnectionString("automation")}'}}," +
            $"{{Keyword:'main',AccessMethod:'sqlserver',DatabaseName:'MMMain',ConnectionString:'{db.ConnectionString("MMMain")}'}}]}}");
        Start();
        // Setup Options (ToolsSetup.Save): the changed preference rows are written, then applied.
        UserPreferencesReadWrite preferences = new UserPreferencesReadWrite();
        List<PreferencesModel> all = new List<PreferencesModel>(), changed = new List<PreferencesModel>();
        Assert.True(preferences.ReadAll(ref all, out _, -1, -1));
        foreach ((string keyword, string value) in new[] { ("SenderSMTPHost", "127.0.0.1"), ("SenderSMTPPort", smtp.Port.ToString()),
            ("SenderEnableSSL", "False"), ("SenderEmailAddress", "launcher@example.com") })
        {
            PreferencesModel row = (PreferencesModel)all.Find(p => p.Keyword == keyword).Clone();
            row.Value = value;
            row.ApplicationId = MMLibW.Variables.applicationId;
            changed.Add(row);
        }
        Assert.True(preferences.Write(changed, out _));
        new PreferencesStartup().Update(changed);
        ann = Contact("(555) 123-4567", 2, "ann@example.com");
        bob = Contact("", -1, "bob@example.com");
    }

    public void Dispose()
    {
        smtp.Dispose();
        foreach (string dir in new[] { folder, Path.Combine(MMLibM.Constants.applicationPath, startDir) })
            try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    private void Start() =>
        Assert.True(new StartupApplicationMainDriver().LetsGo(null, startDir, "MMAutoLauncher", 1, 1, false, MMLibM.Constants.logFileCountLimit, 0).ReturnStatus);

    // The launcher's HomeWindow constructor.
    private SubmissionEngine Launch()
    {
        Start();
        BeldaTec.Constants.automationConnectionString = DBFunctions.GetConnectionString("automation", "");
        new PreferencesStartup().Update(MMLibM.Preferences.preferencesList);
        return new SubmissionEngine();
    }

    private static int Contact(string phone, int carrier, string email)
    {
        UserAutomationContactModel contact = new UserAutomationContactModel { ContactName = email, MobilePhone = phone, MobileCarrierId = carrier, EmailAddress = email };
        Assert.True(new UserAutomationContactReadWrite().Insert(contact, out _));
        return contact.ContactId;
    }

    private static UserAutomationTaskModel Step(string type, Action<UserAutomationTaskModel> set = null)
    {
        UserAutomationTaskModel step = new UserAutomationTaskModel { TaskType = type, TaskName = type, TaskShortName = type, UseDefaultContactsInd = false };
        set?.Invoke(step);
        return step;
    }

    // Saves a job as the designers do (workflow, steps, links, contacts), then their Finish:
    // pending runs generated and the draft flag cleared. links and notify name steps by index.
    private static int SaveJob(UserAutomationWorkflowModel job, UserAutomationTaskModel[] steps, (int From, int To)[] links, params (int Step, int Contact)[] notify)
    {
        int id = -1, taskId = -1, connectId = -1;
        job.ViaLauncherInd = true;
        Assert.True(new UserAutomationWorkflowReadWrite().Insert(job, ref id, out _));
        foreach (UserAutomationTaskModel step in steps)
        {
            step.WorkflowId = id;
            Assert.True(new UserAutomationTaskReadWrite().Insert(step, ref taskId, out _));
        }
        foreach ((int from, int to) in links)
            Assert.True(new UserAutomationConnectReadWrite().Insert(new UserAutomationConnectModel { WorkflowId = id, TaskId = steps[from].TaskId, NextTaskId = steps[to].TaskId }, ref connectId, out _));
        List<UserAutomationNotifyModel> rows = notify.Select(n => new UserAutomationNotifyModel { WorkflowId = id, TaskId = steps[n.Step].TaskId, ContactId = n.Contact }).ToList();
        Assert.True(new UserAutomationNotifyReadWrite().Insert(ref rows, out _));
        List<UserAutomationWorkflowModel> saved = new List<UserAutomationWorkflowModel>();
        Assert.True(new UserAutomationWorkflowReadWrite().Read(id, false, false, false, ref saved));
        Assert.True(new SysPendingReadWrite().Delete(id, -1, out _));
        Assert.True(new JobPending().Generate(saved[0], out _));
        Assert.True(new UserAutomationWorkflowReadWrite().Draft(id, false));
        return id;
    }

    // FrequencyId 1 is onetime, whose run is due at once; 4 is daily.
    private static UserAutomationWorkflowModel Scheduled(int frequencyId, DateTime runDateTime) =>
        new UserAutomationWorkflowModel { WorkflowName = "Job", TriggerBy = "schedule", FrequencyId = frequencyId, RunDateTime = runDateTime };

    // Start (contact bob) -> Process /bin/sh exiting with exitCode -> Decision: EQ 3 -> Notify (ann,
    // text and e-mail) -> Report (bob, the file attached) -> End; Other -> Fail.
    private int BranchingJob(int exitCode, string report) => SaveJob(Scheduled(1, DateTime.UtcNow), new[] {
            Step("Start", s => s.NotifyByEmailInd = true),
            Step("Process", s => { s.CommandExec = "/bin/sh"; s.CommandParameters = "-c \"exit " + exitCode + "\""; }),
            Step("Decision"),
            Step("Value", s => { s.ValueSeq = 1; s.Criteria = "EQ"; s.ExitCode = 3; }),
            Step("Value", s => { s.ValueSeq = 0; s.Criteria = "Other"; }),
            Step("Notify", s => { s.NotifyByTextInd = s.NotifyByEmailInd = true; s.MessageSubject = "Job done"; s.MessageBody = "Exit three"; }),
            Step("Report", s => { s.MessageSubject = "Job report"; s.ReportFiles = new List<string> { report }; }),
            Step("End"), Step("Fail") },
        new[] { (0, 1), (1, 2), (2, 3), (2, 4), (3, 5), (5, 6), (6, 7), (4, 8) }, (0, bob), (5, ann), (6, bob));

    private SysAutomationJobReportModel Run(SubmissionEngine engine, int workflowId, int mails) => Assert.Single(Runs(engine, workflowId, mails, 1));

    // Calls the engine as the launcher's polling and 200 ms clock timers do, until the runs of
    // workflowId have ended or failed and the mails expected have come in.
    private List<SysAutomationJobReportModel> Runs(SubmissionEngine engine, int workflowId, int mails, int runs)
    {
        List<SysAutomationJobReportModel> log = new List<SysAutomationJobReportModel>();
        for (DateTime end = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < end; Thread.Sleep(200))
        {
            engine.DispatcherDriver(out _);
            engine.ClockTimerDriver(out _);
            Assert.True(new SysAutomationJobLog().Read(0, 0, MMLibD.Constants.emptyDate, MMLibD.Constants.ultimateDate, ref log, -1, workflowId));
            if (log.Count == runs && log.All(j => j.Status != "Submitted") && smtp.Count >= mails)
                break;
        }
        return log;
    }

    private static List<SysAutomationStepReportModel> Steps(SysAutomationJobReportModel job)
    {
        List<SysAutomationStepReportModel> steps = new List<SysAutomationStepReportModel>();
        Assert.True(new SysAutomationStepLog().ReadSteps(job.AutomationJobLogId, ref steps));
        return steps.Where(s => s.TaskId >= 0).ToList();
    }

    [Fact]
    public void SetupTestMailIsDeliveredOrReportsItsFailure()
    {
        // Setup Options' Test button (ToolsSetup) sends with the typed settings and shows the error.
        SendEmail mail = new SendEmail();
        Assert.True(mail.SendTestMail("carl@example.com", "Email Test", "Testing", "127.0.0.1", smtp.Port, 5, false, false,
            "setup@example.com", "", out string error), error);
        Assert.Contains("Subject: Email Test", smtp.Subjects("carl@example.com"));
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        Assert.False(mail.SendTestMail("carl@example.com", "Email Test", "Testing", "127.0.0.1", port, 5, false, false,
            "setup@example.com", "", out error));
        Assert.NotEqual("", error);
    }

    [Fact]
    public void ScheduledJobRunsItsProgramBranchesOnTheExitCodeAndMails()
    {
        string report = Path.Combine(folder, "report1.csv");
        File.WriteAllText(report, "a,b");
        int workflowId = BranchingJob(3, report);
        SysAutomationJobReportModel job = Run(Launch(), workflowId, 3);

        Assert.Equal("Ended", job.Status);
        List<SysAutomationStepReportModel> steps = Steps(job);
        Assert.Equal(new[] { "Start", "Process", "Decision", "Notify", "Report", "End" }, steps.Select(s => s.TaskType));
        Assert.True(steps[1].HasExitedInd);
        Assert.Equal(new uint[] { 3, 3 }, new[] { steps[1].ExitCode, steps[2].ExitCode });
        Assert.Contains("Exit three", smtp.To("5551234567@tmomail.net"));
        Assert.Contains("Subject: Job done", smtp.To("ann@example.com"));
        Assert.Matches("Subject: Job report(.|\n)*report1.csv", smtp.To("bob@example.com"));
    }

    [Fact]
    public void StepRoutedToFailFailsTheJobAndMailsTheStartContacts()
    {
        int workflowId = BranchingJob(4, "");
        SysAutomationJobReportModel job = Run(Launch(), workflowId, 1);

        Assert.Equal("Failed", job.Status);
        Assert.Equal(new[] { "Start", "Process", "Decision", "Fail" }, Steps(job).Select(s => s.TaskType));
        Assert.Contains("Subject: Failed Job Terminated", smtp.To("bob@example.com"));
        Assert.Equal("", smtp.To("ann@example.com"));
    }

    [Fact]
    public void ArrivingFileStartsItsJobAndIsDeletedOrArchived()
    {
        int[] jobs = new int[2];
        string[] files = new string[2];
        string archive = Directory.CreateDirectory(Path.Combine(folder, "archive")).FullName;
        for (int i = 0; i < 2; i++)
        {
            string trigger = Directory.CreateDirectory(Path.Combine(folder, "in" + i)).FullName;
            files[i] = Path.Combine(trigger, "data" + i + ".trg");
            jobs[i] = SaveJob(new UserAutomationWorkflowModel { WorkflowName = "File", TriggerBy = "file", TriggerFolder = trigger, TriggerFile = "*.trg",
                TriggerFileDeleteInd = i == 0, TriggerArchive = archive }, new[] { Step("Start"), Step("End") }, new[] { (0, 1) });
        }
        SubmissionEngine engine = Launch();
        Array.ForEach(files, f => File.WriteAllText(f, ""));

        Assert.All(jobs, j => Assert.Equal("Ended", Run(engine, j, 0).Status));
        Assert.All(files, f => Assert.False(File.Exists(f)));
        // The engine joins the archive folder and the file name with a backslash (Windows).
        Assert.True(File.Exists(archive + "\\data1.trg"));
    }

    [Fact]
    public void OverrunProcessIsWarnedThenKilledAndMailed()
    {
        UserAutomationWorkflowModel job = Scheduled(1, DateTime.UtcNow);
        job.OverrunWarningAfter = TimeSpan.FromSeconds(1);
        job.OverrunTerminateAfter = TimeSpan.FromSeconds(2);
        int workflowId = SaveJob(job, new[] { Step("Start", s => s.NotifyByEmailInd = true),
            Step("Process", s => { s.CommandExec = "/bin/sleep"; s.CommandParameters = "30"; }), Step("End") },
            new[] { (0, 1), (1, 2) }, (0, bob));

        SysAutomationJobReportModel run = Run(Launch(), workflowId, 2);

        Assert.Equal("Failed", run.Status);
        SysAutomationStepReportModel process = Steps(run)[1];
        Assert.True(process.HasExitedInd);
        Assert.Equal("Overrun Job Terminated", process.Message);
        Assert.Matches("Overrun Job Warning(.|\n)*Overrun Job Terminated", string.Join("\n", smtp.Subjects("bob@example.com")));
    }

    [Fact]
    public void ConcurrentRunsOfOneJobEndWithTheirOwnTimes()
    {
        UserAutomationWorkflowModel job = Scheduled(1, DateTime.UtcNow);
        job.ConcurrentRunInd = true;
        // The run that makes the folder takes 3 s; the other finds it made and ends at once.
        string mark = Path.Combine(folder, "first");
        int workflowId = SaveJob(job, new[] { Step("Start"),
            Step("Process", s => { s.CommandExec = "/bin/sh"; s.CommandParameters = $"-c \"mkdir {mark} 2>/dev/null && sleep 3; exit 0\""; }), Step("End") },
            new[] { (0, 1), (1, 2) });
        Assert.True(new SysPendingReadWrite().Insert(workflowId, new List<DateTime> { DateTime.UtcNow.AddSeconds(-1) }, out _));

        List<SysAutomationJobReportModel> runs = Runs(Launch(), workflowId, 0, 2);

        Assert.Equal(new[] { "Ended", "Ended" }, runs.Select(r => r.Status));
        Assert.Equal(new[] { false, true }, runs.Select(r => r.EndTime - r.StartTime >= TimeSpan.FromSeconds(3)).OrderBy(b => b));
    }

    [Fact]
    public void ExtendPendingTopsUpTheScheduledRuns()
    {
        DateTime first = DateTime.UtcNow.Date.AddDays(-2).AddHours(9);
        int workflowId = SaveJob(Scheduled(4, first), new[] { Step("Start"), Step("End") }, new[] { (0, 1) });
        List<SysAutomationPendingModel> pending = new List<SysAutomationPendingModel>();
        Assert.True(new SysPendingReadWrite().Read(workflowId, true, false, ref pending));
        foreach (SysAutomationPendingModel run in pending.Skip(2))
            Assert.True(new SysPendingReadWrite().Delete(workflowId, run.PendingId, out _));

        Launch();

        pending.Clear();
        Assert.True(new SysPendingReadWrite().Read(workflowId, true, false, ref pending));
        List<DateTime> runs = pending.Select(p => p.RunDateTime).ToList();
        Assert.True(runs.Count >= BeldaTec.Preferences.pendingMinimumCount && runs.Max() >= DateTime.UtcNow.AddDays(15));
        Assert.Equal(runs.Count, runs.Distinct().Count());
        Assert.All(runs, r => Assert.Equal(first.TimeOfDay, r.TimeOfDay));
    }
}

/// <summary>
/// A minimal SMTP server on a free loopback port (220/250/354/221) that keeps what it receives.
/// </summary>
public sealed class SmtpReceiver : IDisposable
{
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly List<(string To, string Data)> mails = new List<(string, string)>();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public SmtpReceiver()
    {
        listener.Start();
        Task.Run(async () => { try { while (true) _ = Serve(await listener.AcceptTcpClientAsync()); } catch (SocketException) { } catch (ObjectDisposedException) { } });
    }

    public int Count { get { lock (mails) return mails.Count; } }
    public string To(string address) { lock (mails) return string.Concat(mails.Where(m => m.To.Contains(address)).Select(m => m.Data)); }
    public IEnumerable<string> Subjects(string address) => To(address).Split("\r\n").Where(l => l.StartsWith("Subject: "));

    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            string to = "";
            await writer.WriteLineAsync("220 ready");
            for (string line; (line = await reader.ReadLineAsync()) != null; await writer.WriteLineAsync("250 ok"))
            {
                string command = line.Length < 4 ? line : line[..4].ToUpperInvariant();
                if (command == "RCPT")
                    to += line[(line.IndexOf('<') + 1)..line.IndexOf('>')] + ";";
                if (command == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    return;
                }
                if (command != "DATA")
                    continue;
                await writer.WriteLineAsync("354 go on");
                StringBuilder data = new StringBuilder();
                for (string text; (text = await reader.ReadLineAsync()) != null && text != ".";)
                    data.Append(text).Append("\r\n");
                lock (mails) mails.Add((to, data.ToString()));
                to = "";
            }
        }
    }

    public void Dispose() => listener.Stop();
}
