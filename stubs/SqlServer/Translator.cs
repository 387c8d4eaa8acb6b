// Stand-in for Microsoft SQL Server: T-SQL -> SQLite rewrite rules, applied construct by construct to one statement.
namespace SqlServerStandIn;

/// <summary>One statement being translated, plus what the rules found out about it.</summary>
public sealed class Stmt
{
    public List<Tok> T;
    public string Db;                                                          // current database
    public readonly HashSet<string> Attach = new(StringComparer.OrdinalIgnoreCase); // other databases named by three-part names
    public readonly HashSet<string> Views = new(StringComparer.OrdinalIgnoreCase);  // sys.* catalog views used
    public List<Item> Items = new();                                           // top-level select list (for result typing)
    public Func<string, (string[] Params, string Body)?> Fn = _ => null;       // user functions of the current database
    public string Sql => Lexer.Text(T);
}

/// <summary>A select-list item: type hint from its construct (T-SQL type name or null), whether SQL Server names the column, whether it is a star.</summary>
public record Item(string Hint, bool Named, bool Star);

public static class Translator
{
    const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The rewrite rules, in order. Add new constructs here.</summary>
    public static readonly (string Name, Action<Stmt> Apply)[] Rules =
    [
        ("user functions: [dbo.]f(args) -> (body of f with its @parameters replaced by (arg))", UserFunctions),
        ("names: dbo.x -> x, Db.dbo.x / Db..x -> attached Db.x, #t -> temp.\"#t\", sys.v -> computed catalog table", Names),
        ("functions: isnull -> ifnull, getdate() -> local time text, scope_identity()/@@identity -> last_insert_rowid()", Functions),
        ("CAST(x AS t) / CONVERT(t, x) -> SQLite storage form of t", Casts),
        ("TOP n / TOP (n) -> LIMIT n at the end of that SELECT", Top),
        ("string + string -> ||", Concat),
        ("CREATE TABLE with SQL Server types: IDENTITY, (max), collation CI on text columns, DEFAULT f()", CreateTable),
        ("TRUNCATE TABLE x -> DELETE FROM x", s => { var g = Lexer.Sig(s.T); if (g.Count > 1 && g[0].Is("truncate") && g[1].Is("table")) { g[0].T = "DELETE"; g[1].T = "FROM"; } }),
    ];

    public static Stmt Translate(List<Tok> toks, string db, Func<string, (string[] Params, string Body)?> fn = null)
    {
        var s = new Stmt { T = toks.Select(x => new Tok(x.K, x.T)).ToList(), Db = db, Items = SelectItems(toks), Fn = fn ?? (_ => null) };
        foreach (var r in Rules) r.Apply(s);
        return s;
    }

    static void Splice(List<Tok> t, int from, int to, string text) { t.RemoveRange(from, to - from + 1); t.InsertRange(from, Lexer.Lex(text)); }
    static int Next(List<Tok> t, int i) { do i++; while (i < t.Count && t[i].K == K.Ws); return i; }
    static int Prev(List<Tok> t, int i) { do i--; while (i >= 0 && t[i].K == K.Ws); return i; }
    static int Open(List<Tok> t, int close) { for (int d = 0, i = close; i >= 0; i--) { if (t[i].IsOp(")")) d++; else if (t[i].IsOp("(") && --d == 0) return i; } return 0; }
    static bool IsCall(List<Tok> t, int i) => t[i].K == K.Word && Next(t, i) < t.Count && t[Next(t, i)].IsOp("(");

