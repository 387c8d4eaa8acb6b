// Stand-in for Microsoft SQL Server: pVT_CreateAnimalOwner, the ERP procedure that saves an animal owner as a subject (tHE_SetSubj).
namespace SqlServerStandIn;

public static partial class Procedures
{
    static readonly (string Column, string Param)[] OwnerColumns =
    [
        ("acSubject", "@p_acSubject"), ("acName", "@p_cName"), ("acSurname", "@p_cSurname"), ("acCountry", "@p_cCountry"),
        ("acCurrency", "@p_cCurrency"), ("acPost", "@p_cPost"), ("acMunicipCode", "@p_cMunicipCode"), ("adBDay", "@p_dBDay"),
        ("acIdentityNo", "@p_cIdentityNo"), ("acRSBAInDistriktBuyer", "@p_cRSBAInDistriktBuyer"), ("acFax", "@p_cFax"),
        ("abMailOptIn", "@p_lbMailOptIn"), ("acGMID", "@p_cGMID"), ("acPhone", "@p_cPhone"), ("acEmail", "@p_cEmail"),
        ("acVATCodePrefix", "@p_cVATCodePrefix"), ("acCode", "@p_cCode"), ("acRegNo", "@p_cRegNo"), ("acWayOfSale", "@p_cWayOfSale"),
        ("acPIN", "@p_cPIN"), ("acPINCodePrefix", "@p_cPINCodePrefix"), ("acActive", "@p_cActive"), ("abPhone1OptIn", "@p_lbPhone1OptIn"),
        ("abPhone2OptIn", "@p_lbPhone2OptIn"), ("acNote", "@p_mNote"), ("acAddress", "@p_cAddress"), ("acNaturalPerson", "@p_cNaturalPerson"),
        ("acPlaceCode", "@p_cPlaceCode"),
    ];

    /// <summary>Inserts the owner as a buyer subject (@p_anID 0) or updates the subject with anQId @p_anID. When it cannot,
    /// it changes nothing and says why in @p_cError.</summary>
    static void pVT_CreateAnimalOwner(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var v = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (column, param) in OwnerColumns) v[param] = a.TryGetValue(param.ToLowerInvariant(), out var p) ? p.Value : null;
        long id = SqlType.ToLong(a.GetValueOrDefault("@p_anid")?.Value) ?? 0;
        v["@p_anID"] = id;
        string subject = SqlType.ToText(v["@p_acSubject"]);
        long Count(string where) => SqlType.ToLong(Rows(e, "SELECT COUNT(*) FROM tHE_SetSubj WHERE " + where, v)[0][0]) ?? 0;
        string error =
            string.IsNullOrWhiteSpace(subject) ? "The owner has no subject code (acSubject)." :
            id != 0 && Count("anQId = @p_anID") == 0 ? $"There is no owner with anQId {id}." :
            Count("acSubject = @p_acSubject AND anQId <> @p_anID") > 0 ? $"Subject '{subject.Trim()}' already exists." : null;
        if (error != null) { a["@p_cerror"].Value = error; return; }
        e.Run(id == 0
            ? $"INSERT INTO tHE_SetSubj (acBuyer, {string.Join(", ", OwnerColumns.Select(c => c.Column))}) VALUES ('T', {string.Join(", ", OwnerColumns.Select(c => c.Param))})"
            : $"UPDATE tHE_SetSubj SET adTimeChg = GETDATE(), {string.Join(", ", OwnerColumns.Select(c => c.Column + " = " + c.Param))} WHERE anQId = @p_anID",
            v, new List<Result>());
    }
}
