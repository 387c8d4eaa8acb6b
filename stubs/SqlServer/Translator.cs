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
    public ISet<string> TableVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // table variables of the batch (DECLARE @t TABLE)
    public string OutputInto;                                                  // OUTPUT ... INTO: INSERT for each RETURNING row (values @0, @1, ...)
    public string Probe;                                                       // the statement with aggregate calls replaced by their argument (result typing)
    public string Sql => Lexer.Text(T);
}

/// <summary>A select-list item: type hint from its construct (T-SQL type name or null), whether SQL Server names the column, whether it is a star,
/// and the aggregate (sum, avg, min, max) whose result type follows its argument's type.</summary>
public record Item(string Hint, bool Named, bool Star, string Agg = null);

public static class Translator
{
    internal const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The rewrite rules, in order. Add new constructs here.</summary>
    public static readonly (string Name, Action<Stmt> Apply)[] Rules =
    [
        ("user functions: [dbo.]f(args) -> (body of f with its @parameters replaced by (arg))", UserFunctions),
        ("names: dbo.x -> x, Db.dbo.x / Db..x -> attached Db.x, #t -> temp.\"#t\", sys.v -> computed catalog table", Names),
        ("table variables: DECLARE @t [AS] TABLE (...) -> CREATE TABLE temp.\"@t\" (dropped after the batch), @t -> temp.\"@t\"", TableVariables),
        ("functions: isnull -> ifnull, getdate() -> local time text, scope_identity()/@@identity -> last_insert_rowid()", Functions),
        ("APPLY: OUTER APPLY (SELECT TOP 1 ...) a -> a.col becomes a scalar subquery; APPLY of a table -> CROSS JOIN / LEFT JOIN ... ON 1", Apply),
        ("(SELECT x ... FOR XML PATH('r')) -> (SELECT group_concat(<r>x</r>) FROM (SELECT ...)), values as XML text (binary as base64); STUFF is a function", ForXmlPath),
        ("DATEADD(part, n, d) / DATEDIFF(part, a, b) -> dateadd('part', n, d) / datediff('part', a, b)", DateParts),
        ("CAST(x AS t) / CONVERT(t, x) -> SQLite storage form of t", Casts),
        ("TOP n / TOP (n) -> LIMIT n at the end of that SELECT", Top),
        ("string + string -> ||", Concat),
        ("UPDATE a SET ... FROM t a [, x | JOIN x ON c] WHERE w -> UPDATE t AS a SET ... [FROM x] WHERE [c AND] w", UpdateFrom),
        ("OUTPUT inserted.c|deleted.c [INTO t (cols)] -> RETURNING c (and the rows inserted into t)", Output),
        ("CREATE TABLE with SQL Server types: IDENTITY, (max), collation CI on text columns, DEFAULT f()", CreateTable),
        ("TRUNCATE TABLE x -> DELETE FROM x", s => { var g = Lexer.Sig(s.T); if (g.Count > 1 && g[0].Is("truncate") && g[1].Is("table")) { g[0].T = "DELETE"; g[1].T = "FROM"; } }),
        ("col = '' in a condition -> also true for a number 0 (SQL Server converts '' to 0 for a number)", EmptyString),
        ("ORDER BY col naming a select-list item t.col -> ORDER BY t.col (SQL Server looks in the select list first)", OrderBySelected),
    ];

