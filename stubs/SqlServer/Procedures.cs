// Stand-in for Microsoft SQL Server: stored procedures called by RPC (CommandType.StoredProcedure), as C# handlers.
namespace SqlServerStandIn;

/// <summary>A procedure: runs on the session's engine, reads/sets the parameters (by lower-case name with '@'),
/// and may add result sets. OUTPUT parameters go back to the client as RETURNVALUE tokens.</summary>
public delegate void Procedure(Engine e, IReadOnlyDictionary<string, Param> args, List<Result> results);

public static class Procedures
{
    /// <summary>Procedure name (without schema or database) -> handler. Register new procedures here.</summary>
    public static readonly Dictionary<string, Procedure> Handlers = new(StringComparer.OrdinalIgnoreCase)
    {
    };

    /// <summary>Handler for an RPC name such as "[Db].[dbo].[p]" or "dbo.p", or null.</summary>
    public static Procedure Find(string name) => Handlers.GetValueOrDefault(Catalog.Parts(name)[^1]);
}
