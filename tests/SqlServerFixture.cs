using System;
using System.Data.SqlClient;
using System.IO;
using SqlServerStandIn;
using Xunit;

namespace Tests;

/// <summary>
/// Starts the SQL Server stand-in on a free loopback port with a fresh data folder, and points the
/// automation and main connection strings at it.
/// </summary>
public sealed class SqlServerFixture : IDisposable
{
    public StandInServer Server { get; }
    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));

    public SqlServerFixture()
    {
        Server = StandInServer.Start(DataFolder, StandInServer.FindScripts(AppContext.BaseDirectory));
        BeldaTec.Constants.automationConnectionString = ConnectionString("automation");
        MMLibM.Variables.mainConnectionString = ConnectionString("MMMain");
        MMLibM.Variables.databases.Add(new MMLibD.DatabaseModel { Keyword = "automation", AccessMethod = "sqlserver", ConnectionString = ConnectionString("automation") });
        MMLibM.Variables.companyId = 1;
    }

    public string ConnectionString(string database) =>
        $"Data Source=127.0.0.1,{Server.Port};Initial Catalog={database};User ID=sa;Password=x;Encrypt=False;Connect Timeout=30";

    public void Dispose()
    {
        // Pooled connections are closed before the server stops, so no client still holds one.
        SqlConnection.ClearAllPools();
        Server.Dispose();
        // An IOException while deleting is swallowed, so teardown still finishes.
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}

[CollectionDefinition("db")]
public sealed class DbCollection : ICollectionFixture<SqlServerFixture> { }
