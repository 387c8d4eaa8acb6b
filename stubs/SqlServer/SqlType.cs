// Stand-in for Microsoft SQL Server: SQL Server data types - mapping from declared type names, value conversion,
// and their TDS encoding (TYPE_INFO and values) for result columns and output parameters.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

public enum TK { Int, Bit, Float, Decimal, Money, DateTime, Date, NVarChar, VarBinary, Guid }

/// <summary>A column/parameter type. Size: bytes for Int, characters/bytes for NVarChar/VarBinary (-1 = max).</summary>
public sealed record SqlType(TK K, int Size = 0, byte Prec = 0, byte Scale = 0)
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly DateTime Base1900 = new(1900, 1, 1);
    public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // LCID 1033, CI_AS flags, sort id 52

    /// <summary>From a declared type name such as "decimal(19, 6)", "[varchar](max)", "INTEGER"; null when none.</summary>
    public static SqlType Parse(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        var d = decl.Replace("[", "").Replace("]", "").Replace("\"", "").Trim().ToLowerInvariant();
        int p = d.IndexOf('(');
        var name = (p < 0 ? d : d[..p]).Trim();
        var args = p < 0 ? [] : d[(p + 1)..].TrimEnd(')', ' ').Split(',').Select(a => int.TryParse(a.Trim(), out var v) ? v : -1).ToArray();
        int A(int i, int def) => i < args.Length ? args[i] : def;
        // Unlike SQL Server, real becomes an 8-byte float and smallmoney 8-byte money,
        // smalldatetime and datetime2 become datetime with its 1/300 s steps, timestamp and
        // rowversion become varbinary(8000) rather than binary(8), and any other name, char and
        // varchar included, becomes nvarchar; "max" fails int.TryParse, so varchar(max) gives size
        // -1.
        return name switch
        {
            "int" or "integer" => new(TK.Int, 4), "bigint" => new(TK.Int, 8), "smallint" => new(TK.Int, 2), "tinyint" => new(TK.Int, 1),
            "bit" or "boolean" => new(TK.Bit, 1),
            "float" or "real" or "double" => new(TK.Float, 8),
            "decimal" or "numeric" => new(TK.Decimal, 0, (byte)Math.Clamp(A(0, 18), 1, 38), (byte)Math.Clamp(A(1, 0), 0, 38)),
            "money" or "smallmoney" => new(TK.Money, 8),
            "datetime" or "smalldatetime" or "datetime2" => new(TK.DateTime, 8),
            "date" => new(TK.Date, 3),
            "uniqueidentifier" => new(TK.Guid, 16),
            "varbinary" or "binary" or "image" or "blob" or "timestamp" or "rowversion" => new(TK.VarBinary, name is "image" or "blob" ? -1 : A(0, 8000)),
            "text" or "ntext" or "xml" => new(TK.NVarChar, -1),
            _ => new(TK.NVarChar, A(0, 4000)),
        };
    }

    /// <summary>Type of an untyped result column from its SQLite values.</summary>
    public static SqlType FromValues(List<object[]> rows, int c)
    {
        var vals = rows.Select(r => r[c]).Where(v => v != null).ToList();
        if (vals.Count == 0) return new(TK.Int, 4);
        if (vals.All(v => v is long)) return vals.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? new(TK.Int, 4) : new(TK.Int, 8);
        if (vals.All(v => v is long or double)) return new(TK.Float, 8);
        if (vals.All(v => v is byte[])) return new(TK.VarBinary, 8000);
        return new(TK.NVarChar, 4000);
    }

    // ---- conversions of SQLite/.NET values ----
    public static long? ToLong(object v) => v switch
    {
        null => null, long l => l, bool b => b ? 1 : 0, double d => (long)d, decimal m => (long)m,
        string s => long.TryParse(s.Trim(), out var x) ? x : double.TryParse(s, NumberStyles.Float, Inv, out var y) ? (long)y : null,
        IConvertible c => c.ToInt64(Inv), _ => null,
    };
    public static double? ToDouble(object v) => v switch
    {
        null => null, double d => d, string s => double.TryParse(s, NumberStyles.Float, Inv, out var x) ? x : null,
        IConvertible c => c.ToDouble(Inv), _ => null,
    };
    public static decimal? ToDecimal(object v) => v switch
    {
        null => null, decimal m => m, double d => (decimal)d, long l => l,
        string s => decimal.TryParse(s, NumberStyles.Float, Inv, out var x) ? x : null, IConvertible c => c.ToDecimal(Inv), _ => null,
    };
    /// <summary>
    /// A number gives null here, so a numeric value in a datetime column is written as NULL,
    /// whereas SQL Server converts it as a count of days from the start of 1900.
    /// </summary>
    public static DateTime? ToDateTime(object v) => v switch
    {
        DateTime d => d, DateOnly d => d.ToDateTime(TimeOnly.MinValue), DateTimeOffset o => o.DateTime,
        string s => DateTime.TryParse(s, Inv, DateTimeStyles.None, out var x) ? x : null, _ => null,
    };
    public static string ToText(object v) => v switch
    {
        null => null, string s => s, double d => d.ToString("R", Inv), DateTime d => d.ToString(DateTimeFormat, Inv),
        byte[] b => Encoding.UTF8.GetString(b), bool b => b ? "1" : "0", IFormattable f => f.ToString(null, Inv), _ => v.ToString(),
    };
    public static Guid? ToGuid(object v) => v switch
    {
        Guid g => g, byte[] { Length: 16 } b => new Guid(b), string s when Guid.TryParse(s, out var g) => g, _ => null,
    };

    /// <summary>SQLite storage form of a parameter value (datetimes as sortable text).</summary>
    public static object ToSqlite(object v) => v switch
    {
        null or DBNull => null, bool b => b ? 1L : 0L, double or float => Convert.ToDouble(v, Inv), decimal m => (double)m,
        DateTime d => d.ToString(DateTimeFormat, Inv), DateOnly d => d.ToString("yyyy-MM-dd", Inv), TimeSpan t => t.ToString(@"hh\:mm\:ss\.fffffff", Inv),
        DateTimeOffset o => o.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", Inv), Guid g => g.ToString("D").ToUpperInvariant(),
        string or byte[] => v, IConvertible c => c.ToInt64(Inv), _ => v.ToString(),
    };

    // ---- TDS encoding ----
    public bool IsPlp(IEnumerable<object> values) =>
        (K == TK.NVarChar && (Size is -1 or > 4000 || values.Any(v => ToText(v)?.Length > 4000))) ||
        (K == TK.VarBinary && (Size is -1 or > 8000 || values.Any(v => v is byte[] b && b.Length > 8000)));

    static int DecLen(byte p) => p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;

    public void WriteInfo(W w, bool plp)
    {
        switch (K)
        {
            case TK.Int: w.B(0x26).B((byte)Size); break;
            case TK.Bit: w.B(0x68).B(1); break;
            case TK.Float: w.B(0x6D).B(8); break;
            case TK.Decimal: w.B(0x6A).B((byte)DecLen(Prec)).B(Prec).B(Scale); break;
            case TK.Money: w.B(0x6E).B(8); break;
            case TK.DateTime: w.B(0x6F).B(8); break;
            case TK.Date: w.B(0x28); break;
            case TK.Guid: w.B(0x24).B(16); break;
            case TK.NVarChar: w.B(0xE7).U16(plp ? 0xFFFF : 8000).Bytes(Collation); break;
            case TK.VarBinary: w.B(0xA5).U16(plp ? 0xFFFF : 8000); break;
        }
    }

    public void WriteValue(W w, object v, bool plp)
    {
        switch (K)
        {
            case TK.Int when ToLong(v) is long l: w.B((byte)Size); for (int i = 0; i < Size; i++) w.B((byte)(l >> (8 * i))); break;
            case TK.Bit when ToLong(v) is long l: w.B(1).B((byte)(l != 0 ? 1 : 0)); break;
            case TK.Float when ToDouble(v) is double d: w.B(8).I64(BitConverter.DoubleToInt64Bits(d)); break;
            case TK.Money when ToDecimal(v) is decimal m: { long x = (long)Math.Round(m * 10000m); w.B(8).I32((int)(x >> 32)).I32((int)x); break; }
            case TK.Decimal when ToDecimal(v) is decimal m:
                {
                    var big = new BigInteger(Math.Round(Math.Abs(m), Scale) * Pow10(Scale));
                    int len = DecLen(Prec); var mag = big.ToByteArray(isUnsigned: true);
                    w.B((byte)len).B((byte)(m < 0 ? 0 : 1)); for (int i = 0; i < len - 1; i++) w.B(i < mag.Length ? mag[i] : (byte)0);
                    break;
                }
            case TK.DateTime when ToDateTime(v) is DateTime d:
                {
                    int days = (d.Date - Base1900).Days; long t = (long)Math.Round((d - d.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (t >= 300L * 86400) { days++; t = 0; }
                    w.B(8).I32(days).I32((int)t); break;
                }
            case TK.Date when ToDateTime(v) is DateTime d: { int n = (int)(d.Date.Ticks / TimeSpan.TicksPerDay); w.B(3).B((byte)n).B((byte)(n >> 8)).B((byte)(n >> 16)); break; }
            case TK.Guid when ToGuid(v) is Guid g: w.B(16).Bytes(g.ToByteArray()); break;
            case TK.NVarChar or TK.VarBinary when v != null:
                {
                    var b = K == TK.VarBinary ? v as byte[] ?? Encoding.Unicode.GetBytes(ToText(v)) : Encoding.Unicode.GetBytes(ToText(v));
                    if (!plp) { w.U16(b.Length).Bytes(b); break; }
                    w.I64(b.Length); if (b.Length > 0) w.I32(b.Length).Bytes(b); w.I32(0); break;
                }
            default: // NULL (or a value that does not convert)
                if (K == TK.NVarChar || K == TK.VarBinary) { if (plp) w.I64(-1); else w.U16(0xFFFF); }
                else w.B(0);
                break;
        }
    }

    static decimal Pow10(int n) { decimal p = 1; while (n-- > 0) p *= 10; return p; }

    // ---- decoding RPC parameter values (TYPE_INFO + value) ----
    public static (SqlType Type, object Value) Read(R r)
    {
        byte t = r.U8();
        switch (t)
        {
            case 0x1F: return (new(TK.Int, 4), null);
            case 0x30: return (new(TK.Int, 1), (long)r.U8());
            case 0x32: return (new(TK.Bit, 1), r.U8() != 0);
            case 0x34: return (new(TK.Int, 2), (long)(short)r.U16());
            case 0x38: return (new(TK.Int, 4), (long)r.I32());
            case 0x7F: return (new(TK.Int, 8), r.I64());
            // A 4-byte real parameter is typed as an 8-byte float, where SQL Server keeps it as
            // real.
            case 0x3B: return (new(TK.Float, 8), (double)BitConverter.Int32BitsToSingle(r.I32()));
            case 0x3E: return (new(TK.Float, 8), BitConverter.Int64BitsToDouble(r.I64()));
            case 0x3C: return (new(TK.Money, 8), Fixed(r, 0x6E, 8));
            case 0x7A: return (new(TK.Money, 8), Fixed(r, 0x6E, 4));
            case 0x3D: return (new(TK.DateTime, 8), Fixed(r, 0x6F, 8));
            case 0x3A: return (new(TK.DateTime, 8), Fixed(r, 0x6F, 4));
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                {
                    int max = r.U8(), len = r.U8();
                    var ty = t switch { 0x26 => new SqlType(TK.Int, max), 0x68 => new(TK.Bit, 1), 0x6D => new(TK.Float, 8), 0x6E => new(TK.Money, 8), 0x6F => new(TK.DateTime, 8), _ => new(TK.Guid, 16) };
                    return (ty, len == 0 ? null : Fixed(r, t, len));
                }
            case 0x6A: case 0x6C:
                {
                    r.U8(); byte p = r.U8(), s = r.U8(); int len = r.U8();
                    if (len == 0) return (new(TK.Decimal, 0, p, s), null);
                    bool pos = r.U8() == 1; var mag = new BigInteger(r.Bytes(len - 1), isUnsigned: true);
                    var m = (decimal)mag / Pow10(s);
                    return (new(TK.Decimal, 0, p, s), pos ? m : -m);
                }
            case 0x28: { int len = r.U8(); return (new(TK.Date, 3), len == 0 ? null : DateOnly.FromDayNumber(r.U24())); }
            // A time parameter becomes nvarchar holding a TimeSpan, datetime2 becomes datetime,
            // which WriteValue later rounds to 1/300 s, and datetimeoffset becomes nvarchar(40);
            // SQL Server keeps all three types.
            case 0x29: case 0x2A: case 0x2B:
                {
                    int scale = r.U8(), len = r.U8();
                    if (len == 0) return (t == 0x29 ? new(TK.NVarChar, 16) : new(TK.DateTime, 8), null);
                    int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5; long units = 0;
                    for (int i = 0; i < tl; i++) units |= (long)r.U8() << (8 * i);
                    var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                    if (t == 0x29) return (new(TK.NVarChar, 16), time);
                    var dt = DateTime.MinValue.AddDays(r.U24()) + time;
                    if (t == 0x2A) return (new(TK.DateTime, 8), dt);
                    var off = TimeSpan.FromMinutes((short)r.U16());
                    return (new(TK.NVarChar, 40), new DateTimeOffset(dt + off, off));
                }
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    int max = r.U16(); bool chars = t is 0xA7 or 0xAF or 0xE7 or 0xEF, uni = t is 0xE7 or 0xEF;
                    if (chars) r.Bytes(5);
                    byte[] b;
                    if (max == 0xFFFF) b = r.Plp();
                    else { int len = r.U16(); b = len == 0xFFFF ? null : r.Bytes(len); }
                    int size = max == 0xFFFF ? -1 : uni ? max / 2 : max;
                    if (!chars) return (new(TK.VarBinary, size), b);
                    // Bytes of char and varchar are read as Latin-1 and the collation skipped
                    // above is ignored, where SQL Server decodes them by the collation's code
                    // page; char, nchar and binary also become variable-length types.
                    return (new(TK.NVarChar, size), b == null ? null : uni ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                }
            case 0x23: case 0x63: case 0x22:
                {
                    r.I32(); if (t != 0x22) r.Bytes(5);
                    int len = r.I32(); var b = len == -1 ? null : r.Bytes(len);
                    if (t == 0x22) return (new(TK.VarBinary, -1), b);
                    return (new(TK.NVarChar, -1), b == null ? null : t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                }
            default: throw new SqlError(8016, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter type 0x{t:X2} is not supported.");
        }
    }

    /// <summary>Fixed-size value of a nullable type (INTN, FLTN, MONEYN, DATETIMN, BITN, GUID) of len bytes.</summary>
    static object Fixed(R r, byte t, int len) => (t, len) switch
    {
        (0x26, 1) => (long)r.U8(), (0x26, 2) => (long)(short)r.U16(), (0x26, 4) => (long)r.I32(), (0x26, _) => r.I64(),
        (0x68, _) => r.U8() != 0,
        (0x6D, 4) => (double)BitConverter.Int32BitsToSingle(r.I32()), (0x6D, _) => BitConverter.Int64BitsToDouble(r.I64()),
        (0x6E, 4) => r.I32() / 10000m, (0x6E, _) => (((long)r.I32() << 32) | (uint)r.I32()) / 10000m,
        (0x6F, 4) => Base1900.AddDays(r.U16()).AddMinutes(r.U16()),
        (0x6F, _) => Base1900.AddDays(r.I32()).AddTicks((long)Math.Round((uint)r.I32() * (double)TimeSpan.TicksPerSecond / 300 / 10000) * 10000),
        _ => new Guid(r.Bytes(16)),
    };
}
