/*
 * Round-trips automation designer data through the database and checks what comes back. NewJob
 * saves a workflow whose Start task links to a Mail task carrying a report file and a notify
 * contact. AssertCopy reads a copied workflow back and checks that the copy has the same tasks,
 * link, report and contact under new task ids. The remaining tests cover application records, task
 * comparison, the wizard page driver, and the music web service served from a temporary folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BeldaTec;
using BeldaTecExt;
using MelleVan;
using MMLibD;
using MMLibM;
using Newtonsoft.Json;
using Xunit;

namespace Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests and the others in the
/// db collection do not write the shared database at the same time.
/// </summary>
[Collection("db")]
public class DesignerTests
{
    /// <summary>
    /// Each Insert fills its ref id, which starts at -1. The workflow id and both task ids are
    /// returned so AssertCopy can tell the originals from the copies.
    /// </summary>
    private static (int wf, int t1, int t2) NewJob()
    {
        int wf = -1, t1 = -1, t2 = -1, c = -1;
        Assert.True(new UserAutomationWorkflowReadWrite().Insert(new UserAutomationWorkflowModel { WorkflowName = "Nightly", TriggerBy = "manual", DraftInd = false }, ref wf, out _));
        Assert.True(new UserAutomationTaskReadWrite().Insert(new UserAutomationTaskModel { WorkflowId = wf, TaskName = "Start", TaskShortName = "Start", TaskType = "Start" }, ref t1, out _));
        Assert.True(new UserAutomationTaskReadWrite().Insert(new UserAutomationTaskModel { WorkflowId = wf, TaskName = "Mail", TaskShortName = "Mail", TaskType = "Report", ReportFiles = { "a.csv" } }, ref t2, out _));
        Assert.True(new UserAutomationConnectReadWrite().Insert(new UserAutomationConnectModel { WorkflowId = wf, TaskId = t1, NextTaskId = t2 }, ref c, out _));
        List<UserAutomationNotifyModel> notify = new List<UserAutomationNotifyModel> { new() { WorkflowId = wf, TaskId = t2, ContactId = 5 } };
        Assert.True(new UserAutomationNotifyReadWrite().Insert(ref notify, out _));
        return (wf, t1, t2);
    }

    private static void AssertCopy((int wf, int t1, int t2) job, int copy, string name)
    {
        List<UserAutomationWorkflowModel> w = new(); List<UserAutomationTaskModel> t = new();
        List<UserAutomationConnectModel> c = new(); List<UserAutomationReportModel> r = new(); List<UserAutomationNotifyModel> n = new();
        Assert.NotEqual(job.wf, copy);
        Assert.True(new UserAutomationWorkflowReadWrite().Read(copy, false, false, false, ref w));
        Assert.Equal(name, w.Single().WorkflowName);
        Assert.True(new UserAutomationTaskReadWrite().ReadTasks(copy, -1, ref t));
        // Because Start must come before Mail here, the later lines can treat t[0] as the copied
        // Start task and t[1] as the copied Mail task.
        Assert.Equal(new[] { "Start", "Mail" }, t.Select(x => x.TaskName));
        // A copy must get new task rows, so neither original task id may appear among its tasks.
        Assert.DoesNotContain(t, x => x.TaskId == job.t1 || x.TaskId == job.t2);
        Assert.True(new UserAutomationConnectReadWrite().Read(copy, ref c));
        Assert.Equal((t[0].TaskId, t[1].TaskId), (c.Single().TaskId, c[0].NextTaskId));
        Assert.True(new UserAutomationReportReadWrite().Read(copy, ref r));
        Assert.Equal(("a.csv", t[1].TaskId), (r.Single().ReportFile, r[0].TaskId));
        Assert.True(new UserAutomationNotifyReadWrite().Read(copy, ref n));
        Assert.Equal((5, t[1].TaskId), (n.Single().ContactId, n[0].TaskId));
    }

    [Fact]
    public void ExportedFileImportsAsANewWorkflowAndCloneCopiesIt()
    {
        var job = NewJob();
        Assert.True(new UserAutomationExport().Extract(job.wf, out string file, out UserAutomationImportExport extract, out _));
        UserAutomationImportExport read = JsonConvert.DeserializeObject<UserAutomationImportExport>(File.ReadAllText(file));
        // The file is removed before importing. The first copy is therefore built only from the
        // JSON read back, and the second from the in-memory extract.
        File.Delete(file);
        // The label given to Insert is appended to the name in brackets, so Nightly becomes
        // Nightly [COPY].
        Assert.True(new UserAutomationImport().Insert(read, "COPY", out int copy, out _));
        AssertCopy(job, copy, "Nightly [COPY]");
        Assert.True(new UserAutomationImport().Insert(extract, "CLONE", out int clone, out _));
        AssertCopy(job, clone, "Nightly [CLONE]");
    }

    [Fact]
    public void ApplicationsAreAddedEditedListedAndReadByExternalApplication()
    {
        UserAutomationApp apps = new UserAutomationApp(); List<UserAutomationAppModel> list = new();
        Assert.True(apps.Insert(new UserAutomationAppModel { AutomationAppName = "Zip Tool", ShortName = "Zip", CommandExec = "zip.exe", Description = "packs" }, out _));
        // The lowercase filter zip must match exactly one row, the Zip Tool just added.
        Assert.True(apps.Read(-1, ref list, "zip"));
        UserAutomationAppModel zip = Assert.Single(list);
        zip.Description = "packs files";
        Assert.True(apps.Update(zip, out string message));
        Assert.True(apps.Read(zip.AutomationAppId, ref list, ""));
        Assert.Equal("packs files", Assert.Single(list).Description);
        // The five external applications, with Idle Bird first, are rows already in the database;
        // this test does not add them.
        Assert.True(apps.ReadExternal(2, ref list, ""));
        Assert.Equal(5, list.Count);
        Assert.Equal(("Idle Bird", "MMIdleBird.exe", 2), (list[0].AutomationAppName, list[0].CommandExec, list[0].ExternalAppId));
        // No application has id 999, so the update must report failure.
        Assert.False(apps.Update(new UserAutomationAppModel { AutomationAppId = 999 }, out message));
    }

    [Fact]
    public void CompareTellsAChangedField()
    {
        UserAutomationTaskModel task = new UserAutomationTaskModel { TaskName = "Run", ReportFiles = { "a.csv" } };
        UserAutomationTaskModel same = (UserAutomationTaskModel)task.Clone();
        Assert.True(EditCompareTasks.Compare(task, same));
        same.CommandParameters = "-x";
        Assert.False(EditCompareTasks.Compare(task, same));
        UserAutomationTaskModel files = (UserAutomationTaskModel)task.Clone();
        // A new list is assigned instead of the cloned one being edited, so the check does not
        // depend on whether Clone copies ReportFiles.
        files.ReportFiles = new List<string> { "b.csv" };
        Assert.False(EditCompareTasks.Compare(task, files));
    }

    [Fact]
    public void WizardStepsThroughItsPagesAndOffEitherEndToTheParent()
    {
        WizardDriver driver = new WizardDriver();
        // Without the first-run pages the wizard has 8 pages. Moving back from the first page
        // gives an empty name, which means leaving the wizard for the parent.
        driver.BuildPages(false);
        Assert.Equal(8, driver.wizardCount);
        Assert.Equal("Wizard11EmailSender", driver.Move(1));
        Assert.Equal("Wizard01Start", driver.Move(-1));
        Assert.Equal("", driver.Move(-1));
        driver.BuildPages(true);
        Assert.Equal(new[] { "Wizard01Start", "Wizard02Splash", "Wizard03License" }, driver.wizardPages.GetRange(0, 3));
        // wizardCount - 1 forward moves take the driver from the first page to the last,
        // Wizard99End. One more move leaves the wizard.
        for (int i = 1; i < driver.wizardCount; i++) driver.Move(1);
        Assert.Equal("Wizard99End", driver.wizardPages[driver.wizardCurrent]);
        Assert.Equal("", driver.Move(1));
    }

    [Fact]
    public void MusicServiceListsPlaylistsAndSongsAndFailsWhenDown()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "Jazz"));
        File.WriteAllText(Path.Combine(folder, "Jazz", "Blue Train.mp3"), "");
        // Starting and stopping a listener on port 0 yields a free port number for the music
        // server to take.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0); probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
        HttpListener server = MusicService.MusicServer.Start(port, folder);
        // WebCall reads the service address from this static field, so setting it points the calls
        // at the local server.
        MMLibM.Variables.musicServiceUrl = "http://127.0.0.1:" + port + "/";
        WebServiceMusicReturnModel pack = new WebServiceMusicReturnModel();
        // Playlists is expected to report the subfolder name Jazz as its keyword. Songs is
        // expected to report the file name without its .mp3 extension.
        Assert.True(new WebCall().MusicService("Playlists", ref pack));
        Assert.Equal("Jazz", Assert.Single(pack.MusicList).MusicKeyword);
        Assert.True(new WebCall().MusicService("Songs", ref pack));
        Assert.Equal("Blue Train", Assert.Single(pack.MusicList).MusicName);
        // Once the server is closed, the same call must return false.
        server.Close();
        Assert.False(new WebCall().MusicService("Songs", ref pack));
    }
}
