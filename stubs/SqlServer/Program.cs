// Stand-in for Microsoft SQL Server: command line - serve TDS on 127.0.0.1, manage logins/databases/grants, run T-SQL files.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SqlServerStandIn;

const string Usage = """
    usage: SqlServer <command> --data DIR ...
      serve    --data DIR [--port 1433]          listen on 127.0.0.1:PORT
      login    --data DIR NAME PASSWORD [--sysadmin]
      database --data DIR NAME
      grant    --data DIR LOGIN DATABASE
      sql      --data DIR DATABASE FILE           run a T-SQL file (batches split on GO lines)
    """;
string dir = null; int port = 1433; bool sysadmin = false; var pos = new List<string>();
for (int i = 0; i < args.Length; i++)
    switch (args[i])
    {
        case "--data": dir = Path.GetFullPath(args[++i]); break;
        case "--port": port = int.Parse(args[++i]); break;
        case "--sysadmin": sysadmin = true; break;
        default: pos.Add(args[i]); break;
    }
if (dir == null || pos.Count == 0) { Console.Error.WriteLine(Usage); return 2; }
Directory.CreateDirectory(dir);
try
{
    switch (pos[0], pos.Count)
    {
        case ("serve", 1):
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            Console.WriteLine($"listening on 127.0.0.1:{((IPEndPoint)l.LocalEndpoint).Port}");
            while (true)
            {
                var c = l.AcceptTcpClient(); c.NoDelay = true;
                new Thread(() => new Session(c, dir).Run()) { IsBackground = true }.Start();
            }
        case ("login", 3): Admin.SetLogin(dir, pos[1], pos[2], sysadmin); return 0;
        case ("database", 2): Admin.CreateDatabase(dir, pos[1]); return 0;
        case ("grant", 3): Admin.Grant(dir, pos[1], pos[2]); return 0;
        case ("sql", 3):
            // Only a line holding GO alone splits batches; sqlcmd also accepts a count such as GO
            // 5, which here stays inside the batch text.
            using (var e = new Engine(dir, null, Admin.Find(dir, pos[1]) ?? throw new ArgumentException($"no database '{pos[1]}'")))
                foreach (var batch in Regex.Split(File.ReadAllText(pos[2]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    var results = new List<Result>();
                    // An error ends the whole run after printing the rows so far, while sqlcmd by
                    // default goes on with the next batch.
                    try { e.Run(batch, new Dictionary<string, object>(), results); }
                    finally
                    {
                        foreach (var r in results.Where(r => r.Types != null))
                        {
                            Console.WriteLine(string.Join("\t", r.Names));
                            foreach (var row in r.Rows) Console.WriteLine(string.Join("\t", row.Select(v => SqlType.ToText(v) ?? "NULL")));
                        }
                    }
                }
            return 0;
        default: Console.Error.WriteLine(Usage); return 2;
    }
}
catch (SqlError e) { Console.Error.WriteLine($"Msg {e.Number}: {e.Message}"); return 1; }
catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 1; }