    // ---- user functions (inline expansion; nested calls are expanded in turn) ----
    static void UserFunctions(Stmt s)
    {
        var t = s.T;
        for (int i = 0, expanded = 0; i < t.Count; i++)
        {
            if (!t[i].IsIdent || (i > 0 && t[i - 1].IsOp(".")) || t[i].K == K.Temp) continue;
            int j = i;
            if (j + 2 < t.Count && t[i].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[j + 1].IsOp(".") && t[j + 2].IsIdent) j += 2;
            if (!IsCall(t, j) || s.Fn(t[j].Name) is not var (ps, body)) continue;
            if (++expanded > 1000) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
            int o = Next(t, j), c = Lexer.Close(t, o);
            var args = new List<List<Tok>> { new() };
            for (int k = o + 1, d = 0; k < c; k++)
            {
                if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--;
                if (d == 0 && t[k].IsOp(",")) args.Add(new()); else args[^1].Add(t[k]);
            }
            var b = Lexer.Lex(body);
            for (int k = b.Count - 1; k >= 0; k--)
                if (b[k].K == K.Var && Array.IndexOf(ps, b[k].T.ToLowerInvariant()) is var a and >= 0)
                { b.RemoveAt(k); b.InsertRange(k, [new Tok(K.Op, "("), .. a < args.Count ? args[a].Select(x => new Tok(x.K, x.T)) : [new Tok(K.Word, "NULL")], new Tok(K.Op, ")")]); }
            t.RemoveRange(i, c - i + 1);
            t.InsertRange(i, [new Tok(K.Op, "("), .. b, new Tok(K.Op, ")")]);
            i--;
        }
    }

