// Stand-in for Microsoft SQL Server: server-level state (SQL logins, databases with their dbid, user mappings),
// kept in DIR/master.db and read fresh on every use so that changes made while the server runs are seen.
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public static class Admin
{
    public static bool IsMaster(string db) => string.Equals(db, "master", StringComparison.OrdinalIgnoreCase);
    public static string DbPath(string dir, string db) => Path.Combine(dir, db + ".db");

    static List<object[]> Q(string dir, string sql, params object[] args)
    {
        Directory.CreateDirectory(dir);
        using var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(dir, "master.db"), Pooling = false }.ToString());
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = """
            CREATE TABLE IF NOT EXISTS logins(name TEXT PRIMARY KEY COLLATE NOCASE, password TEXT, sysadmin INT);
            CREATE TABLE IF NOT EXISTS databases(name TEXT PRIMARY KEY COLLATE NOCASE, dbid INT);
            CREATE TABLE IF NOT EXISTS grants(login TEXT COLLATE NOCASE, db TEXT COLLATE NOCASE, PRIMARY KEY(login, db));
            """ + sql;
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("$" + i, args[i] ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        var rows = new List<object[]>();
        do while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); } while (r.NextResult());
        return rows;
    }

    public static void SetLogin(string dir, string name, string password, bool sysadmin) =>
        Q(dir, "INSERT INTO logins VALUES($0,$1,$2) ON CONFLICT(name) DO UPDATE SET password=excluded.password, sysadmin=excluded.sysadmin", name, password, sysadmin ? 1 : 0);

    public static (string Password, bool Sysadmin)? Login(string dir, string name) =>
        Q(dir, "SELECT password, sysadmin FROM logins WHERE name=$0", name) is [var r, ..] ? ((string)r[0], (long)r[1] != 0) : null;

    public static void CreateDatabase(string dir, string name)
    {
        if (name is "tempdb" or "model" or "msdb" || IsMaster(name)) throw new ArgumentException($"'{name}' is a system database name");
        Q(dir, "INSERT OR IGNORE INTO databases SELECT $0, max(4, ifnull(max(dbid), 0)) + 1 FROM databases", name);
        using var e = new Engine(dir, null, Find(dir, name)); // creates the file, WAL mode
    }

    public static void Grant(string dir, string login, string db)
    {
        if (Login(dir, login) == null) throw new ArgumentException($"no login '{login}'");
        Q(dir, "INSERT OR IGNORE INTO grants VALUES($0,$1)", login, Find(dir, db) ?? throw new ArgumentException($"no database '{db}'"));
    }

    /// <summary>The databases the login is mapped to (none for the local admin tool).</summary>
    public static List<string> Granted(string dir, string login) =>
        login == null ? [] : Q(dir, "SELECT db FROM grants WHERE login=$0", login).Select(r => (string)r[0]).ToList();

    /// <summary>All databases with dbid, master (1) first.</summary>
    public static List<(string Name, int Id)> Databases(string dir) =>
        [("master", 1), .. Q(dir, "SELECT name, dbid FROM databases ORDER BY dbid").Select(r => ((string)r[0], (int)(long)r[1]))];

    /// <summary>The database's name as created, or null when there is none.</summary>
    public static string Find(string dir, string name) =>
        string.IsNullOrEmpty(name) ? null : IsMaster(name) ? "master" : Q(dir, "SELECT name FROM databases WHERE name=$0", name) is [var r, ..] ? (string)r[0] : null;

    /// <summary>HAS_DBACCESS: the login is sysadmin or mapped to the database (login null = the local admin tool).</summary>
    public static bool CanOpen(string dir, string login, string db)
    {
        if (IsMaster(db)) return true;
        if (Find(dir, db) == null) return false;
        if (login == null || Login(dir, login) is { Sysadmin: true }) return true;
        return Q(dir, "SELECT 1 FROM grants WHERE login=$0 AND db=$1", login, db).Count > 0;
    }
}
