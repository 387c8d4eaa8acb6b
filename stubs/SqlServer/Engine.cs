// Stand-in for Microsoft SQL Server: the query engine of one session - a SQLite connection on the current database,
// T-SQL batch execution (IF/ELSE, BEGIN..END, CREATE FUNCTION), result typing and error mapping.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>One result of a statement: a row set (Types != null) and/or a row count (-1 = none) with the TDS CurCmd.</summary>
public sealed class Result
{
    public string[] Names; public SqlType[] Types; public List<object[]> Rows = new();
    public long Count = -1; public int Cmd;
}

public sealed class Engine : IDisposable
{
    public readonly string Dir, Login;   // Login null = local admin tool (may open every database)
    public string Db;
    public SqliteConnection Conn;
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    sqlite3 H => Conn.Handle;

    public Engine(string dir, string login, string db) { Dir = dir; Login = login; Open(db); }

    /// <summary>Makes db the current database (main schema of a new SQLite connection; master is catalog-only).</summary>
    public void Open(string db)
    {
        Conn?.Dispose(); attached.Clear(); Db = db;
        Conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Admin.IsMaster(db) ? ":memory:" : Admin.DbPath(Dir, db), Pooling = false }.ToString());
        Conn.Open();
        Exec("PRAGMA busy_timeout=10000");
        if (!Admin.IsMaster(db)) Exec("PRAGMA journal_mode=WAL");
        Catalog.Register(this);
        Conn.CreateFunction("suser_sname", () => Login);
    }

    public void Dispose() => Conn?.Dispose();
    public bool InTran => raw.sqlite3_get_autocommit(H) == 0;

    public void Exec(string sql) { if (raw.sqlite3_exec(H, sql) != 0) throw Error(); }

    /// <summary>BEGIN TRANSACTION. SQLite cannot ATTACH inside a transaction, so the other databases the login is
    /// granted are attached first, for the three-part names used in it.</summary>
    public void Begin()
    {
        foreach (var db in Admin.Granted(Dir, Login)) Attach(db);
        Exec("BEGIN");
    }

    /// <summary>Pooled-connection reset: roll back and drop #temp tables.</summary>
    public void Reset()
    {
        if (InTran) Exec("ROLLBACK");
        foreach (var r in Query("SELECT name FROM temp.sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%'")) Exec($"DROP TABLE temp.\"{r[0]}\"");
    }

    /// <summary>Runs a T-SQL batch; results are appended as they complete (an SqlError leaves the earlier ones there).</summary>
    public void Run(string tsql, IDictionary<string, object> args, List<Result> results)
    {
        var toks = Lexer.Lex(tsql); var g = Lexer.Sig(toks);
        if (g.Count > 2 && g[0].Is("create") && g[1].Is("function")) { CreateFunction(g); return; }
        var segs = Lexer.Split(toks);
        try { for (int i = 0; i < segs.Count;) Exec(Node(segs, ref i), args, results); }
        finally { foreach (var v in tableVars) raw.sqlite3_exec(H, $"DROP TABLE IF EXISTS temp.\"{v}\""); tableVars.Clear(); }
    }

    readonly HashSet<string> tableVars = new(StringComparer.OrdinalIgnoreCase); // DECLARE @t TABLE of the running batch

    /// <summary>Rows of a SQLite (not T-SQL) query on this connection; args bind as @0, @1, ...</summary>
    public List<object[]> Query(string sql, params object[] args) =>
        Step(sql, args.Select((a, k) => ("@" + k, a)).ToDictionary(x => x.Item1, x => x.a), null)?.Rows ?? [];

    // ---- batch structure: IF cond stmt [ELSE stmt], BEGIN ... END ----
    abstract record N;
    sealed record S(List<Tok> T) : N;
    sealed record If(List<Tok> Cond, N Then, N Else) : N;
    sealed record Block(List<N> Body) : N;

    static Tok First(List<Tok> t) => t.First(x => x.K != K.Ws);

    static N Node(List<List<Tok>> segs, ref int i)
    {
        var s = segs[i++]; var f = First(s);
        if (f.Is("if"))
        {
            var cond = s.SkipWhile(x => x != f).Skip(1).ToList();
            var then = i < segs.Count ? Node(segs, ref i) : new Block([]);
            N els = null;
            if (i < segs.Count && First(segs[i]).Is("else")) { i++; els = Node(segs, ref i); }
            return new If(cond, then, els);
        }
        if (f.Is("begin") && s.Count(x => x.K != K.Ws) == 1)
        {
            var body = new List<N>();
            while (i < segs.Count && !First(segs[i]).Is("end")) body.Add(Node(segs, ref i));
            i++;
            return new Block(body);
        }
        return new S(s);
    }

    void Exec(N n, IDictionary<string, object> args, List<Result> results)
    {
        switch (n)
        {
            case Block b: foreach (var x in b.Body) Exec(x, args, results); break;
            case If f:
                var cond = Lexer.Lex("SELECT CASE WHEN ("); cond.AddRange(f.Cond); cond.AddRange(Lexer.Lex(") THEN 1 ELSE 0 END"));
                var v = Statement(cond, args, null);
                if (SqlType.ToLong(v) == 1) Exec(f.Then, args, results); else if (f.Else != null) Exec(f.Else, args, results);
                break;
            case S s: Statement(s.T, args, results); break;
        }
    }

    /// <summary>Executes one statement; with results == null returns the first value (for IF conditions and variables).</summary>
    object Statement(List<Tok> toks, IDictionary<string, object> args, List<Result> results)
    {
        var g = Lexer.Sig(toks);
        var w = g[0];
        if (w.Is("set", "print", "return")) return null; // SET NOCOUNT/ANSI options: nothing to do
        var st = Translator.Translate(toks, Db, Function, tableVars);
        foreach (var db in st.Attach) Attach(db);
        foreach (var v in st.Views) Catalog.Fill(this, v);
        var r = Step(st.Sql, args, st.Items, st.Probe);
        if (w.Is("create") && g[1].Is("table") && g.Any(x => x.Name.Equals("adTimeChg", StringComparison.OrdinalIgnoreCase))) StampChanges(g[g.FindIndex(x => x.IsOp("(")) - 1].Name);
        if (st.OutputInto != null && r?.Types != null) { foreach (var row in r.Rows) Query(st.OutputInto, row); r = new Result { Count = r.Rows.Count }; }
        if (results == null || r == null) return r?.Rows.FirstOrDefault()?.FirstOrDefault();
        r.Cmd = w.Is("select") ? 0xC1 : w.Is("insert") ? 0xC3 : w.Is("delete") ? 0xC4 : w.Is("update") ? 0xC5 : 0;
        if (r.Types == null && r.Cmd == 0) r.Count = -1;
        results.Add(r);
        return null;
    }

    /// <summary>The ERP stamps a row's adTimeChg on every change, and the sync routes read it: a trigger does that here
    /// for an UPDATE that does not set it itself.</summary>
    void StampChanges(string t)
    {
        if (t.StartsWith('#') || t.StartsWith('@')) return;
        Exec($"CREATE TRIGGER IF NOT EXISTS \"{t}_adTimeChg\" AFTER UPDATE ON \"{t}\" WHEN NEW.adTimeChg IS OLD.adTimeChg " +
             $"BEGIN UPDATE \"{t}\" SET adTimeChg = {Translator.Now} WHERE rowid = NEW.rowid; END");
    }

    // ---- user functions: CREATE FUNCTION f(@a t, ...) RETURNS TABLE AS RETURN (query) | RETURNS t AS BEGIN RETURN expr END ----
    /// <summary>Stores the definition in the database's _functions table; calls are expanded inline by the Translator.</summary>
    void CreateFunction(List<Tok> g)
    {
        int n = 2; while (n + 2 < g.Count && g[n + 1].IsOp(".")) n += 2;
        string name = g[n].Name;
        int o = n + 1, c = Lexer.Close(g, o);
        var ps = g.Skip(o + 1).Take(c - o - 1).Where(x => x.K == K.Var).Select(x => x.T.ToLowerInvariant());
        int r = g.FindIndex(c, x => x.Is("return"));
        if (r < 0) throw new SqlError(50000, $"Function '{name}': only a single RETURN is supported by this SQL Server stand-in.");
        var body = g.Skip(r + 1).ToList();
        if (body.Count > 0 && body[^1].Is("end")) body.RemoveAt(body.Count - 1);
        Exec("CREATE TABLE IF NOT EXISTS _functions (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)");
        Query("INSERT OR REPLACE INTO _functions VALUES (@0, @1, @2)", name, string.Join(",", ps), string.Join(" ", body.Select(x => x.T)));
        functions = null;
    }

    Dictionary<string, (string[] Params, string Body)> functions;
    /// <summary>The definition of a user function of the current database, or null.</summary>
    public (string[] Params, string Body)? Function(string name)
    {
        functions ??= Query("SELECT name FROM sqlite_master WHERE name = '_functions'").Count == 0 ? new() :
            Query("SELECT name, params, body FROM _functions").ToDictionary(r => (string)r[0],
                r => (((string)r[1]).Split(',', StringSplitOptions.RemoveEmptyEntries), (string)r[2]), StringComparer.OrdinalIgnoreCase);
        return functions.TryGetValue(name, out var f) ? f : null;
    }

    static IEnumerable<List<Tok>> SplitTop(List<Tok> t)
    {
        var cur = new List<Tok>(); int d = 0;
        foreach (var x in t)
        {
            if (x.IsOp("(")) d++; else if (x.IsOp(")")) d--;
            if (d == 0 && x.IsOp(",")) { yield return cur; cur = new(); } else cur.Add(x);
        }
        if (cur.Any(x => x.K != K.Ws)) yield return cur;
    }

    void Attach(string db)
    {
        if (string.Equals(db, Db, StringComparison.OrdinalIgnoreCase) || attached.Contains(db)) return;
        var real = Admin.Find(Dir, db);
        if (real == null || Admin.IsMaster(real)) throw new SqlError(208, $"Invalid object name '{db}'.");
        if (!Admin.CanOpen(Dir, Login, real)) throw NoAccess(real);
        Exec($"ATTACH DATABASE '{Admin.DbPath(Dir, real).Replace("'", "''")}' AS \"{db}\"");
        attached.Add(db);
    }

    SqlError NoAccess(string db) => new(916, $"The server principal \"{Login}\" is not able to access the database \"{db}\" under the current security context.", 14);

    // ---- SQLite execution ----
    Result Step(string sql, IDictionary<string, object> args, List<Item> items, string probe = null)
    {
        if (raw.sqlite3_prepare_v2(H, sql, out var stmt, out string _) != 0) throw Error();
        if (stmt == null || stmt.IsInvalid) return null; // nothing to run (comments only)
        try
        {
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
            {
                var name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                if (!args.TryGetValue(name, out var v))
                    throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
                var x = SqlType.ToSqlite(v);
                int rc = x switch
                {
                    null => raw.sqlite3_bind_null(stmt, i), long l => raw.sqlite3_bind_int64(stmt, i, l), double d => raw.sqlite3_bind_double(stmt, i, d),
                    byte[] b => raw.sqlite3_bind_blob(stmt, i, b), _ => raw.sqlite3_bind_text(stmt, i, (string)x),
                };
            }
            int n = raw.sqlite3_column_count(stmt), step;
            var res = new Result();
            while ((step = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int c = 0; c < n; c++)
                    row[c] = raw.sqlite3_column_type(stmt, c) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, c), raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, c),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, c).utf8_to_string(), raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, c).ToArray(),
                        _ => null,
                    };
                res.Rows.Add(row);
            }
            if (step != raw.SQLITE_DONE) throw Error();
            if (n == 0) { res.Count = raw.sqlite3_changes(H); return res; }
            res.Count = res.Rows.Count; res.Names = new string[n]; res.Types = new SqlType[n];
            string[] argTypes = null;
            for (int c = 0; c < n; c++)
            {
                var item = ItemFor(items, c, n);
                res.Names[c] = item == null || item.Named ? raw.sqlite3_column_name(stmt, c).utf8_to_string() : "";
                res.Types[c] = SqlType.Parse(raw.sqlite3_column_decltype(stmt, c).utf8_to_string())
                    ?? (item?.Agg != null ? Aggregate(item.Agg, SqlType.Parse((argTypes ??= DeclTypes(probe, n))[c])) : null)
                    ?? SqlType.Parse(item?.Hint) ?? SqlType.FromValues(res.Rows, c);
            }
            return res;
        }
        finally { raw.sqlite3_finalize(stmt); }
    }

    /// <summary>Declared types of the n result columns of a query that is only prepared (nulls where unknown).</summary>
    string[] DeclTypes(string sql, int n)
    {
        var r = new string[n];
        if (sql == null || raw.sqlite3_prepare_v2(H, sql, out var stmt, out string _) != 0) return r;
        using (stmt) for (int c = 0; c < Math.Min(n, raw.sqlite3_column_count(stmt)); c++) r[c] = raw.sqlite3_column_decltype(stmt, c).utf8_to_string();
        return r;
    }

    /// <summary>SQL Server's result type of sum/avg/min/max over an argument of type a (null when a is unknown).</summary>
    static SqlType Aggregate(string agg, SqlType a) => a == null || agg is "min" or "max" ? a : a.K switch
    {
        TK.Int or TK.Bit => new(TK.Int, a.Size == 8 ? 8 : 4),
        TK.Decimal => new(TK.Decimal, 0, 38, agg == "avg" ? Math.Max(a.Scale, (byte)6) : a.Scale),
        _ => a,
    };

    /// <summary>The select-list item behind result column c (a single star expands to the columns it covers).</summary>
    static Item ItemFor(List<Item> items, int c, int n)
    {
        if (items == null) return null;
        int stars = items.Count(x => x.Star);
        if (stars == 0) return items.Count == n ? items[c] : null;
        if (stars > 1) return null;
        int s = items.FindIndex(x => x.Star), after = items.Count - s - 1;
        return c < s ? items[c] : c >= n - after ? items[items.Count - (n - c)] : items[s];
    }

    /// <summary>The SQLite error as a SQL Server error number and message.</summary>
    SqlError Error()
    {
        var m = raw.sqlite3_errmsg(H).utf8_to_string();
        string Clean(string x) => Regex.Replace(x, @"^(temp|main)\.", "").Trim('"');
        Match r;
        if ((r = Regex.Match(m, @"^no such table: (.*)$")).Success) return new(208, $"Invalid object name '{Clean(r.Groups[1].Value)}'.");
        if ((r = Regex.Match(m, @"^no such column: (.*)$")).Success) return new(207, $"Invalid column name '{Clean(r.Groups[1].Value)}'.");
        if ((r = Regex.Match(m, @"^no such function: (.*)$")).Success) return new(195, $"'{r.Groups[1].Value}' is not a recognized built-in function name.", 15);
        if ((r = Regex.Match(m, @"^near ""(.*)"": syntax error")).Success) return new(102, $"Incorrect syntax near '{r.Groups[1].Value}'.", 15);
        if ((r = Regex.Match(m, @"^table (.*) already exists")).Success) return new(2714, $"There is already an object named '{Clean(r.Groups[1].Value)}' in the database.");
        if ((r = Regex.Match(m, @"^UNIQUE constraint failed: (\w+)\.")).Success) return new(2627, $"Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object 'dbo.{r.Groups[1].Value}'.", 14);
        if ((r = Regex.Match(m, @"^NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
            return new(515, $"Cannot insert the value NULL into column '{r.Groups[2].Value}', table '{Db}.dbo.{r.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
        if (m.StartsWith("database is locked")) return new(1222, "Lock request time out period exceeded.");
        return new(50000, m);
    }
}
