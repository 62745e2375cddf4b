// Stand-in for SQL Server: a TDS 7.4 server on 127.0.0.1 that System.Data.SqlClient logs in to
// with Encrypt=False (pre-login answers "encryption not supported", so the login comes in clear).
// It takes SQL batches, sp_executesql calls and transaction requests, and answers with typed
// result sets, row counts and errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn;

public sealed class StandInServer : IDisposable
{
    readonly TcpListener listener;
    readonly List<TcpClient> clients = new();
    readonly string data, scripts;
    public int Port { get; }

    /// <summary>Starts listening on 127.0.0.1 (port 0 takes a free one); databases are made in dataFolder from scriptsFolder/NAME.sql.</summary>
    public static StandInServer Start(string dataFolder, string scriptsFolder, int port = 0) => new(dataFolder, scriptsFolder, port);

    /// <summary>The nearest database/ folder at or above the given folder.</summary>
    public static string FindScripts(string from)
    {
        for (var d = new DirectoryInfo(from); d != null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "database"))) return Path.Combine(d.FullName, "database");
        throw new DirectoryNotFoundException("database/ not found above " + from);
    }

    StandInServer(string dataFolder, string scriptsFolder, int port)
    {
        data = Directory.CreateDirectory(dataFolder).FullName;
        scripts = Path.GetFullPath(scriptsFolder);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                lock (clients) clients.Add(client);
                new Thread(() =>
                {
                    new Session(client.GetStream(), data, scripts).Run();
                    client.Close();
                    lock (clients) clients.Remove(client);
                }) { IsBackground = true }.Start();
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
    }

    public void Dispose()
    {
        listener.Stop();
        lock (clients) foreach (var c in clients) c.Close();
    }
}

/// <summary>Little-endian writer for TDS tokens.</summary>
sealed class W
{
    readonly MemoryStream m = new();
    public byte[] A => m.ToArray();
    public W B(int v) { m.WriteByte((byte)v); return this; }
    public W S(int v) { B(v).B(v >> 8); return this; }
    public W I(long v) { S((int)v).S((int)(v >> 16)); return this; }
    public W L(long v) { I(v).I(v >> 32); return this; }
    public W Bytes(byte[] b) { m.Write(b); return this; }
    public W BV(string s) => B(s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public W US(string s) => S(s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public W Token(int token, byte[] body) => B(token).S(body.Length).Bytes(body);
    public W Done(int token, int status, int cmd, long count) => B(token).S(status).S(cmd).L(count);
    public W Error(SqlError e) => Token(0xAA, new W().I(e.Number).B(1).B(e.Number == 4060 ? 11 : 16).US(e.Message).BV("").BV("").I(1).A);
}

sealed class Session(Stream s, string data, string scripts)
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Base = new(1900, 1, 1);
    Database db;
    int size = 4096;
    long tranId;
    byte packet;

    public void Run()
    {
        try
        {
            while (Read(out byte type, out byte status, out byte[] p))
            {
                // Status bit 0x08 asks for a connection reset. This stub only rolls back the open
                // transaction, while SQL Server also resets the session's other state, such as SET
                // options and temporary tables.
                if ((status & 0x08) != 0) db?.Rollback();
                switch (type)
                {
                    case 0x12: Send(new W().Bytes(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                        16, 0, 0, 0, 0, 0, 2, 0, 0 }).A); break;
                    case 0x10: if (!Login(p)) return; break;
                    case 0x01: Reply(Encoding.Unicode.GetString(p, Skip(p), p.Length - Skip(p)), new(), false); break;
                    case 0x03: Rpc(p); break;
                    case 0x0E: Transaction(p); break;
                    case 0x06: Send(new W().Done(0xFD, 0x20, 0, 0).A); break;
                }
            }
        }
        catch (Exception) { }
        finally { db?.Dispose(); }
    }

