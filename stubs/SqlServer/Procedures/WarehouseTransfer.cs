// Stand-in for Microsoft SQL Server: the ERP procedure pVT_CreateTransferMobile, which posts a warehouse transfer
// document (tHE_Move, tHE_MoveItem, tHE_MoveItemSerialNo) from the caller's #lVT_TransferItem and #lVT_TransferItemSerialNo rows.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>Transfers the items from warehouse @cIssuer to @cReceiver on a new document of type @cTranDocType dated @dDate,
    /// with the clerk @anUserId and department @cDept; @cError tells why nothing was posted.</summary>
    static void pVT_CreateTransferMobile(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var p = ParamValues(a);
        var items = e.Query("SELECT acIdent, acName, anQty, anValue, acUM FROM temp.\"#lVT_TransferItem\"");
        string docType = SqlType.ToText(p["@cTranDocType"])?.Trim();
        string error = string.IsNullOrWhiteSpace(SqlType.ToText(p["@cIssuer"])) ? "The issuing warehouse is not set for this device."
            : string.IsNullOrWhiteSpace(SqlType.ToText(p["@cReceiver"])) ? "The receiving warehouse is not set for this device."
            : string.IsNullOrEmpty(docType) ? "The transfer document type is not set for this device."
            : items.Count == 0 ? "There are no items to transfer." : null;
        if (error != null) { a["@cerror"].Value = error; return; }

        // The key: two digits of the year, the document type and the next number of that year and type (7 digits).
        var prefix = SqlType.ToDateTime(p["@dDate"])!.Value.ToString("yy") + docType;
        var last = e.Query("SELECT max(acKey) FROM tHE_Move WHERE acKey LIKE @0 || '%'", prefix)[0][0] as string;
        p["@acKey"] = prefix + ((last == null ? 0 : long.Parse(last[prefix.Length..])) + 1).ToString("D7");
        RunForKey(e, "INSERT INTO tHE_Move (acKey, acDocType, adDate, acIssuer, acReceiver, acDept, anClerk, anValue) " +
            "VALUES (@acKey, @cTranDocType, @dDate, @cIssuer, @cReceiver, @cDept, @anUserId, (SELECT sum(anValue) FROM #lVT_TransferItem))", p);
        for (int i = 0; i < items.Count; i++)
        {
            var (qty, value) = (SqlType.ToDouble(items[i][2]) ?? 0, SqlType.ToDouble(items[i][3]) ?? 0);
            RunForKey(e, "INSERT INTO tHE_MoveItem (acKey, anNo, acIdent, acName, anQty, acUM, anPrice) VALUES (@acKey, @anNo, @acIdent, @acName, @anQty, @acUM, @anPrice)",
                new(p, StringComparer.OrdinalIgnoreCase) { ["@anNo"] = i + 1, ["@acIdent"] = items[i][0], ["@acName"] = items[i][1], ["@anQty"] = qty, ["@acUM"] = items[i][4], ["@anPrice"] = qty == 0 ? 0 : value / qty });
        }
        // Each serial number goes with the first item of its ident.
        foreach (var s in e.Query("SELECT acIdent, anQty, acSerialno, adDateDue FROM temp.\"#lVT_TransferItemSerialNo\""))
            RunForKey(e, "INSERT INTO tHE_MoveItemSerialNo (acKey, anNo, acIdent, acSerialNo, anQty, adDateDue) VALUES (@acKey, @anNo, @acIdent, @acSerialNo, @anQty, @adDateDue)",
                new(p, StringComparer.OrdinalIgnoreCase) { ["@anNo"] = items.FindIndex(x => string.Equals((string)x[0], (string)s[0], StringComparison.OrdinalIgnoreCase)) + 1,
                    ["@acIdent"] = s[0], ["@anQty"] = s[1], ["@acSerialNo"] = s[2], ["@adDateDue"] = s[3] });
    }
}