    // ---- names ----
    static void Names(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].IsIdent || (i > 0 && t[i - 1].IsOp("."))) continue;
            int j = i; var parts = new List<Tok> { t[i] };
            while (j + 2 < t.Count && t[j + 1].IsOp("."))
                if (t[j + 2].IsIdent || t[j + 2].IsOp("*")) { parts.Add(t[j + 2]); j += 2; }
                else if (t[j + 2].IsOp(".")) { parts.Add(null); j++; }
                else break;
            string P(int k) => parts[k]?.Name;
            string Rest(int k) => string.Join(".", parts.Skip(k).Select(p => p.T));
            string Temp(string n, int k) => $"temp.\"{n}\"" + (k < parts.Count ? "." + Rest(k) : "");
            string repl = null;
            if (P(0).StartsWith('#')) repl = Temp(P(0), 1);
            else if (parts.Count >= 3 && (P(1) == null || Eq(P(1), "dbo")))
            {
                if (Eq(P(0), "tempdb") && P(2).StartsWith('#')) repl = Temp(P(2), 3);
                else if (Eq(P(0), s.Db)) repl = Rest(2);
                else { s.Attach.Add(P(0)); repl = $"\"{P(0)}\"." + Rest(2); }
            }
            else if (parts.Count >= 2 && Eq(P(0), "dbo")) repl = Rest(1);
            else if (parts.Count == 2 && Eq(P(0), "sys")) { s.Views.Add(P(1)); repl = $"temp.\"sys.{P(1).ToLowerInvariant()}\""; }
            if (repl == null) { i = j; continue; }
            var n = Lexer.Lex(repl);
            t.RemoveRange(i, j - i + 1); t.InsertRange(i, n); i += n.Count - 1;
        }
    }

    // ---- functions ----
    static readonly Dictionary<string, string> NoArg = new(StringComparer.OrdinalIgnoreCase)
    {
        ["getdate"] = Now, ["sysdatetime"] = Now, ["current_timestamp"] = Now,
        ["scope_identity"] = "last_insert_rowid()", ["@@identity"] = "last_insert_rowid()", ["@@rowcount"] = "changes()",
    };
    static readonly Dictionary<string, string> Renamed = new(StringComparer.OrdinalIgnoreCase) { ["isnull"] = "ifnull" };

    static void Functions(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].K is not (K.Word or K.Var)) continue;
            if (Renamed.TryGetValue(t[i].T, out var r) && IsCall(t, i)) t[i].T = r;
            else if (NoArg.TryGetValue(t[i].T, out r))
            {
                int o = Next(t, i);
                if (o < t.Count && t[o].IsOp("(") && Next(t, o) < t.Count && t[Next(t, o)].IsOp(")")) Splice(t, i, Next(t, o), r);
                else if (t[i].K == K.Var || t[i].Is("current_timestamp")) Splice(t, i, i, r);
            }
        }
    }

    // ---- CAST / CONVERT ----
    static void Casts(Stmt s)
    {
        var t = s.T;
        for (int i = t.Count - 1; i >= 0; i--)
        {
            if (!(t[i].Is("cast", "convert") && IsCall(t, i))) continue;
            int o = Next(t, i), c = Lexer.Close(t, o);
            var inner = t.GetRange(o + 1, c - o - 1);
            string type, expr;
            int cut = TopLevel(inner, x => t[i].Is("cast") ? x.Is("as") : x.IsOp(","), last: t[i].Is("cast"));
            if (cut < 0) continue;
            if (t[i].Is("cast")) { expr = Lexer.Text(inner.Take(cut)); type = Lexer.Text(inner.Skip(cut + 1)); }
            else
            {
                type = Lexer.Text(inner.Take(cut)); var rest = inner.Skip(cut + 1).ToList();
                int c2 = TopLevel(rest, x => x.IsOp(","), false);
                expr = Lexer.Text(c2 < 0 ? rest : rest.Take(c2));
            }
            Splice(t, i, c, CastTo(type, expr));
        }
    }

    /// <summary>Index in t of the first (or last) token at paren depth 0 matching f, or -1.</summary>
    static int TopLevel(List<Tok> t, Func<Tok, bool> f, bool last)
    {
        int d = 0, found = -1;
        for (int k = 0; k < t.Count; k++)
        {
            if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--;
            else if (d == 0 && f(t[k])) { found = k; if (!last) break; }
        }
        return found;
    }

    static string CastTo(string type, string e) => SqlType.Parse(type) switch
    {
        { K: TK.Int or TK.Bit } => $"CAST({e} AS INTEGER)",
        { K: TK.Float or TK.Decimal or TK.Money } => $"CAST({e} AS REAL)",
        { K: TK.Date } => $"date({e})",
        { K: TK.DateTime } => $"strftime('%Y-%m-%d %H:%M:%f', {e})",
        { K: TK.VarBinary } => $"CAST({e} AS BLOB)",
        { K: TK.NVarChar, Size: > 0 } when type.Contains('(') => $"substr(CAST({e} AS TEXT), 1, {SqlType.Parse(type).Size})",
        _ => $"CAST({e} AS TEXT)",
    };

    // ---- TOP ----
    static void Top(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("select")) continue;
            int k = Next(t, i);
            if (k < t.Count && t[k].Is("distinct", "all")) k = Next(t, k);
            if (k >= t.Count || !t[k].Is("top")) continue;
            int n = Next(t, k), end = t[n].IsOp("(") ? Lexer.Close(t, n) : n;
            string limit = string.Concat(t.GetRange(n, end - n + 1).Select(x => x.T));
            if (Next(t, end) < t.Count && t[Next(t, end)].Is("percent")) end = Next(t, end);
            Splice(t, k, end, " ");
            int e = i + 1;
            for (int d = 0; e < t.Count; e++)
            {
                if (t[e].IsOp("(")) d++;
                else if (t[e].IsOp(")") && d-- == 0) break;
                else if (d == 0 && t[e].Is("union", "except", "intersect")) break;
            }
            t.InsertRange(e, Lexer.Lex($" LIMIT {limit} "));
        }
    }

    // ---- string concatenation with + ----
    static readonly HashSet<string> StringFns = new(StringComparer.OrdinalIgnoreCase)
    { "quotename", "ltrim", "rtrim", "trim", "upper", "lower", "left", "right", "substring", "replace", "concat", "char", "nchar",
      "str", "space", "replicate", "reverse", "stuff", "format", "group_concat" };

    static void Concat(Stmt s)
    {
        var t = s.T;
        for (bool changed = true; changed;)
        {
            changed = false;
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].IsOp("+")) continue;
                int p = Prev(t, i), n = Next(t, i);
                if (p < 0 || n >= t.Count || !(t[p].K is K.Str or K.Num or K.Var or K.Word or K.Quoted || t[p].IsOp(")"))) continue; // unary
                int ls = OperandStart(t, p), re = OperandEnd(t, n);
                bool str = IsString(t, ls, p) || IsString(t, n, re)
                    || (Prev(t, ls) >= 0 && t[Prev(t, ls)].IsOp("||")) || (Next(t, re) < t.Count && t[Next(t, re)].IsOp("||"));
                if (str) { t[i].T = "||"; changed = true; }
            }
        }
    }

    static int OperandStart(List<Tok> t, int p)
    {
        if (t[p].IsOp(")")) { p = Open(t, p); int f = Prev(t, p); return f >= 0 && t[f].K == K.Word ? f : p; }
        while (p >= 2 && t[p - 1].IsOp(".") && t[p - 2].IsIdent) p -= 2;
        return p;
    }

    static int OperandEnd(List<Tok> t, int n)
    {
        if (IsCall(t, n)) return Lexer.Close(t, Next(t, n));
        if (t[n].IsOp("(")) return Lexer.Close(t, n);
        while (n + 2 < t.Count && t[n + 1].IsOp(".") && t[n + 2].IsIdent) n += 2;
        return n;
    }

    static bool IsString(List<Tok> t, int a, int b)
    {
        if (a == b) return t[a].K == K.Str && !t[a].T.StartsWith("X'");
        var g = t.GetRange(a, b - a + 1);
        if (t[a].K == K.Word && StringFns.Contains(t[a].T)) return true;
        int o = g.FindIndex(x => x.IsOp("("));
        if (t[a].IsOp("(") || t[a].Is("cast")) return TopLevel(g.GetRange(o + 1, g.Count - o - 2), x => x.IsOp("||") || x.Is("text"), false) >= 0;
        return false;
    }

    // ---- CREATE TABLE ----
    static void CreateTable(Stmt s)
    {
        var t = s.T; var g = Lexer.Sig(t);
        if (g.Count < 3 || !g[0].Is("create") || !g[1].Is("table")) return;
        int o = t.FindIndex(x => x.IsOp("(")), c = Lexer.Close(t, o);
        var els = new List<List<Tok>> { new() };
        for (int k = o + 1, d = 0; k < c; k++)
        {
            if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--;
            if (d == 0 && t[k].IsOp(",")) els.Add(new()); else if (t[k].K != K.Ws) els[^1].Add(t[k]);
        }
        bool identity = els.Any(e => e.Any(x => x.Is("identity")));
        s.T = Lexer.Lex(Lexer.Text(t.Take(o)) + " (" + string.Join(", ", els.Select(e => Element(e, identity))) + ")");
    }

    static string Element(List<Tok> x, bool identity)
    {
        if (x.Count < 2 || x[1].Is("as")) return string.Join(" ", x.Select(y => y.T)); // untyped or computed column
        var outp = new List<string>();
        int k = 0;
        bool tableConstraint = x[0].Is("constraint", "primary", "unique", "check", "foreign", "index"), ident = false;
        SqlType type = null;
        if (!tableConstraint)
        {
            outp.Add(x[0].T);
            string name = x[1].Name.ToLowerInvariant(), args = null;
            k = 2;
            if (k < x.Count && x[k].IsOp("(")) { int c = Lexer.Close(x, k); args = string.Concat(x.Skip(k + 1).Take(c - k - 1).Select(y => y.Is("max") ? "-1" : y.T)); k = c + 1; }
            type = SqlType.Parse(name + (args != null ? $"({args})" : ""));
            ident = x.Skip(k).Any(y => y.Is("identity"));
            outp.Add(ident ? "INTEGER" : name + (args != null ? $"({args})" : ""));
        }
        for (; k < x.Count; k++)
        {
            var y = x[k];
            if (y.Is("identity")) { if (k + 1 < x.Count && x[k + 1].IsOp("(")) k = Lexer.Close(x, k + 1); }
            else if (y.Is("clustered", "nonclustered", "rowguidcol", "sparse", "asc")) { }
            else if (y.Is("not") && k + 1 < x.Count && x[k + 1].Is("for")) k += 2;
            else if (y.Is("collate")) k++;
            else if (y.Is("with", "on") && !x.Any(z => z.Is("references"))) break; // WITH (index options), ON [filegroup]
            else if (y.Is("primary") && identity) { k++; if (!ident) outp.Add("UNIQUE"); }
            else if (y.Is("default") && k + 2 < x.Count && x[k + 1].K == K.Word && x[k + 2].IsOp("("))
            { int c = Lexer.Close(x, k + 2); outp.Add("DEFAULT (" + string.Concat(x.Skip(k + 1).Take(c - k).Select(z => z.T)) + ")"); k = c; }
            else outp.Add(y.T);
        }
        if (ident) outp.Add("PRIMARY KEY AUTOINCREMENT");
        if (type?.K is TK.NVarChar or TK.Guid) outp.Add("COLLATE CI");
        return string.Join(" ", outp);
    }

    // ---- select list (for result column types and names) ----
    static List<Item> SelectItems(List<Tok> toks)
    {
        var t = Lexer.Sig(toks); var items = new List<Item>();
        int i = 0;
        for (int d = 0; i < t.Count; i++) { if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--; else if (d == 0 && t[i].Is("select")) break; }
        if (i >= t.Count) return items;
        i++;
        if (i < t.Count && t[i].Is("distinct", "all")) i++;
        if (i < t.Count && t[i].Is("top")) { i++; if (i < t.Count && t[i].IsOp("(")) i = Lexer.Close(t, i); i++; if (i < t.Count && t[i].Is("percent")) i++; }
        var cur = new List<Tok>();
        for (int d = 0; i <= t.Count; i++)
        {
            bool end = i == t.Count || (d == 0 && (t[i].Is("from", "into", "where", "group", "order", "having", "union", "except", "intersect", "option", "for") || t[i].IsOp(";")));
            if (end || (d == 0 && t[i].IsOp(",")))
            {
                if (cur.Count > 0) items.Add(ItemOf(cur));
                cur = new(); if (end) break; continue;
            }
            if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--;
            cur.Add(t[i]);
        }
        return items;
    }

    static Item ItemOf(List<Tok> e)
    {
        bool alias = false;
        if (e.Count >= 3 && e[^2].Is("as")) { alias = true; e = e[..^2]; }
        else if (e.Count >= 2 && e[^1].IsIdent && !e[^1].Is("end", "null") && (e[^2].IsIdent || e[^2].IsOp(")") || e[^2].K is K.Str or K.Num or K.Var)) { alias = true; e = e[..^1]; }
        bool star = e[^1].IsOp("*") && (e.Count == 1 || e[^2].IsOp("."));
        bool column = e.Select((x, k) => k % 2 == 0 ? x.IsIdent : x.IsOp(".")).All(b => b) && e.Count % 2 == 1;
        string hint = null;
        if (e.Count >= 3 && e[0].K == K.Word && e[1].IsOp("(") && Lexer.Close(e, 1) == e.Count - 1)
        {
            var inner = e.GetRange(2, e.Count - 3);
            var f = e[0].T.ToLowerInvariant();
            hint = f switch
            {
                "getdate" or "sysdatetime" or "getutcdate" => "datetime",
                "count" => "int",
                "count_big" => "bigint",
                "scope_identity" => "decimal(38,0)",
                "cast" when TopLevel(inner, x => x.Is("as"), true) is var a and >= 0 => Lexer.Text(inner.Skip(a + 1)),
                "convert" when TopLevel(inner, x => x.IsOp(","), false) is var a and >= 0 => Lexer.Text(inner.Take(a)),
                _ => null,
            };
        }
        else if (e.Count == 1 && e[0].Is("current_timestamp")) hint = "datetime";
        return new Item(hint, alias || column || star, star);
    }
}
