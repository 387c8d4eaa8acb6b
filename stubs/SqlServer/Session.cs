// Stand-in for Microsoft SQL Server: one TDS 7.4 client connection - PRELOGIN, LOGIN7, SQL batches, RPC
// (sp_executesql and named procedures), transaction manager requests, attention and connection reset.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public sealed class Session(TcpClient client, string dir)
{
    readonly Packets io = new(client.GetStream());
    Engine eng;
    long tranId;
    bool closing;
    int pendingSize;

    public void Run()
    {
        try
        {
            while (!closing && io.Read() is var (type, status, data))
            {
                var w = new W();
                // An attention packet (type 6) gets DONE with the attention flag at once and
                // cancels nothing, because each request runs to its end before the next packet is
                // read; SQL Server stops the running request.
                if (type == 0x12) PreLogin(w);
                else if (type == 0x10) Login(w, data);
                else if (type == 0x06) w.Done(0xFD, W.DoneAttn, 0, 0);
                else if (eng == null) break;
                else
                {
                    if ((status & 0x18) != 0) { eng.Reset(); w.EnvChange(18, [], []); }
                    var r = new R(data);
                    if (type is 0x01 or 0x03 or 0x0E) r.SkipAllHeaders();
                    if (type == 0x01) Batch(w, r.Rest());
                    else if (type == 0x03) Rpc(w, r);
                    else if (type == 0x0E) Tm(w, r);
                    else break;
                }
                io.Send(w);
                if (pendingSize > 0) { io.Size = pendingSize; pendingSize = 0; }
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { eng?.Dispose(); client.Close(); }
    }

    void PreLogin(W w)
    {
        // options: VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID (empty), MARS = off; data follows the 26-byte option table
        byte[][] vals = [[16, 0, 0x07, 0xD0, 0, 0], [2], [0], [], [0]];
        int off = 5 * vals.Length + 1;
        for (int i = 0; i < vals.Length; i++) { w.B((byte)i).B((byte)(off >> 8)).B((byte)off).B(0).B((byte)vals[i].Length); off += vals[i].Length; }
        w.B(0xFF);
        foreach (var v in vals) w.Bytes(v);
    }

    void Login(W w, byte[] d)
    {
        string Field(int at) { int o = BitConverter.ToUInt16(d, at), n = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, o, n * 2); }
        int packetSize = BitConverter.ToInt32(d, 8);
        string user = Field(40), catalog = Field(68);
        int po = BitConverter.ToUInt16(d, 44), pn = BitConverter.ToUInt16(d, 46);
        var pw = new byte[pn * 2];
        for (int i = 0; i < pw.Length; i++) { int b = d[po + i] ^ 0xA5; pw[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF); }
        var password = Encoding.Unicode.GetString(pw);

        var login = Admin.Login(dir, user);
        var db = Admin.Find(dir, string.IsNullOrEmpty(catalog) ? "master" : catalog);
        SqlError err = null;
        if (login == null || login.Value.Password != password) err = new SqlError(18456, $"Login failed for user '{user}'.", 14);
        else if (db == null || !Admin.CanOpen(dir, user, db))
        {
            w.Error(new SqlError(4060, $"Cannot open database \"{catalog}\" requested by the login. The login failed.", 11));
            err = new SqlError(18456, $"Login failed for user '{user}'.", 14);
        }
        if (err != null) { w.Error(err).Done(0xFD, W.DoneError, 0, 0); closing = true; return; }

        eng = new Engine(dir, user, db);
        int size = packetSize <= 0 ? 4096 : Math.Clamp(packetSize, 512, 32767);
        w.EnvChange(1, db, "master")
         .Message(0xAB, 5701, 0, $"Changed database context to '{db}'.")
         .EnvChange(7, SqlType.Collation, [])
         .LoginAck()
         .EnvChange(4, size.ToString(), io.Size.ToString())
         .Done(0xFD, 0, 0, 0);
        pendingSize = size; // takes effect after this response
    }

    /// <summary>Writes results as COLMETADATA/ROW/DONE(IN PROC) tokens, then the error if any.</summary>
    void Results(W w, List<Result> results, SqlError err, bool inProc)
    {
        byte done = (byte)(inProc ? 0xFF : 0xFD);
        for (int i = 0; i < results.Count; i++)
        {
            var r = results[i];
            if (r.Types != null) w.Result(r);
            bool more = inProc || err != null || i < results.Count - 1;
            w.Done(done, (r.Count >= 0 ? W.DoneCount : 0) | (more ? W.DoneMore : 0), r.Cmd, Math.Max(r.Count, 0));
        }
        if (err != null) w.Error(err).Done(done, W.DoneError | (inProc ? W.DoneMore : 0), 0, 0);
        else if (results.Count == 0 && !inProc) w.Done(0xFD, 0, 0, 0);
    }

    SqlError Guard(Action a)
    {
        try { a(); return null; }
        catch (SqlError e) { return e; }
        catch (Exception e) { return new SqlError(50000, e.Message); }
    }

    void Batch(W w, string text)
    {
        var results = new List<Result>(); var db0 = eng.Db;
        var err = Guard(() => eng.Run(text, new Dictionary<string, object>(), results));
        if (eng.Db != db0) w.EnvChange(1, eng.Db, db0);
        Results(w, results, err, false);
    }

    void Rpc(W w, R r)
    {
        while (r.More)
        {
            int n = r.U16();
            // Of the well-known procedure ids only 10 (sp_executesql) is known here; sp_prepare,
            // sp_execute, sp_prepexec and the cursor procedures, which SQL Server accepts by id,
            // all end as "Could not find stored procedure 'sp_unknown'".
            string name = n == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "sp_unknown") : r.Str(n);
            r.U16(); // option flags
            var ps = new List<Param>();
            SqlError err = null;
            while (err == null && r.More && r.Peek() is not (0x80 or 0xFF))
                err = Guard(() => { var p = new Param { Name = r.BVar() }; p.Output = (r.U8() & 1) != 0; (p.Type, p.Value) = SqlType.Read(r); ps.Add(p); });
            if (err != null) { Results(w, [], err, true); w.Done(0xFE, W.DoneError, 0xE0, 0); return; }
            var results = new List<Result>();
            var args = ps.Where(p => p.Name.Length > 0).GroupBy(p => p.Name.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            // The second sp_executesql argument, the parameter declaration list, is skipped, so
            // values keep the types they were sent with instead of being converted to the declared
            // types as SQL Server does.
            if (Catalog.Parts(name)[^1].Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                err = Guard(() => eng.Run(SqlType.ToText(ps[0].Value) ?? "", ps.Skip(2).ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase), results));
            else if (Procedures.Find(name) is { } proc) err = Guard(() => proc(eng, args, results));
            else err = new SqlError(2812, $"Could not find stored procedure '{name}'.");
            Results(w, results, err, true);
            if (err == null)
                for (int i = 0; i < ps.Count; i++) if (ps[i].Output) w.ReturnValue(i, ps[i]);
            // The return status is 0 after every successful call, whatever the procedure would
            // RETURN in SQL Server, and -6 after an error.
            w.B(0x79).I32(err == null ? 0 : -6);
            w.Done(0xFE, (err != null ? W.DoneError : 0) | (r.More ? W.DoneMore : 0), 0xE0, 0);
            if (r.More) r.U8(); // batch separator
        }
    }

    void Tm(W w, R r)
    {
        int type = r.U16();
        byte[] Desc() => BitConverter.GetBytes(tranId);
        var err = Guard(() =>
        {
            if (type == 5) { r.U8(); eng.Begin(); tranId++; w.EnvChange(8, Desc(), []); return; }
            if (type is not (7 or 8 or 9)) throw new SqlError(50000, $"Transaction manager request {type} is not supported by this SQL Server stand-in.");
            var name = r.BVar();
            if (type == 9) { eng.Exec($"SAVEPOINT \"{name}\""); return; }
            if (type == 8 && name.Length > 0) { eng.Exec($"ROLLBACK TO \"{name}\""); return; }
            if (eng.InTran) eng.Exec(type == 7 ? "COMMIT" : "ROLLBACK");
            w.EnvChange((byte)(type == 7 ? 9 : 10), [], Desc());
            if (r.More && (r.U8() & 1) != 0) { eng.Begin(); tranId++; w.EnvChange(8, Desc(), []); }
        });
        if (err != null) w.Error(err).Done(0xFD, W.DoneError, 0, 0); else w.Done(0xFD, 0, 0, 0);
    }
}
