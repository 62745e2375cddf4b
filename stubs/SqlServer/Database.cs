// Stand-in for SQL Server: one database kept in a SQLite file, made on first use from its
// database/ script; runs the T-SQL it is sent, rewritten only as far as SQLite needs, and types
// result columns as SQL Server would from the declared column types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class SqlError(int number, string message) : Exception(message)
{
    public readonly int Number = number;
}

/// <summary>A parameter: Type is a SQL Server type name, Value is already in the stored form.</summary>
sealed record Param(string Type, object Value);

sealed class Result
{
    public string[] Names, Types;
    public List<object[]> Rows;
    public int Count = -1;
    public byte Cmd;
}

/// <summary>K: S string literal, I identifier (Q when bracketed), N number, P @parameter, O operator.</summary>
record struct Tok(char K, string V, bool Q = false)
{
    public bool Is(string kw) => K == 'I' && !Q && string.Equals(V, kw, StringComparison.OrdinalIgnoreCase);
    public bool Op(string o) => K == 'O' && V == o;
    public string Sql => K == 'I' && Q ? "\"" + V.Replace("\"", "\"\"") + "\"" : V;
}

sealed class Database : IDisposable
{
    static readonly object creating = new();
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly StringComparer Ic = StringComparer.OrdinalIgnoreCase;
    static readonly string[] Precedence = { "datetime", "time", "float", "bigint", "int", "smallint", "tinyint", "bit", "nvarchar" };
    static readonly string[] Ends = { "FROM", "WHERE", "GROUP", "ORDER", "UNION", "HAVING", "INTO", "EXCEPT", "INTERSECT" };
    static readonly string[] NotAlias = { "ON", "WHERE", "LEFT", "RIGHT", "INNER", "OUTER", "JOIN", "CROSS", "FULL", "GROUP", "ORDER", "UNION", "HAVING", "WITH", "SET", "VALUES", "SELECT" };

    readonly SqliteConnection c;
    readonly Dictionary<string, string> cols = new(Ic), seqs = new(Ic);
    bool tran;
    public readonly string Name;

    Database(SqliteConnection conn, string name) { c = conn; Name = name; }

    public static Database Open(string data, string scripts, string name)
    {
        var all = Directory.GetFiles(scripts, "*.sql").Select(Path.GetFileNameWithoutExtension).ToArray();
        name = all.FirstOrDefault(n => Ic.Equals(n, name))
            ?? throw new SqlError(4060, $"Cannot open database \"{name}\" requested by the login. The login failed.");
        var db = new Database(Connect(data, scripts, name), name);
        foreach (var other in all.Where(n => n != name))
        {
            Connect(data, scripts, other).Dispose();
            db.Raw($"ATTACH DATABASE '{File(data, other).Replace("'", "''")}' AS \"{other}\"");
        }
        foreach (var schema in all.Select(n => n == name ? "main" : n))
            foreach (var row in db.Query($"SELECT m.name, p.name, p.type FROM \"{schema}\".sqlite_master m JOIN pragma_table_info(m.name, '{schema}') p WHERE m.type = 'table'"))
            {
                db.cols.TryAdd(row[0] + "." + row[1], (string)row[2]);
                db.cols.TryAdd((string)row[1], (string)row[2]);
            }
        foreach (var row in db.Query("SELECT name, type FROM main.__seq"))
            db.seqs[(string)row[0]] = (string)row[1];
        return db;
    }

    static string File(string data, string name) => Path.Combine(data, name + ".db");