    bool Read(out byte type, out byte status, out byte[] payload)
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        type = status = 0;
        payload = null;
        do
        {
            if (!Fill(h)) return false;
            if (ms.Length == 0) { type = h[0]; status = h[1]; }
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            if (!Fill(body)) return false;
            ms.Write(body);
        } while ((h[1] & 1) == 0);
        payload = ms.ToArray();
        return true;
    }

    bool Fill(byte[] b)
    {
        for (int o = 0, n; o < b.Length; o += n)
            if ((n = s.Read(b, o, b.Length - o)) == 0) return false;
        return true;
    }

    void Send(byte[] msg)
    {
        var all = new MemoryStream();
        int chunk = size - 8, o = 0;
        do
        {
            int n = Math.Min(chunk, msg.Length - o);
            all.Write(new byte[] { 4, (byte)(o + n >= msg.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, ++packet, 0 });
            all.Write(msg, o, n);
            o += n;
        } while (o < msg.Length);
        s.Write(all.ToArray());
    }

    static int Skip(byte[] p) => BitConverter.ToInt32(p, 0);

    bool Login(byte[] p)
    {
        string Text(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        var w = new W();
        // Only the database name is read from the login record; the user name and password are
        // ignored. Any login therefore succeeds once the database opens, unlike SQL Server, which
        // checks the credentials.
        try { db = Database.Open(data, scripts, Text(68)); }
        catch (SqlError e) { Send(w.Error(e).Done(0xFD, 2, 0, 0).A); return false; }
        int asked = BitConverter.ToInt32(p, 8);
        w.Token(0xE3, new W().B(1).BV(db.Name).BV("master").A)
            .Token(0xE3, new W().B(7).B(5).Bytes(Collation).B(0).A)
            .Token(0xAD, new W().B(1).B(0x74).B(0).B(0).B(4).BV("Microsoft SQL Server").B(16).B(0).B(0).B(1).A)
            .Token(0xE3, new W().B(4).BV(asked.ToString()).BV("4096").A)
            .Done(0xFD, 0, 0, 0);
        Send(w.A);
        size = asked;
        return true;
    }

    void Reply(string sql, Dictionary<string, Param> ps, bool rpc)
    {
        var w = new W();
        var results = db.Run(sql, ps, out var err);
        for (int i = 0; i < results.Count; i++)
        {
            var r = results[i];
            if (r.Names != null)
            {
                w.B(0x81).S(r.Names.Length);
                for (int c = 0; c < r.Names.Length; c++) TypeInfo(w.I(0).S(1), r.Types[c]).BV(r.Names[c]);
                foreach (var row in r.Rows)
                {
                    w.B(0xD1);
                    for (int c = 0; c < row.Length; c++) Value(w, r.Types[c], row[c]);
                }
            }
            bool more = rpc || err != null || i < results.Count - 1;
            w.Done(rpc ? 0xFF : 0xFD, (more ? 1 : 0) | (r.Count >= 0 ? 0x10 : 0), r.Cmd, Math.Max(r.Count, 0));
        }
        if (err != null) w.Error(err).Done(rpc ? 0xFE : 0xFD, 2, 0, 0);
        else if (rpc) w.B(0x79).I(0).Done(0xFE, 0, 0, 0);
        else if (results.Count == 0) w.Done(0xFD, 0, 0, 0);
        Send(w.A);
    }

    static W TypeInfo(W w, string type) => type switch
    {
        "int" => w.B(0x26).B(4),
        "smallint" => w.B(0x26).B(2),
        "tinyint" => w.B(0x26).B(1),
        "bigint" => w.B(0x26).B(8),
        "bit" => w.B(0x68).B(1),
        "float" => w.B(0x6D).B(8),
        "datetime" => w.B(0x6F).B(8),
        "time" => w.B(0x29).B(7),
        _ => w.B(0xE7).S(0xFFFF).Bytes(Collation),
    };

    static void Value(W w, string type, object v)
    {
        if (type == "nvarchar")
        {
            if (v == null) { w.L(-1); return; }
            var b = Encoding.Unicode.GetBytes((string)v);
            w.L(b.Length);
            if (b.Length > 0) w.I(b.Length).Bytes(b);
            w.I(0);
            return;
        }
        if (v == null) { w.B(0); return; }
        switch (v)
        {
            case int i: w.B(4).I(i); break;
            case short sh: w.B(2).S(sh); break;
            case byte by: w.B(1).B(by); break;
            case long l: w.B(8).L(l); break;
            case bool bo: w.B(1).B(bo ? 1 : 0); break;
            case double d: w.B(8).L(BitConverter.DoubleToInt64Bits(d)); break;
            case TimeSpan t: w.B(5).I(t.Ticks).B((int)(t.Ticks >> 32)); break;
            case DateTime dt:
                int days = (dt.Date - Base).Days;
                long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                if (ticks >= 25920000) { days++; ticks -= 25920000; }
                w.B(8).I(days).I(ticks);
                break;
        }
    }

    void Rpc(byte[] p)
    {
        int o = Skip(p), len = BitConverter.ToUInt16(p, o);
        string proc = len == 0xFFFF ? (BitConverter.ToUInt16(p, o + 2) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(p, o + 2))
            : Encoding.Unicode.GetString(p, o + 2, len * 2);
        o += 2 + (len == 0xFFFF ? 2 : len * 2) + 2;
        var args = new List<(string, Param)>();
        try
        {
            while (o < p.Length && p[o] != 0xFF && p[o] != 0x80)
            {
                string name = Encoding.Unicode.GetString(p, o + 1, p[o] * 2);
                o += 1 + p[o] * 2 + 1;
                args.Add((name, ReadValue(p, ref o)));
            }
            // Only sp_executesql runs here, and any other procedure gets error 2812. SQL Server
            // runs its system and user procedures.
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
        }
        catch (SqlError e) { Send(new W().Error(e).Done(0xFE, 2, 0, 0).A); return; }
        Reply((string)args[0].Item2.Value, args.Skip(2).ToDictionary(a => a.Item1, a => a.Item2, StringComparer.OrdinalIgnoreCase), true);
    }

    /// <summary>A parameter's TYPE_INFO and value, returned in the stored form.</summary>
    static Param ReadValue(byte[] p, ref int o)
    {
        byte t = p[o++];
        int len;
        long Int(int at, int n) { long v = 0; for (int k = n - 1; k >= 0; k--) v = v << 8 | p[at + k]; return v; }
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:
                int max = p[o++];
                len = p[o++];
                object v = len == 0 ? null : t switch
                {
                    0x26 => len switch { 1 => p[o], 2 => BitConverter.ToInt16(p, o), 4 => BitConverter.ToInt32(p, o), _ => BitConverter.ToInt64(p, o) },
                    0x68 => p[o] != 0,
                    0x6D => len == 4 ? BitConverter.ToSingle(p, o) : BitConverter.ToDouble(p, o),
                    _ => len == 4 ? Base.AddDays(BitConverter.ToUInt16(p, o)).AddMinutes(BitConverter.ToUInt16(p, o + 2))
                        : Base.AddDays(BitConverter.ToInt32(p, o)).AddTicks((long)Math.Round(BitConverter.ToUInt32(p, o + 4) * (TimeSpan.TicksPerSecond / 300.0))),
                };
                o += len;
                return new(t switch { 0x26 => max switch { 1 => "tinyint", 2 => "smallint", 4 => "int", _ => "bigint" }, 0x68 => "bit", 0x6D => "float", _ => "datetime" }, Database.Store(v));
            case 0x29: case 0x28: case 0x2A:
                int scale = t == 0x28 ? 0 : p[o++];
                len = p[o++];
                int timeLen = t == 0x2A ? len - 3 : t == 0x29 ? len : 0;
                long units = len == 0 ? 0 : Int(o, timeLen);
                var span = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                var date = t == 0x29 || len == 0 ? DateTime.MinValue : DateTime.MinValue.AddDays(Int(o + timeLen, 3)).Add(span);
                o += len;
                return len == 0 ? new(t == 0x29 ? "time" : "datetime", null) : t == 0x29 ? new("time", Database.Store(span)) : new("datetime", Database.Store(date));
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                int maxLen = BitConverter.ToUInt16(p, o);
                o += 7;
                byte[] bytes;
                if (maxLen == 0xFFFF)
                {
                    long total = BitConverter.ToInt64(p, o);
                    o += 8;
                    var ms = new MemoryStream();
                    for (int n; total != -1 && (n = BitConverter.ToInt32(p, o)) != 0; o += n) { o += 4; ms.Write(p, o, n); }
                    o += total == -1 ? 0 : 4;
                    bytes = total == -1 ? null : ms.ToArray();
                }
                else
                {
                    len = BitConverter.ToUInt16(p, o);
                    o += 2;
                    bytes = len == 0xFFFF ? null : p[o..(o += len)];
                }
                return new("nvarchar", bytes == null ? null : (t is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(bytes));
            default:
                // Parameter types outside the cases above are refused with error 8016. SQL Server
                // accepts them, for example decimal, binary and uniqueidentifier.
                throw new SqlError(8016, $"The parameter of TDS type 0x{t:X2} is not supported by the stand-in.");
        }
    }

    void Transaction(byte[] p)
    {
        int o = Skip(p), request = BitConverter.ToUInt16(p, o);
        var w = new W();
        try
        {
            // Requests other than 5, 7 and 8, such as save points, get a plain DONE and do
            // nothing. SQL Server would carry them out.
            if (request == 5)
            {
                db.Begin();
                w.Token(0xE3, new W().B(8).B(8).L(++tranId).B(0).A);
            }
            else if (request is 7 or 8)
            {
                if (request == 7) db.Commit(); else db.Rollback();
                w.Token(0xE3, new W().B(request == 7 ? 9 : 10).B(0).B(8).L(tranId).A);
            }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            // Every SQLite failure is reported under the single number 3902. SQL Server's error
            // number depends on the failure.
            w.Error(new SqlError(3902, e.Message)).Done(0xFD, 2, 0, 0);
        }
        Send(w.A);
    }
}
