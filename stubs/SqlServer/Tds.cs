// Stand-in for Microsoft SQL Server: TDS 7.4 packet framing, byte readers/writers and response tokens.
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads and writes TDS packets (8-byte header, EOM status) on one connection.</summary>
public sealed class Packets(Stream s)
{
    public int Size = 4096;
    byte id;

    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var ms = new MemoryStream(); byte type = 0, status = 0; bool first = true;
        while (true)
        {
            var h = Exact(8);
            if (h == null) return null;
            if (first) { type = h[0]; status = h[1]; first = false; }
            ms.Write(Exact(((h[2] << 8) | h[3]) - 8) ?? throw new EndOfStreamException());
            if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
        }
    }

    byte[] Exact(int n)
    {
        var b = new byte[n];
        for (int o = 0; o < n;) { int k = s.Read(b, o, n - o); if (k <= 0) return null; o += k; }
        return b;
    }

    public void Send(W w, byte type = 0x04)
    {
        var data = w.ToArray(); int chunk = Size - 8;
        for (int o = 0; o == 0 || o < data.Length; o += chunk)
        {
            int n = Math.Min(chunk, data.Length - o); bool last = o + n >= data.Length;
            // The SPID bytes of every header are 0 here, where SQL Server puts the session's
            // server process id in that field.
            s.Write([type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, ++id, 0]);
            s.Write(data, o, n);
        }
        s.Flush();
    }
}

/// <summary>Little-endian reader over a TDS message.</summary>
public sealed class R(byte[] b, int p = 0)
{
    public int P = p;
    public bool More => P < b.Length;
    public byte Peek() => b[P];
    public byte U8() => b[P++];
    public int U16() { P += 2; return b[P - 2] | (b[P - 1] << 8); }
    public int U24() { P += 3; return b[P - 3] | (b[P - 2] << 8) | (b[P - 1] << 16); }
    public int I32() { P += 4; return BitConverter.ToInt32(b, P - 4); }
    public long I64() { P += 8; return BitConverter.ToInt64(b, P - 8); }
    public byte[] Bytes(int n) { P += n; return b[(P - n)..P]; }
    public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public string BVar() => Str(U8());
    public string Rest() => Encoding.Unicode.GetString(b, P, b.Length - P);
    public void SkipAllHeaders() { if (b.Length - P >= 4 && BitConverter.ToInt32(b, P) is var n and >= 4 && n <= b.Length - P) P += n; }
    public byte[] Plp()
    {
        long total = I64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }
}

/// <summary>Little-endian writer for a TDS response, with the token helpers.</summary>
public sealed class W
{
    readonly MemoryStream m = new();
    public byte[] ToArray() => m.ToArray();
    public W B(byte v) { m.WriteByte(v); return this; }
    public W U16(int v) => B((byte)v).B((byte)(v >> 8));
    public W I32(int v) { m.Write(BitConverter.GetBytes(v)); return this; }
    public W I64(long v) { m.Write(BitConverter.GetBytes(v)); return this; }
    public W Bytes(byte[] b) { m.Write(b); return this; }
    public W BVar(string s) => B((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public W UsVar(string s) => U16(s.Length).Bytes(Encoding.Unicode.GetBytes(s));

    /// <summary>A token with a 2-byte length prefix; body writes into a nested writer.</summary>
    public W Token(byte token, Action<W> body) { var x = new W(); body(x); var b = x.ToArray(); return B(token).U16(b.Length).Bytes(b); }

    public W EnvChange(byte type, byte[] nv, byte[] ov) => Token(0xE3, x => x.B(type).B((byte)nv.Length).Bytes(nv).B((byte)ov.Length).Bytes(ov));
    public W EnvChange(byte type, string nv, string ov) => Token(0xE3, x => x.B(type).BVar(nv).BVar(ov));

    public W Message(byte token, int number, byte cls, string msg, string proc = "") =>
        Token(token, x => x.I32(number).B(1).B(cls).UsVar(msg).BVar("SQLSTANDIN").BVar(proc).I32(1));
    public W Error(SqlError e) => Message(0xAA, e.Number, e.Class, e.Message);

    public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    public W Done(byte token, int status, int cmd, long count) => B(token).U16(status).U16(cmd).I64(count);

    public W LoginAck() => Token(0xAD, x => x.B(1).Bytes([0x74, 0x00, 0x00, 0x04]).BVar("Microsoft SQL Server").Bytes([16, 0, 0x07, 0xD0]));

    public W Result(Result r)
    {
        var plp = r.Types.Select((t, i) => t.IsPlp(r.Rows.Select(row => row[i]))).ToArray();
        B(0x81).U16(r.Types.Length);
        // Each column is sent with user type 0 and flags 0x0001, which marks it nullable whatever
        // its definition; SQL Server reports each column's actual nullability.
        for (int i = 0; i < r.Types.Length; i++) { I32(0).U16(0x0001); r.Types[i].WriteInfo(this, plp[i]); BVar(r.Names[i]); }
        foreach (var row in r.Rows) { B(0xD1); for (int i = 0; i < row.Length; i++) r.Types[i].WriteValue(this, row[i], plp[i]); }
        return this;
    }

    public W ReturnValue(int ordinal, Param p)
    {
        bool plp = p.Type.IsPlp([p.Value]);
        B(0xAC).U16(ordinal).BVar(p.Name).B(0x01).I32(0).U16(0x0001);
        p.Type.WriteInfo(this, plp); p.Type.WriteValue(this, p.Value, plp);
        return this;
    }
}

/// <summary>An RPC parameter (name with '@', OUTPUT flag, wire type, value as .NET object).</summary>
public sealed class Param { public string Name; public bool Output; public SqlType Type; public object Value; }

/// <summary>An error to send as an ERROR token.</summary>
public sealed class SqlError(int number, string msg, byte cls = 16) : Exception(msg)
{
    public int Number = number;
    public byte Class = cls;
}
