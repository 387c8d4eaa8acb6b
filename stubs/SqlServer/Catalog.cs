// Stand-in for Microsoft SQL Server: catalog views (sys.sysdatabases, sys.columns)
// and built-in functions (OBJECT_ID, HAS_DBACCESS, QUOTENAME, CHARINDEX, STUFF, DATEADD, DATEDIFF, FOR XML text), computed from the stand-in's own state.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Catalog
{
    static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>Stable object id: a hash of the lower-case object name.</summary>
    public static int ObjectId(string name)
    {
        // Ids are a hash of the lower-cased name alone, so a name gets the same id in every
        // database and across restarts; SQL Server allocates object ids per database.
        uint h = 2166136261;
        foreach (char c in name.ToLowerInvariant()) h = (h ^ c) * 16777619;
        return (int)(h & 0x3FFFFFFF) | 0x100;
    }

    /// <summary>Catalog views: column DDL and rows. Filled into temp."sys.NAME" before a statement that uses them.</summary>
    static readonly Dictionary<string, (string Ddl, Func<Engine, IEnumerable<object[]>> Rows)> Views = new(StringComparer.OrdinalIgnoreCase)
    {
        ["sysdatabases"] = ("name nvarchar(128) COLLATE CI, dbid smallint", e => Admin.Databases(e.Dir).Select(d => new object[] { d.Name, d.Id })),
        ["columns"] = ("object_id int, name nvarchar(128) COLLATE CI, column_id int, system_type_id tinyint, user_type_id int, max_length smallint, " +
                       "precision tinyint, scale tinyint, is_nullable bit, is_identity bit", Columns),
    };

    public static void Fill(Engine e, string view)
    {
        // Only sys.sysdatabases and sys.columns exist here, each with a subset of SQL Server's
        // columns; any other sys view fails with error 208.
        if (!Views.TryGetValue(view, out var v)) throw new SqlError(208, $"Invalid object name 'sys.{view}'.");
        var t = $"temp.\"sys.{view.ToLowerInvariant()}\"";
        e.Exec($"CREATE TABLE IF NOT EXISTS {t} ({v.Ddl}); DELETE FROM {t};");
        foreach (var row in v.Rows(e).ToList())
            e.Query($"INSERT INTO {t} VALUES ({string.Join(",", row.Select((_, i) => "@" + i))})", row);
    }

    static IEnumerable<object[]> Objects(Engine e) =>
        e.Query("SELECT name, type FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite%'")
         .Select(r => new object[] { ObjectId((string)r[0]), r[0], (string)r[1] == "table" ? "U" : "V", (string)r[1] == "table" ? "USER_TABLE" : "VIEW" });

    static readonly Dictionary<string, int> TypeIds = new()
    {
        ["nvarchar"] = 231, ["nchar"] = 239, ["varchar"] = 167, ["char"] = 175, ["text"] = 35, ["ntext"] = 99, ["int"] = 56, ["integer"] = 56,
        ["bigint"] = 127, ["smallint"] = 52, ["tinyint"] = 48, ["bit"] = 104, ["float"] = 62, ["real"] = 59, ["decimal"] = 106, ["numeric"] = 108,
        ["money"] = 60, ["smallmoney"] = 122, ["datetime"] = 61, ["smalldatetime"] = 58, ["date"] = 40, ["time"] = 41, ["datetime2"] = 42,
        ["varbinary"] = 165, ["binary"] = 173, ["image"] = 34, ["uniqueidentifier"] = 36, ["xml"] = 241,
    };

    static IEnumerable<object[]> Columns(Engine e)
    {
        foreach (var o in Objects(e).ToList())
        {
            var sql = e.Query("SELECT sql FROM main.sqlite_master WHERE name=@0", o[1]).FirstOrDefault()?[0] as string ?? "";
            foreach (var c in e.Query($"SELECT cid, name, type, \"notnull\", pk FROM pragma_table_info(@0)", o[1]))
            {
                var decl = ((string)c[2]).ToLowerInvariant(); var name = decl.Split('(')[0].Trim();
                var t = SqlType.Parse(decl) ?? new SqlType(TK.NVarChar, 4000);
                bool ident = (long)c[4] == 1 && name == "integer" && sql.Contains("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase);
                int len = t.K switch
                {
                    TK.NVarChar or TK.VarBinary => t.Size < 0 ? -1 : name.StartsWith('n') ? 2 * t.Size : t.Size,
                    TK.Decimal => t.Prec <= 9 ? 5 : t.Prec <= 19 ? 9 : t.Prec <= 28 ? 13 : 17,
                    _ => t.Size,
                };
                yield return [o[0], c[1], (long)c[0] + 1, TypeIds.GetValueOrDefault(name, 231), TypeIds.GetValueOrDefault(name, 231), len, t.Prec, t.Scale, (long)c[3] == 0 ? 1 : 0, ident ? 1 : 0];
            }
        }
    }

    /// <summary>Splits a T-SQL multi-part name ("[db]..[x]", "dbo.t") into its parts (empty parts kept).</summary>
    public static List<string> Parts(string name)
    {
        var parts = new List<string> { "" };
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (c == '.') parts.Add("");
            else if (c is '[' or '"')
            {
                char end = c == '[' ? ']' : '"';
                for (i++; i < name.Length; i++)
                    if (name[i] == end) { if (i + 1 < name.Length && name[i + 1] == end) { parts[^1] += end; i++; } else break; }
                    else parts[^1] += name[i];
            }
            else parts[^1] += c;
        }
        return parts.Select(p => p.Trim()).ToList();
    }

    /// <summary>OBJECT_ID('[db].[schema].name', type): looks into that database's schema (or the session's temp tables).</summary>
    static object ObjectIdOf(Engine e, string name, string type)
    {
        if (name == null) return null;
        var p = Parts(name); var obj = p[^1]; var db = p.Count >= 3 ? p[^3] : "";
        // Only no type, U, V and P are looked up; any other type, such as a function type, gives
        // NULL here, and P finds only names in Procedures.Handlers.
        string kinds = (type ?? "").Trim().ToUpperInvariant() switch { "" => "'table','view'", "U" => "'table'", "V" => "'view'", "P" => null, _ => "" };
        if (kinds == null) return Procedures.Handlers.ContainsKey(obj) ? ObjectId(obj) : null;
        if (kinds == "") return null;
        bool found;
        if (obj.StartsWith('#')) found = e.Query("SELECT 1 FROM temp.sqlite_master WHERE name=@0", obj).Count > 0;
        else if (db == "" || Eq(db, e.Db)) found = e.Query($"SELECT 1 FROM main.sqlite_master WHERE type IN ({kinds}) AND name=@0 COLLATE NOCASE", obj).Count > 0;
        else
        {
            var real = Admin.Find(e.Dir, db);
            if (real == null || Admin.IsMaster(real)) return null;
            using var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Admin.DbPath(e.Dir, real), Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = $"SELECT 1 FROM sqlite_master WHERE type IN ({kinds}) AND name=$n COLLATE NOCASE";
            cmd.Parameters.AddWithValue("$n", obj);
            found = cmd.ExecuteScalar() != null;
        }
        return found ? ObjectId(obj) : null;
    }

    static string Quote(string s, string q) => s == null ? null : q switch
    {
        "'" => "'" + s.Replace("'", "''") + "'", "\"" => "\"" + s.Replace("\"", "\"\"") + "\"", _ => "[" + s.Replace("]", "]]") + "]",
    };

    /// <summary>Registers the CI collation and the built-in functions on the session's connection.</summary>
    public static void Register(Engine e)
    {
        var c = e.Conn;
        c.CreateCollation("CI", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        c.CreateFunction<string, object>("object_id", n => ObjectIdOf(e, n, null), false);
        c.CreateFunction<string, string, object>("object_id", (n, t) => ObjectIdOf(e, n, t), false);
        c.CreateFunction<string, object>("has_dbaccess", n => n == null || Admin.Find(e.Dir, n) == null ? null : Admin.CanOpen(e.Dir, e.Login, n) ? 1 : 0, false);
        // Any quote character other than ' or " gives brackets here, and length is not checked;
        // SQL Server returns NULL for an unsupported character or input over 128 characters.
        c.CreateFunction<string, string>("quotename", s => Quote(s, "["), true);
        c.CreateFunction<string, string, string>("quotename", (s, q) => Quote(s, q), true);
        // Matching here always ignores case; SQL Server compares by the collation in effect, so
        // results differ under a case-sensitive collation.
        c.CreateFunction<string, string, object>("charindex", (n, h) => n == null || h == null ? null : (long)(h.IndexOf(n, StringComparison.OrdinalIgnoreCase) + 1), true);
        c.CreateFunction<string, long?, long?, string, string>("stuff", Stuff, true);
        c.CreateFunction<object, string>("xml_text", v => v switch // a value in FOR XML PATH output
        {
            null or DBNull => null, byte[] b => Convert.ToBase64String(b),
            _ => SqlType.ToText(v).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"),
        }, true);
        c.CreateFunction<string, long?, object, object>("dateadd", DateAdd, true);
        c.CreateFunction<string, object, object, object>("datediff", DateDiff, true);
    }

    /// <summary>STUFF(s, start, length, replacement): NULL for a start outside s or a negative length.</summary>
    static string Stuff(string s, long? start, long? length, string repl)
    {
        if (s == null || start is not long a || length is not long n || a < 1 || a > s.Length || n < 0) return null;
        return s[..(int)(a - 1)] + repl + s[(int)(a - 1 + Math.Min(n, s.Length - a + 1))..];
    }

    /// <summary>
    /// Date parts that SQL Server accepts, such as microsecond, nanosecond and iso_week, raise
    /// error 155 here.
    /// </summary>
    static string DatePart(string p) => p.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "year", "quarter" or "qq" or "q" => "quarter", "month" or "mm" or "m" => "month",
        "dayofyear" or "dy" or "y" or "day" or "dd" or "d" or "weekday" or "dw" or "w" => "day", "week" or "wk" or "ww" => "week",
        "hour" or "hh" => "hour", "minute" or "mi" or "n" => "minute", "second" or "ss" or "s" => "second", "millisecond" or "ms" => "millisecond",
        _ => throw new SqlError(155, $"'{p}' is not a recognized datepart option."),
    };

    /// <summary>DATEADD: a date ('yyyy-MM-dd') stays a date; months keep the day or clamp it to the month's end, as SQL Server does.</summary>
    static object DateAdd(string p, long? n, object d)
    {
        if (n is not long k || SqlType.ToDateTime(d) is not DateTime x) return null;
        var r = DatePart(p) switch
        {
            "year" => x.AddYears((int)k), "quarter" => x.AddMonths(3 * (int)k), "month" => x.AddMonths((int)k), "week" => x.AddDays(7 * k),
            "day" => x.AddDays(k), "hour" => x.AddHours(k), "minute" => x.AddMinutes(k), "second" => x.AddSeconds(k), _ => x.AddMilliseconds(k),
        };
        return d is string s && s.Trim().Length == 10 && r.TimeOfDay == TimeSpan.Zero ? r.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : r.ToString(SqlType.DateTimeFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>DATEDIFF: the number of date-part boundaries crossed from a to b (weeks start on Sunday).</summary>
    static object DateDiff(string p, object a, object b)
    {
        // Results are returned as a long with no range check, where SQL Server's DATEDIFF raises
        // an error when its int result overflows.
        if (SqlType.ToDateTime(a) is not DateTime x || SqlType.ToDateTime(b) is not DateTime y) return null;
        long U(DateTime d, long unit) => d.Ticks / unit;
        return DatePart(p) switch
        {
            "year" => y.Year - x.Year, "quarter" => y.Year * 4 + (y.Month - 1) / 3 - (x.Year * 4 + (x.Month - 1) / 3), "month" => y.Year * 12 + y.Month - (x.Year * 12 + x.Month),
            "week" => (U(y, TimeSpan.TicksPerDay) - (int)y.DayOfWeek - U(x, TimeSpan.TicksPerDay) + (int)x.DayOfWeek) / 7,
            "day" => U(y, TimeSpan.TicksPerDay) - U(x, TimeSpan.TicksPerDay), "hour" => U(y, TimeSpan.TicksPerHour) - U(x, TimeSpan.TicksPerHour),
            "minute" => U(y, TimeSpan.TicksPerMinute) - U(x, TimeSpan.TicksPerMinute), "second" => U(y, TimeSpan.TicksPerSecond) - U(x, TimeSpan.TicksPerSecond),
            _ => U(y, TimeSpan.TicksPerMillisecond) - U(x, TimeSpan.TicksPerMillisecond),
        };
    }
}
