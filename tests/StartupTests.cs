using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using MMLibD;
using MMLibL;
using MMLibM;
using Xunit;

namespace Tests;

[Collection("db")]
public class StartupTests
{
    private readonly SqlServerFixture db;
    public StartupTests(SqlServerFixture db) { this.db = db; }

    // The start file of a directory in the program's folder, as the programs name "rentetor".
    private static string StartDir(string text)
    {
        string file = Path.Combine(MMLibM.Constants.applicationPath, "startup-test", "start.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.Delete(file);
        if (text != null) File.WriteAllText(file, text);
        return "startup-test";
    }

    private StartupAppReturn GoodStart(int logFileCountLimit = 0) =>
        new StartupApplicationMainDriver().LetsGo(null, StartDir(
            "{CompanyId:1,UserId:7,Databases:[" +
            $"{{Keyword:'automation',AccessMethod:'sqlserver',DatabasePurpose:'dev',ConnectionString:'{db.ConnectionString("automation")}'}}," +
            $"{{Keyword:'main',AccessMethod:'sqlserver',DatabaseName:'MMMain',ConnectionString:'{db.ConnectionString("MMMain")}'}}]}}"),
            "MelleVan", 1, 1, false, logFileCountLimit, 0);

    [Fact]
    public void LetsGoFillsVariablesFromTheStartFile()
    {
        string logs = Path.Combine(MMLibM.Constants.applicationPath, "Logs");
        Directory.CreateDirectory(logs);
        string oldLog = Path.Combine(logs, LogMessage.logName + "-20000101.log");
        File.WriteAllText(oldLog, "");
        File.WriteAllText(Path.Combine(logs, LogMessage.logName + "-20000102.log"), "");

        StartupAppReturn r = GoodStart(1);

        Assert.True(r.ReturnStatus, r.FailedMessage);
        Assert.False(File.Exists(oldLog));
        Assert.Equal(7, MMLibM.Variables.userId);
        Assert.Equal(db.ConnectionString("automation"), DBFunctions.GetConnectionString("automation", ""));
        Assert.Equal(db.ConnectionString("MMMain"), MMLibM.Variables.mainConnectionString);
        Assert.Equal("MMMain", MMLibM.Variables.mainDatabaseName);
        Assert.Equal(4, MMLibW.Variables.executableId);
        Assert.Equal("RenteTor: Jobs Designer", MMLibW.Variables.executableName);
        Assert.Contains(MMLibM.Preferences.preferencesList, p => p.Keyword == "LauncherPollingSeconds");
    }

    [Theory]
    [InlineData(null, "(start file)")]
    [InlineData("{CompanyId:1,", "(start file)")]
    [InlineData("{CompanyId:1,UserId:1,Databases:[{Keyword:'automation',AccessMethod:'sqlserver',ConnectionString:'x'}]}", "(databases)")]
    [InlineData("{CompanyId:1,UserId:1,Databases:[{Keyword:'main',AccessMethod:'odbc',ConnectionString:'x'}]}", "(databases)")]
    [InlineData("{CompanyId:1,UserId:1,Databases:[{Keyword:'main',AccessMethod:'sqlserver',ConnectionString:'Data Source=127.0.0.1,1;Connect Timeout=2'}," +
        "{Keyword:'automation',AccessMethod:'sqlserver',ConnectionString:'x'}]}", "(main database)")]
    public void LetsGoFailsWithTheLocation(string text, string location)
    {
        StartupAppReturn r = new StartupApplicationServiceDriver().LetsGo(StartDir(text), "RenteTor", 1, 1);
        Assert.False(r.ReturnStatus);
        Assert.Equal(location, r.FailedLocation);
        Assert.NotEqual("", r.FailedMessage);
    }

    [Fact]
    public void SavedPreferencesReachBeldaTecPreferences()
    {
        Assert.True(GoodStart().ReturnStatus);
        UserPreferencesReadWrite readWrite = new UserPreferencesReadWrite();
        List<PreferencesModel> all = new List<PreferencesModel>();
        Assert.True(readWrite.ReadAll(ref all, out _, -1, -1));
        PreferencesModel sender = (PreferencesModel)all.Find(p => p.Keyword == "SenderEmailAddress").Clone();
        sender.Value = "jobs@example.com";
        Assert.True(readWrite.Write(new List<PreferencesModel> { sender }, out _));

        Assert.True(readWrite.ReadPreference(out PreferencesModel read, out _, "SenderEmailAddress", MMLibW.Variables.applicationId, MMLibW.Variables.executableId));
        Assert.Equal("jobs@example.com", read.Value);
        Assert.True(readWrite.ReadAll(ref all, out _, MMLibW.Variables.applicationId, MMLibW.Variables.executableId));
        new BeldaTec.PreferencesStartup().Update(all);
        Assert.Equal("jobs@example.com", BeldaTec.Preferences.senderEmail);
    }

    [Fact]
    public void SoundsAndApplicationsAreRead()
    {
        Assert.True(GoodStart().ReturnStatus);
        List<RefSoundModel> sounds = new List<RefSoundModel> { new RefSoundModel() };
        new SoundDBFunctions().Read(ref sounds);
        Assert.Contains(sounds, s => s.SoundKeyword == "bip");
        Assert.DoesNotContain(sounds, s => s.SoundId == -1);
        SoundSongs.Play("bip");

        Assert.True(new RefApplicationRead().GetApplicationId(DBFunctions.GetConnectionString("main", ""), "rentetor", "", out int id, out int rows));
        Assert.Equal((1, 1), (id, rows));
    }

    [Fact]
    public void SpinMineRefusesAProgramThatIsNotInstalled()
    {
        Assert.False(new SpinOffs().SpinMine("nosuchprogram", out string message, out _));
        Assert.Contains("not installed", message);
    }

    [Fact]
    public void EachProgramStartsOnAPageItsBuildHolds()
    {
        string root = Path.GetDirectoryName(SqlServerStandIn.StandInServer.FindScripts(AppContext.BaseDirectory));
        foreach (string[] program in new[] { new[] { "ZalneTor/src/Inventory", "ZalneTor" }, new[] { "SelnoTec/src", "SelnoTec" },
            new[] { "MelleVan/src/Inventory", "MelleVan" }, new[] { "MMAutoLauncher/src", "MMAutoLauncher" },
            new[] { "RenteTor/src", "RenteTor" }, new[] { "EvdeNex/src", "EvdeNex" } })
        {
            string uri = Regex.Match(File.ReadAllText(Path.Combine(root, program[0], "App.xaml")), "StartupUri=\"([^\"]*)\"").Groups[1].Value;
            Assembly built = Assembly.LoadFile(Path.Combine(root, "bin", "Debug", program[1] + ".dll"));
            using ResourceReader pages = new ResourceReader(built.GetManifestResourceStream(program[1] + ".g.resources"));
            Assert.Contains(uri.ToLowerInvariant().Replace(".xaml", ".baml"), pages.Cast<DictionaryEntry>().Select(e => "/" + e.Key));
        }
    }
}
