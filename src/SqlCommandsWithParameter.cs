/*
 * A separate one-member enum and dictionary, independent of SQLCommandsHelper's, mapping the
 * insemination-type lookup to the same SELECT.
 */
using System.Collections.Generic;
using System.Linq;

public class SqlCommandsWithParameter
{
    public enum EnumSQL
    {
        getLiveStockInseminType
    };

    public static Dictionary<EnumSQL, string> sqlDictionary = new Dictionary<EnumSQL, string>()
    {
        { EnumSQL.getLiveStockInseminType, "select acType, acName from tFA_SetLiveStockInseminType" }
    };
}
