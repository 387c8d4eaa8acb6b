// Stand-in for Microsoft SQL Server: stored procedures called by RPC (CommandType.StoredProcedure), as C# handlers.
using System.Reflection;

namespace SqlServerStandIn;

/// <summary>A procedure: runs on the session's engine, reads/sets the parameters (by lower-case name with '@'),
/// and may add result sets. OUTPUT parameters go back to the client as RETURNVALUE tokens.</summary>
public delegate void Procedure(Engine e, IReadOnlyDictionary<string, Param> args, List<Result> results);

/// <summary>The procedures: each static method of this (partial) class with the <see cref="Procedure"/> signature is
/// the procedure of its name. Add a file under Procedures/ per area.</summary>
public static partial class Procedures
{
    public static readonly Dictionary<string, Procedure> Handlers = typeof(Procedures)
        .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
        .Where(m => m.ReturnType == typeof(void) && m.GetParameters().Select(p => p.ParameterType)
            .SequenceEqual([typeof(Engine), typeof(IReadOnlyDictionary<string, Param>), typeof(List<Result>)]))
        .ToDictionary(m => m.Name, m => m.CreateDelegate<Procedure>(), StringComparer.OrdinalIgnoreCase);

    /// <summary>The arguments as T-SQL parameters by name with '@' (any case; a client may send a name without it),
    /// dates as datetimes.</summary>
    static Dictionary<string, object> ParamValues(IReadOnlyDictionary<string, Param> a) =>
        a.Values.ToDictionary(p => p.Name.StartsWith('@') ? p.Name : "@" + p.Name, p => p.Value is DateOnly ? SqlType.ToDateTime(p.Value) : p.Value,
            StringComparer.OrdinalIgnoreCase);

    /// <summary>Rows of the last result set of a T-SQL batch run on the session.</summary>
    static List<object[]> Rows(Engine e, string tsql, Dictionary<string, object> args = null)
    {
        var r = new List<Result>();
        e.Run(tsql, args ?? new Dictionary<string, object>(), r);
        return r.LastOrDefault(x => x.Types != null)?.Rows ?? [];
    }

    /// <summary>Handler for an RPC name such as "[Db].[dbo].[p]" or "dbo.p", or null.</summary>
    public static Procedure Find(string name) => Handlers.GetValueOrDefault(Catalog.Parts(name)[^1]);
}
