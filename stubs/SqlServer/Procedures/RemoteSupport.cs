// Stand-in for Microsoft SQL Server: the procedure of the weblogins database (remote support, ISL).
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>[weblogins].[dbo].[ISL_StartSession] @iUser_id, @cDescription, @iInt_id bigint OUTPUT: starts a session
    /// (an ISL_LOG row) for the user and returns its id.</summary>
    static void ISL_StartSession(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        a["@iint_id"].Value = SqlType.ToLong(Rows(e, "INSERT INTO [weblogins].[dbo].[ISL_LOG] ([USER_ID], [DESCRIPTION]) VALUES (@iUser_id, @cDescription); SELECT SCOPE_IDENTITY()",
            ParamValues(a))[0][0]);
    }
}