    static SqliteConnection Connect(string data, string scripts, string name)
    {
        string path = File(data, name), cs = $"Data Source={path};Pooling=False;Default Timeout=30";
        lock (creating)
            if (!System.IO.File.Exists(path))
                try
                {
                    using var make = new Database(new SqliteConnection(cs), name);
                    make.c.Open();
                    make.Raw("PRAGMA journal_mode=WAL");
                    make.Raw("CREATE TABLE __seq (name TEXT PRIMARY KEY COLLATE NOCASE, value INTEGER, incr INTEGER, type TEXT)");
                    make.Begin();
                    foreach (var batch in Regex.Split(System.IO.File.ReadAllText(Path.Combine(scripts, name + ".sql")), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        make.Run(batch, new(), out var err);
                        if (err != null) throw new InvalidOperationException($"{name}.sql: {err.Message}");
                    }
                    make.Commit();
                }
                catch
                {
                    SqliteConnection.ClearAllPools();
                    System.IO.File.Delete(path);
                    throw;
                }
        var conn = new SqliteConnection(cs);
        conn.Open();
        return conn;
    }

    void Raw(string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    List<object[]> Query(string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        using var r = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (r.Read()) { var v = new object[r.FieldCount]; r.GetValues(v); rows.Add(v); }
        return rows;
    }

    /// <summary>
    /// A second Begin does nothing, and one Commit ends the whole transaction. In SQL Server, each
    /// nested BEGIN TRANSACTION needs its own COMMIT before the work is committed.
    /// </summary>
    public void Begin() { if (!tran) Raw("BEGIN IMMEDIATE"); tran = true; }
    public void Commit() { if (tran) { tran = false; Raw("COMMIT"); } }
    public void Rollback() { if (tran) { tran = false; try { Raw("ROLLBACK"); } catch (SqliteException) { } } }
    public void Dispose() { Rollback(); c.Dispose(); }

    /// <summary>Runs a batch statement by statement; stops at the first error.</summary>
    public List<Result> Run(string sql, Dictionary<string, Param> ps, out SqlError error)
    {
        var results = new List<Result>();
        error = null;
        var st = new List<Tok>();
        foreach (var t in Lex(sql).Append(new Tok('O', ";")))
        {
            if (!t.Op(";")) { st.Add(t); continue; }
            if (st.Count == 0) continue;
            try { results.Add(Exec(st, ps)); }
            catch (SqlError e) { error = e; break; }
            catch (Exception e)
            {
                var m = e.Message;
                // The error number is guessed from the SQLite message text, and any other failure
                // gets 102 or 8114. SQL Server reports the specific number for each error.
                error = new SqlError(m.Contains("UNIQUE") ? 2627 : m.Contains("NOT NULL") ? 515 : m.Contains("no such table") ? 208
                    : m.Contains("no such column") ? 207 : m.Contains("parameters") ? 137 : e is SqliteException ? 102 : 8114, m);
                break;
            }
            st = new();
        }
        return results;
    }

    Result Exec(List<Tok> t, Dictionary<string, Param> ps)
    {
        // Any SET statement is skipped and changes nothing in this stub, unlike SQL Server, which
        // applies the option (for example NOCOUNT or IDENTITY_INSERT).
        if (t[0].Is("SET")) return new Result();
        if (t[0].Is("CREATE") && At(t, 1).Is("SEQUENCE"))
        {
            int j = 2;
            while (At(t, j + 1).Op(".")) j += 2;
            string type = "bigint";
            long start = 1, inc = 1;
            for (int k = j + 1; k < t.Count; k++)
            {
                if (t[k].Is("AS")) type = t[k + 1].V;
                if (t[k].Is("WITH") && t[k - 1].Is("START")) start = Signed(t, k + 1);
                if (t[k].Is("BY") && t[k - 1].Is("INCREMENT")) inc = Signed(t, k + 1);
            }
            using var seq = c.CreateCommand();
            seq.CommandText = "INSERT INTO __seq VALUES ($n, $v, $i, $t)";
            seq.Parameters.AddWithValue("$n", t[j].V); seq.Parameters.AddWithValue("$v", start - inc);
            seq.Parameters.AddWithValue("$i", inc); seq.Parameters.AddWithValue("$t", type);
            seq.ExecuteNonQuery();
            seqs[t[j].V] = type;
            return new Result();
        }
        // Text columns compare without case, as under the CI collation the login announces.
        if (t[0].Is("CREATE") && At(t, 1).Is("TABLE"))
            for (int i = t.Count - 1; i > 2; i--)
                if (t[i - 1].K == 'I' && t[i].K == 'I' && t[i].V.ToLowerInvariant() is "nvarchar" or "varchar" or "nchar" or "char")
                    t.InsertRange(At(t, i + 1).Op("(") ? t.FindIndex(i, x => x.Op(")")) + 1 : i + 1, new[] { new Tok('I', "COLLATE"), new Tok('I', "NOCASE") });
        using var cmd = c.CreateCommand();
        cmd.CommandText = Rewrite(t);
        foreach (var (k, p) in ps) cmd.Parameters.AddWithValue(k, p.Value ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        var res = new Result();
        int n = r.FieldCount;
        if (n == 0)
        {
            res.Cmd = (byte)(t[0].Is("INSERT") ? 0xC3 : t[0].Is("DELETE") ? 0xC4 : t[0].Is("UPDATE") ? 0xC5 : 0);
            if (res.Cmd != 0) res.Count = r.RecordsAffected;
            return res;
        }
        var decl = new string[n];
        for (int i = 0; i < n; i++)
        {
            try { decl[i] = r.GetDataTypeName(i); } catch (InvalidOperationException) { }
            if (decl[i] is "INTEGER" or "REAL" or "TEXT" or "BLOB") decl[i] = null;
        }
        var raw = new List<object[]>();
        while (r.Read()) { var v = new object[n]; r.GetValues(v); raw.Add(v); }
        var items = Items(t);
        if (items?.Count != n) items = null;
        var alias = Aliases(t);
        res.Names = new string[n];
        res.Types = new string[n];
        for (int i = 0; i < n; i++)
        {
            var (name, expr) = items == null ? (r.GetName(i), null) : Split(items[i]);
            res.Names[i] = name;
            res.Types[i] = Canon(decl[i]) ?? (expr == null ? null : Infer(expr, alias, ps))
                ?? raw.Select(v => v[i]).Where(v => v is not DBNull).Select(v => v switch
                    { long l => l is >= int.MinValue and <= int.MaxValue ? "int" : "bigint", double => "float", _ => "nvarchar" }).FirstOrDefault()
                ?? "nvarchar";
        }
        res.Rows = raw.Select(v => v.Select((x, i) => Out(res.Types[i], x)).ToArray()).ToList();
        res.Count = res.Rows.Count;
        res.Cmd = 0xC1;
        return res;
    }

    static long Signed(List<Tok> t, int k) => t[k].Op("-") ? -long.Parse(t[k + 1].V, Inv) : long.Parse(t[k].V, Inv);

    static Tok At(List<Tok> t, int i) => i < t.Count ? t[i] : new Tok('O', "");

    /// <summary>The stored form: integers as long, datetime and time as sortable text.</summary>
    public static object Store(object v) => v switch
    {
        null => null,
        bool b => b ? 1L : 0L,
        byte or short or int or long => Convert.ToInt64(v, Inv),
        float f => (double)f,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
        TimeSpan s => s.ToString("c", Inv),
        _ => v,
    };

    static object Out(string type, object v)
    {
        if (v is DBNull) return null;
        return type switch
        {
            "bit" => Convert.ToDouble(v, Inv) != 0,
            "tinyint" => checked((byte)Convert.ToInt64(v, Inv)),
            "smallint" => checked((short)Convert.ToInt64(v, Inv)),
            "int" => checked((int)Convert.ToInt64(v, Inv)),
            "bigint" => Convert.ToInt64(v, Inv),
            "float" => Convert.ToDouble(v, Inv),
            "datetime" => DateTime.Parse(Convert.ToString(v, Inv), Inv),
            "time" => TimeSpan.Parse(Convert.ToString(v, Inv), Inv),
            _ => Convert.ToString(v, Inv),
        };
    }

    public static string Canon(string decl)
    {
        if (decl == null) return null;
        var d = decl.ToLowerInvariant();
        // Decimal, numeric and money columns come back as double, unlike SQL Server, which returns
        // decimal. Every declared type not matched here, such as uniqueidentifier or varbinary, is
        // reported and converted as nvarchar text.
        return d.StartsWith("bigint") ? "bigint" : d.StartsWith("smallint") ? "smallint" : d.StartsWith("tinyint") ? "tinyint"
            : d.StartsWith("int") ? "int" : d.StartsWith("bit") ? "bit"
            : d.StartsWith("float") || d.StartsWith("real") || d.StartsWith("decimal") || d.StartsWith("numeric") || d.Contains("money") ? "float"
            : d.StartsWith("time") ? "time" : d.Contains("date") ? "datetime" : "nvarchar";
    }

    // ---- T-SQL text ----

    static List<Tok> Lex(string s)
    {
        var l = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char ch = s[i];
            int j = i + 1;
            if (char.IsWhiteSpace(ch)) { i++; continue; }
            if (ch == '-' && j < n && s[j] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (ch == '/' && j < n && s[j] == '*') { int e = s.IndexOf("*/", j, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
            if ((ch == 'N' || ch == 'n') && j < n && s[j] == '\'') { ch = '\''; i = j++; }
            if (ch == '\'')
            {
                while (j < n && (s[j] != '\'' || (j + 1 < n && s[j + 1] == '\'' && ++j > 0))) j++;
                l.Add(new Tok('S', s.Substring(i, Math.Min(j + 1, n) - i)));
                i = j + 1;
            }
            else if (ch == '[' || ch == '"')
            {
                char close = ch == '[' ? ']' : '"';
                var sb = new StringBuilder();
                for (; j < n && (s[j] != close || (j + 1 < n && s[j + 1] == close && ++j > 0)); j++) sb.Append(s[j]);
                l.Add(new Tok('I', sb.ToString(), true));
                i = j + 1;
            }
            else if (char.IsLetter(ch) || ch == '_' || ch == '#' || ch == '@')
            {
                while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '$' or '#' or '@')) j++;
                l.Add(new Tok(ch == '@' ? 'P' : 'I', s[i..j]));
                i = j;
            }
            else if (char.IsDigit(ch) || (ch == '.' && j < n && char.IsDigit(s[j])))
            {
                while (j < n && (char.IsDigit(s[j]) || s[j] == '.' || ((s[j] is 'e' or 'E') && j + 1 < n && char.IsDigit(s[j + 1])))) j++;
                l.Add(new Tok('N', s[i..j]));
                i = j;
            }
            else
            {
                var two = j < n ? s.Substring(i, 2) : "";
                bool isTwo = two is "<=" or ">=" or "<>" or "!=" or "||" or "!<" or "!>";
                l.Add(new Tok('O', isTwo ? two : ch.ToString()));
                i += isTwo ? 2 : 1;
            }
        }
        return l;
    }

    /// <summary>T-SQL to SQLite: schema prefixes, functions, sequences, TOP, and the DDL words SQLite lacks.</summary>
    string Rewrite(List<Tok> t)
    {
        var o = new List<string>();
        string limit = null;
        for (int i = 0; i < t.Count; i++)
        {
            Tok x = t[i], n1 = At(t, i + 1);
            bool call = n1.Op("(") && At(t, i + 2).Op(")");
            if (x.K == 'I' && n1.Op(".") && At(t, i + 2).K == 'I' && Ic.Equals(At(t, i + 2).V, "dbo") && At(t, i + 3).Op("."))
            {
                o.Add(Ic.Equals(x.V, Name) ? "main" : x.Sql); o.Add(".");
                i += 3;
            }
            else if (x.K == 'I' && Ic.Equals(x.V, "dbo") && n1.Op(".")) o.Add("main");
            else if (x.Is("ISNULL")) o.Add("IFNULL");
            else if ((x.Is("GETUTCDATE") || x.Is("GETDATE")) && call)
            {
                o.Add(x.Is("GETDATE") ? "strftime('%Y-%m-%d %H:%M:%f','now','localtime')" : "strftime('%Y-%m-%d %H:%M:%f','now')");
                i += 2;
            }
            else if (x.Is("SCOPE_IDENTITY") && call) { o.Add("last_insert_rowid()"); i += 2; }
            else if (x.K == 'P' && Ic.Equals(x.V, "@@IDENTITY")) o.Add("last_insert_rowid()");
            else if (x.Is("NEXT") && n1.Is("VALUE") && At(t, i + 2).Is("FOR"))
            {
                i += 3;
                while (At(t, i + 1).Op(".")) i += 2;
                using var cmd = c.CreateCommand();
                cmd.CommandText = "UPDATE __seq SET value = value + incr WHERE name = $n RETURNING value";
                cmd.Parameters.AddWithValue("$n", t[i].V);
                // The next value is taken once, while the statement text is rewritten, so every
                // row that one statement writes gets the same number. SQL Server gives each row
                // its own value.
                o.Add(Convert.ToString(cmd.ExecuteScalar() ?? throw new SqlError(208, $"Invalid object name '{t[i].V}'."), Inv));
            }
            else if (x.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")))
            {
                // The LIMIT is added at the end of the whole statement. A TOP in a subquery or
                // before a UNION therefore limits the outer result. In SQL Server, TOP limits only
                // its own SELECT.
                limit = n1.Op("(") ? t[i + 2].V : n1.V;
                i += n1.Op("(") ? 3 : 1;
            }
            else if (x.Is("IDENTITY") && n1.Op("(")) { o[^1] = "integer"; while (!t[i].Op(")")) i++; }
            else if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED")) { }
            else if (x.Op("(") && n1.Is("MAX") && At(t, i + 2).Op(")")) i += 2;
            else o.Add(x.Sql);
        }
        if (limit != null) o.Add("LIMIT " + limit);
        return string.Join(" ", o);
    }

    /// <summary>The select list of the statement's first SELECT, one token list per item; null for *.</summary>
    static List<List<Tok>> Items(List<Tok> t)
    {
        int i = t.FindIndex(x => x.Is("SELECT")), d = 0;
        if (i < 0) return null;
        i++;
        if (At(t, i).Is("DISTINCT") || At(t, i).Is("ALL")) i++;
        if (At(t, i).Is("TOP")) i += At(t, i + 1).Op("(") ? 4 : 2;
        var items = new List<List<Tok>> { new() };
        for (; i < t.Count; i++)
        {
            var x = t[i];
            if (d == 0 && Ends.Any(x.Is)) break;
            d += x.Op("(") ? 1 : x.Op(")") ? -1 : 0;
            if (d == 0 && x.Op(",")) items.Add(new());
            else items[^1].Add(x);
        }
        return items.Any(e => e.Count == 0 || e[^1].Op("*")) ? null : items;
    }

    /// <summary>Alias and expression of a select item; an unnamed expression gets "" as SQL Server gives it.</summary>
    static (string, List<Tok>) Split(List<Tok> e)
    {
        int n = e.Count;
        var last = e[^1];
        if (n >= 2 && last.K == 'I' && e[n - 2].Is("AS")) return (last.V, e.GetRange(0, n - 2));
        if (n >= 2 && last.K == 'I' && !last.Is("END") && !e[n - 2].Is("FOR") && (e[n - 2].K is 'I' or 'S' or 'N' or 'P' || e[n - 2].Op(")")))
            return (last.V, e.GetRange(0, n - 1));
        bool column = e.Select((x, i) => i % 2 == 0 ? x.K == 'I' : x.Op(".")).All(b => b) && n % 2 == 1;
        return (column ? last.V : "", e);
    }

    static Dictionary<string, string> Aliases(List<Tok> t)
    {
        var m = new Dictionary<string, string>(Ic);
        for (int i = 0; i + 1 < t.Count; i++)
        {
            if (!(t[i].Is("FROM") || t[i].Is("JOIN") || t[i].Is("UPDATE") || t[i].Is("INTO")) || t[i + 1].K != 'I') continue;
            int j = i + 1;
            while (At(t, j + 1).Op(".") && At(t, j + 2).K == 'I') j += 2;
            string table = t[j].V;
            m[table] = table;
            if (At(t, ++j).Is("AS")) j++;
            if (At(t, j).K == 'I' && !NotAlias.Any(At(t, j).Is)) m[t[j].V] = table;
        }
        return m;
    }

    static string Max(IEnumerable<string> types) =>
        types.Where(x => x != null).OrderBy(x => Array.IndexOf(Precedence, x)).FirstOrDefault();

    /// <summary>The SQL Server type of an expression, from the declared types of the columns it uses.</summary>
    string Infer(List<Tok> e, Dictionary<string, string> al, Dictionary<string, Param> ps)
    {
        if (e.Count == 0) return null;
        var parts = new List<List<Tok>>();
        int d = 0, s = 0;
        for (int i = 0; i < e.Count; i++)
        {
            var x = e[i];
            if (x.Op("(") || x.Is("CASE")) d++;
            else if (x.Op(")") || x.Is("END")) d--;
            else if (d == 0 && i > s && x.K == 'O' && x.V is "+" or "-" or "*" or "/" or "%") { parts.Add(e.GetRange(s, i - s)); s = i + 1; }
        }
        if (parts.Count > 0) { parts.Add(e.GetRange(s, e.Count - s)); return Max(parts.Select(p => Infer(p, al, ps))); }
        var f = e[0];
        if (f.Op("-") || f.Op("+")) return Infer(e.GetRange(1, e.Count - 1), al, ps);
        if (f.Op("("))
        {
            var inner = e.GetRange(1, e.Count - 2);
            var its = At(inner, 0).Is("SELECT") ? Items(inner) : null;
            return its != null ? Infer(Split(its[0]).Item2, al, ps) : Infer(inner, al, ps);
        }
        if (f.Is("CASE"))
        {
            var types = new List<string>();
            int start = -1;
            d = 0;
            for (int i = 1; i < e.Count; i++)
            {
                var x = e[i];
                if (d == 0 && (x.Is("WHEN") || x.Is("THEN") || x.Is("ELSE") || x.Is("END")))
                {
                    if (start >= 0) types.Add(Infer(e.GetRange(start, i - start), al, ps));
                    start = x.Is("THEN") || x.Is("ELSE") ? i + 1 : -1;
                    if (x.Is("END")) break;
                }
                else d += x.Op("(") || x.Is("CASE") ? 1 : x.Op(")") || x.Is("END") ? -1 : 0;
            }
            return Max(types);
        }
        if (f.Is("NEXT")) return seqs.GetValueOrDefault(e[^1].V);
        if (f.K == 'S') return "nvarchar";
        if (f.K == 'N') return f.V.Contains('.') || f.V.Contains('e') || f.V.Contains('E') ? "float" : long.Parse(f.V, Inv) > int.MaxValue ? "bigint" : "int";
        if (f.K == 'P') return ps.GetValueOrDefault(f.V)?.Type;
        if (f.K != 'I') return null;
        if (At(e, 1).Op("("))
        {
            var args = new List<List<Tok>> { new() };
            d = 0;
            foreach (var x in e.Skip(2).SkipLast(1))
            {
                d += x.Op("(") ? 1 : x.Op(")") ? -1 : 0;
                if (d == 0 && x.Op(",")) args.Add(new()); else args[^1].Add(x);
            }
            switch (f.V.ToUpperInvariant())
            {
                case "CAST": return Canon(args[0][args[0].FindLastIndex(x => x.Is("AS")) + 1].V);
                case "CONVERT": return Canon(args[0][0].V);
                case "ISNULL": case "COALESCE": case "MAX": case "MIN": case "SUM": case "AVG": return Infer(args[0], al, ps);
                case "COUNT": case "LEN": return "int";
                case "COUNT_BIG": case "SCOPE_IDENTITY": return "bigint";
                case "GETDATE": case "GETUTCDATE": return "datetime";
                case "LOWER": case "UPPER": case "LTRIM": case "RTRIM": case "SUBSTRING": case "REPLACE": return "nvarchar";
                default: return null;
            }
        }
        string col = e[^1].V, type = null;
        if (e.Count >= 3 && al.TryGetValue(e[^3].V, out var tb)) cols.TryGetValue(tb + "." + col, out type);
        type ??= al.Values.Select(v => cols.GetValueOrDefault(v + "." + col)).FirstOrDefault(v => v != null) ?? cols.GetValueOrDefault(col);
        return Canon(type);
    }
}
