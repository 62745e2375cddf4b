// Stand-in for SQL Server: starts the TDS server from the command line.
// Usage: SqlServer PORT DATAFOLDER [SCRIPTSFOLDER]  (scripts default to the nearest database/ folder)
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn;

static class Program
{
    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        string data = args.Length > 1 ? args[1] : "data";
        string scripts = args.Length > 2 ? args[2] : StandInServer.FindScripts(Directory.GetCurrentDirectory());
        using var server = StandInServer.Start(data, scripts, port);
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1,{server.Port}: data {Path.GetFullPath(data)}, scripts {scripts}");
        Thread.Sleep(Timeout.Infinite);
    }
}