    public static Stmt Translate(List<Tok> toks, string db, Func<string, (string[] Params, string Body)?> fn = null, ISet<string> tableVars = null, bool probe = true)
    {
        var s = new Stmt { T = toks.Select(x => new Tok(x.K, x.T)).ToList(), Db = db, Items = SelectItems(toks), Fn = fn ?? (_ => null) };
        if (tableVars != null) s.TableVars = tableVars;
        foreach (var r in Rules) r.Apply(s);
        if (probe && s.Items.Any(x => x.Agg != null)) s.Probe = Translate(AggregateArguments(toks), db, fn, s.TableVars, false).Sql;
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
            if (Next(t, j) >= t.Count || !t[Next(t, j)].IsOp("(") || s.Fn(t[j].Name) is not var (ps, body)) continue;
            // Every expansion in the statement is counted, and the statement fails after 1000
            // expansions in total. The message names SQL Server's limit of 32, which SQL Server
            // applies to nesting depth rather than to a count of calls.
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
                // @@rowcount becomes SQLite's changes(), which counts only the rows changed by the
                // last INSERT, UPDATE or DELETE; SQL Server's @@ROWCOUNT also counts the rows a
                // SELECT returns. getdate() and its kin become local time as text rather than a
                // datetime value.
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
                // Anything after the second argument of CONVERT, such as the style, is dropped, so
                // the result never follows SQL Server's date or number formatting styles.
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

    /// <summary>
    /// Decimal and money become REAL, a binary float, where SQL Server keeps exact decimals. A type
    /// of the NVarChar kind named without a length is not cut here, whereas SQL Server's CAST and
    /// CONVERT cut such a string to 30 characters.
    /// </summary>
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
            // PERCENT is dropped, so TOP n PERCENT returns n rows, unlike SQL Server, which
            // returns n percent of the rows.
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
            // The seed and increment of IDENTITY(seed, increment) are skipped, so numbering
            // follows SQLite's AUTOINCREMENT, starting at 1 and stepping by 1, whatever seed and
            // step SQL Server would use.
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
        // Every column of the NVarChar or Guid kind gets collation CI, and any COLLATE clause was
        // skipped above. A case-sensitive collation named in the definition is therefore not
        // honored as it would be in SQL Server.
        if (type?.K is TK.NVarChar or TK.Guid) outp.Add("COLLATE CI");
        return string.Join(" ", outp);
    }

    // ---- table variables ----
    static void TableVariables(Stmt s)
    {
        var t = s.T; var g = Lexer.Sig(t);
        if (g.Count > 3 && g[0].Is("declare") && g[1].K == K.Var && (g[2].Is("table") || (g[2].Is("as") && g[3].Is("table"))))
        {
            s.TableVars.Add(g[1].T);
            Splice(t, 0, t.FindIndex(x => x.IsOp("(")) - 1, $"CREATE TABLE temp.\"{g[1].T}\" ");
        }
        for (int i = 0; i < t.Count; i++)
            if (t[i].K == K.Var && s.TableVars.Contains(t[i].T)) Splice(t, i, i, $"temp.\"{t[i].T}\"");
    }

    // ---- APPLY ----
    static readonly string[] AfterSource = ["where", "group", "order", "having", "outer", "cross", "join", "inner", "left", "right", "full", "union", "except", "intersect", "option", "on", "for"];

    static void Apply(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
        {
            int kind = Prev(t, i);
            if (!t[i].Is("apply") || kind < 0 || !t[kind].Is("outer", "cross")) continue;
            int src = Next(t, i), end = src;
            if (t[src].IsOp("(")) end = Lexer.Close(t, src);
            else { while (end + 2 < t.Count && t[end + 1].IsOp(".")) end += 2; if (IsCall(t, end)) end = Lexer.Close(t, Next(t, end)); }
            int alias = Next(t, end);
            if (alias < t.Count && t[alias].Is("as")) alias = Next(t, alias);
            bool named = alias < t.Count && t[alias].IsIdent && !t[alias].Is(AfterSource);
            int last = named ? alias : end, sel = Next(t, src);
            if (t[kind].Is("outer") && named && t[src].IsOp("(") && t[sel].Is("select") && TopOne(t, sel))
            {
                // at most one row, NULLs when none: each alias.col is the subquery selecting that column
                var (items, from) = SelectList(t, sel);
                string head = Lexer.Text(t.GetRange(sel, items[0].A - sel)), rest = Lexer.Text(t.GetRange(from, end - from)), name = t[alias].Name;
                var cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var (a, b, n) in items.Select(x => Named(t, x.A, x.B))) if (n != null) cols.TryAdd(n, Lexer.Text(t.GetRange(a, b - a + 1)));
                t.RemoveRange(kind, last - kind + 1);
                for (int k = 0; k + 2 < t.Count; k++)
                    if (t[k].IsIdent && Eq(t[k].Name, name) && (k == 0 || !t[k - 1].IsOp(".")) && t[k + 1].IsOp(".") && cols.TryGetValue(t[k + 2].Name, out var e))
                    { var sub = Lexer.Lex($"({head} {e} {rest})"); t.RemoveRange(k, 3); t.InsertRange(k, sub); k += sub.Count - 1; }
                i = kind - 1;
            }
            else
            {
                // a table, table variable or uncorrelated query: a join
                if (t[kind].Is("outer")) t.InsertRange(last + 1, Lexer.Lex(" ON 1"));
                t[kind].T = t[kind].Is("outer") ? "LEFT" : "CROSS"; t[i].T = "JOIN";
            }
        }
    }

    static bool TopOne(List<Tok> t, int sel)
    {
        int k = Next(t, sel);
        if (k < t.Count && t[k].Is("distinct", "all")) k = Next(t, k);
        if (k >= t.Count || !t[k].Is("top")) return false;
        k = Next(t, k); if (k < t.Count && t[k].IsOp("(")) k = Next(t, k);
        return k < t.Count && t[k].T == "1";
    }

    // ---- FOR XML PATH ----
    static void ForXmlPath(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("for") || Next(t, i) >= t.Count || !t[Next(t, i)].Is("xml")) continue;
            int o = i;
            for (int d = 0; o >= 0; o--) { if (t[o].IsOp(")")) d++; else if (t[o].IsOp("(") && d-- == 0) break; }
            int sel = Next(t, o), p = Next(t, Next(t, i)), c = o < 0 ? t.Count : Lexer.Close(t, o);
            // Only FOR XML PATH inside a parenthesized SELECT is translated. A top-level FOR XML,
            // or the RAW, AUTO or EXPLICIT mode, raises error 50000, though SQL Server accepts
            // them.
            if (o < 0 || !t[sel].Is("select") || !t[p].Is("path")) throw new SqlError(50000, "Only a subquery with FOR XML PATH is supported by this SQL Server stand-in.");
            string row = "row"; int q = Next(t, p);
            if (q < c && t[q].IsOp("(")) row = t[Next(t, q)].T[1..^1].Replace("''", "'");
            var (items, from) = SelectList(t, sel);
            var cols = items.Select(x => Named(t, x.A, x.B)).Select(x =>
            {
                var e = $"xml_text({Lexer.Text(t.GetRange(x.A, x.B - x.A + 1))})";
                return x.Name == null ? e : $"'<{x.Name}>' || {e} || '</{x.Name}>'";
            });
            var v = $"concat({string.Join(", ", cols)})";
            v = row == "" ? $"nullif({v}, '')" : $"'<{row}>' || {v} || '</{row}>'";
            Splice(t, sel, c - 1, $"SELECT group_concat(v, '') FROM (SELECT {v} AS v {Lexer.Text(t.GetRange(from, i - from))})");
            i = o;
        }
    }

    // ---- DATEADD / DATEDIFF: the date part becomes a string argument of the functions registered in Catalog ----
    static void DateParts(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
            if (t[i].Is("dateadd", "datediff") && IsCall(t, i) && Next(t, Next(t, i)) is var a && a < t.Count && t[a].K == K.Word)
                t[a] = new Tok(K.Str, $"'{t[a].T}'");
    }

    // ---- UPDATE ... FROM ----
    static void UpdateFrom(Stmt s)
    {
        var t = s.T;
        int u = t.FindIndex(x => x.K != K.Ws), target = u < 0 ? 0 : Next(t, u), set = Next(t, target);
        if (u < 0 || !t[u].Is("update") || set >= t.Count || !t[set].Is("set")) return;
        int from = -1, where = -1, end = t.Count;
        for (int k = set, d = 0; k < t.Count; k++)
        {
            if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--;
            else if (d == 0 && t[k].Is("from") && from < 0) from = k;
            else if (d == 0 && t[k].Is("where") && where < 0) where = k;
            else if (d == 0 && t[k].Is("option")) { end = k; break; }
        }
        if (from < 0) return;
        int n = Next(t, from), ne = n;
        while (ne + 2 < t.Count && t[ne + 1].IsOp(".")) ne += 2;
        int al = Next(t, ne);
        if (al < t.Count && t[al].Is("as")) al = Next(t, al);
        bool named = al < t.Count && t[al].IsIdent && !t[al].Is(AfterSource);
        if (!Eq(t[named ? al : ne].Name, t[target].Name)) return; // the target is not a source of FROM: SQLite's own UPDATE ... FROM
        int fromEnd = where >= 0 ? where : end, r = Next(t, named ? al : ne);
        string cond = null, fromText = "", updated = $"{Lexer.Text(t.GetRange(n, ne - n + 1))} AS {t[named ? al : ne].T}";
        if (r < fromEnd && t[r].IsOp(",")) fromText = "FROM " + Lexer.Text(t.GetRange(r + 1, fromEnd - r - 1));
        else if (r < fromEnd)
        {
            int j = t[r].Is("inner") ? Next(t, r) : r, on = -1, ce = fromEnd;
            // An UPDATE whose FROM uses a LEFT, RIGHT, FULL or CROSS JOIN raises error 50000 here,
            // though SQL Server accepts those joins.
            if (!t[j].Is("join")) throw new SqlError(50000, "UPDATE ... FROM: only inner joins to the updated table are supported by this SQL Server stand-in.");
            for (int k = j, d = 0; k < fromEnd; k++)
            {
                if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--;
                else if (d == 0 && on < 0 && t[k].Is("on")) on = k;
                else if (d == 0 && on >= 0 && t[k].Is("join", "inner", "left", "right", "full", "cross")) { ce = k; break; }
            }
            cond = Lexer.Text(t.GetRange(on + 1, ce - on - 1));
            fromText = "FROM " + Lexer.Text(t.GetRange(Next(t, j), on - Next(t, j))) + " " + Lexer.Text(t.GetRange(ce, fromEnd - ce));
        }
        if (cond != null && where >= 0) { t.Insert(end, new Tok(K.Op, ")")); Splice(t, where, where, $"WHERE ({cond}) AND ("); }
        else if (cond != null) t.InsertRange(fromEnd, Lexer.Lex($" WHERE {cond} "));
        Splice(t, from, fromEnd - 1, fromText + " ");
        for (int k = Next(t, set), d = 0, item = k; k < from; k++) // SET a.col = ... -> SET col = ...
        {
            if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--;
            else if (d == 0 && t[k].IsOp(",")) item = Next(t, k);
            else if (k == item && k + 2 < from && t[k].IsIdent && t[k + 1].IsOp(".") && t[k + 2].IsIdent && t[Next(t, k + 2)].IsOp("=")) { t.RemoveRange(k, 2); from -= 2; }
        }
        Splice(t, target, target, updated);
    }

    // ---- OUTPUT [INTO] ----
    static void Output(Stmt s)
    {
        var t = s.T; var g = Lexer.Sig(t);
        if (g.Count == 0 || !g[0].Is("insert", "update", "delete")) return;
        int o = -1, into = -1, stop = t.Count;
        for (int k = 0, d = 0; k < t.Count && o < 0; k++) { if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--; else if (d == 0 && t[k].Is("output")) o = k; }
        if (o < 0) return;
        for (int k = o + 1, d = 0; k < t.Count; k++)
        {
            if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")")) d--;
            else if (d == 0 && into < 0 && t[k].Is("into")) into = k;
            else if (d == 0 && t[k].Is("values", "select", "default", "from", "where", "exec", "execute", "option")) { stop = k; break; }
        }
        var cols = t.GetRange(o + 1, (into < 0 ? stop : into) - o - 1);
        for (int k = cols.Count - 2; k >= 0; k--)
            if (cols[k].Is("inserted", "deleted") && cols[k + 1].IsOp("."))
            {
                // SQL Server returns an updated row's old values through deleted.col; here that
                // raises error 50000.
                if (cols[k].Is("deleted") && g[0].Is("update")) throw new SqlError(50000, "OUTPUT deleted.* of an UPDATE is not supported by this SQL Server stand-in.");
                cols.RemoveRange(k, 2);
            }
        if (into >= 0)
            s.OutputInto = $"INSERT INTO {Lexer.Text(t.GetRange(into + 1, stop - into - 1))} VALUES ({string.Join(", ", Enumerable.Range(0, 1 + cols.Count(x => x.IsOp(","))).Select(k => "@" + k))})";
        var returning = " RETURNING " + Lexer.Text(cols);
        Splice(t, o, stop - 1, " ");
        t.AddRange(Lexer.Lex(returning));
    }

    /// <summary>The select list of the SELECT at t[i]: each item's token range, and the index where the list ends.</summary>
    static (List<(int A, int B)> Items, int End) SelectList(List<Tok> t, int i)
    {
        int k = Next(t, i);
        if (k < t.Count && t[k].Is("distinct", "all")) k = Next(t, k);
        if (k < t.Count && t[k].Is("top"))
        {
            k = Next(t, k); if (k < t.Count && t[k].IsOp("(")) k = Lexer.Close(t, k);
            k = Next(t, k); if (k < t.Count && t[k].Is("percent")) k = Next(t, k);
        }
        var items = new List<(int, int)>(); int a = k;
        for (int d = 0; k < t.Count; k++)
        {
            if (t[k].IsOp("(")) d++;
            else if (t[k].IsOp(")")) { if (d-- == 0) break; }
            else if (d == 0 && (t[k].Is("from", "into", "where", "group", "order", "having", "union", "except", "intersect", "option", "for") || t[k].IsOp(";"))) break;
            else if (d == 0 && t[k].IsOp(",")) { items.Add((a, k - 1)); a = k + 1; }
        }
        items.Add((a, k - 1));
        return (items, k);
    }

    /// <summary>A select item's expression (token range, alias cut off) and the column name SQL Server gives it (null when unnamed).</summary>
    static (int A, int B, string Name) Named(List<Tok> t, int a, int b)
    {
        while (b > a && t[b].K == K.Ws) b--;
        while (a < b && t[a].K == K.Ws) a++;
        int q = Prev(t, b);
        if (q > a && t[b].IsIdent && t[q].Is("as")) return (a, Prev(t, q), t[b].Name);
        if (q >= a && t[b].IsIdent && !t[b].Is("end", "null") && (t[q].IsIdent || t[q].IsOp(")") || t[q].K is K.Str or K.Num or K.Var)) return (a, q, t[b].Name);
        var g = Lexer.Sig(t.GetRange(a, b - a + 1));
        bool column = g.Count % 2 == 1 && !t[b].Is("null") && g.Select((x, k) => k % 2 == 0 ? x.IsIdent : x.IsOp(".")).All(z => z);
        return (a, b, column ? t[b].Name : null);
    }

    /// <summary>The statement with each aggregate item sum/avg/min/max(x) of its select list replaced by x (to learn x's declared type).</summary>
    static List<Tok> AggregateArguments(List<Tok> toks)
    {
        var t = toks.Select(x => new Tok(x.K, x.T)).ToList();
        int i = 0;
        for (int d = 0; i < t.Count; i++) { if (t[i].IsOp("(")) d++; else if (t[i].IsOp(")")) d--; else if (d == 0 && t[i].Is("select")) break; }
        var (items, _) = SelectList(t, i);
        for (int n = items.Count - 1; n >= 0; n--)
        {
            var (a, b, _) = Named(t, items[n].A, items[n].B);
            if (!(t[a].Is("sum", "avg", "min", "max") && IsCall(t, a) && Lexer.Close(t, Next(t, a)) == b)) continue;
            int arg = Next(t, Next(t, a));
            if (t[arg].Is("distinct", "all")) arg = Next(t, arg);
            t.RemoveAt(b); t.RemoveRange(a, arg - a);
        }
        return t;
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
                "count" or "datediff" => "int",
                "dateadd" => "datetime",
                "count_big" => "bigint",
                "scope_identity" => "decimal(38,0)",
                "cast" when TopLevel(inner, x => x.Is("as"), true) is var a and >= 0 => Lexer.Text(inner.Skip(a + 1)),
                "convert" when TopLevel(inner, x => x.IsOp(","), false) is var a and >= 0 => Lexer.Text(inner.Take(a)),
                _ => null,
            };
        }
        else if (e.Count == 1 && e[0].Is("current_timestamp")) hint = "datetime";
        string agg = e.Count >= 3 && e[0].Is("sum", "avg", "min", "max") && e[1].IsOp("(") && Lexer.Close(e, 1) == e.Count - 1 ? e[0].T.ToLowerInvariant() : null;
        return new Item(hint, alias || column || star, star, agg);
    }

    // ---- col = '' ----
    static void EmptyString(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
        {
            int p = Prev(t, i), n = Next(t, i);
            if (!t[i].IsOp("=") || p < 0 || n >= t.Count || t[n].T != "''" || !t[p].IsIdent) continue;
            int a = OperandStart(t, p), b = Prev(t, a);
            if (b < 0 || !(t[b].Is("when", "where", "and", "or", "on", "not", "having") || t[b].IsOp("("))) continue; // not SET col = ''
            var x = Lexer.Text(t.GetRange(a, p - a + 1));
            var e = Lexer.Lex($"({x} = '' OR typeof({x}) IN ('integer', 'real') AND {x} = 0)");
            t.RemoveRange(a, n - a + 1); t.InsertRange(a, e); i = a + e.Count - 1;
        }
    }

    // ---- ORDER BY a select-list column ----
    static void OrderBySelected(Stmt s)
    {
        var t = s.T;
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("select")) continue;
            var (items, end) = SelectList(t, i);
            var cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (a, b) in items)
            {
                var x = Lexer.Sig(t.GetRange(a, b - a + 1));
                if (x.Count == 3 && x[0].IsIdent && x[1].IsOp(".") && x[2].IsIdent) cols.TryAdd(x[2].Name, Lexer.Text(x));
            }
            int k = end;
            for (int d = 0; k < t.Count; k++)
            {
                if (t[k].IsOp("(")) d++; else if (t[k].IsOp(")") && d-- == 0) break;
                else if (d == 0 && (t[k].Is("union", "except", "intersect") || t[k].IsOp(";"))) break;
                else if (d == 0 && t[k].Is("order")) break;
            }
            if (k >= t.Count || !t[k].Is("order")) continue;
            for (int d = 0, n = Next(t, Next(t, k)); n < t.Count; n = Next(t, n))
            {
                if (t[n].IsOp("(")) d++; else if (t[n].IsOp(")") && d-- == 0) break;
                else if (d == 0 && (t[n].Is("limit", "offset", "for", "option") || t[n].IsOp(";"))) break;
                else if (d == 0 && t[n].IsIdent && !t[n - 1].IsOp(".") && !(n + 1 < t.Count && t[n + 1].IsOp(".")) && cols.TryGetValue(t[n].Name, out var q))
                { var e = Lexer.Lex(q); t.RemoveAt(n); t.InsertRange(n, e); n += e.Count - 1; }
            }
        }
    }
}
