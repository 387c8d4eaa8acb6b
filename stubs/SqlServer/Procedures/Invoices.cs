// Stand-in for Microsoft SQL Server: the ERP's invoice procedures - posting a mobile invoice (POS move) from the
// session's #temp tables, its treatment links, payment edits, fiscal business premises and the Z report.
using System.Globalization;

namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>Posts the invoice in #tHE_Move and its lines, payments, serial numbers, sub-items and treatment links
    /// (#tHE_MoveItem, #tHE_MoveCash, #tHE_MoveItemSerialNo, #tHE_MoveItemSubIdent, #tVT_LnkTreatmentAnimalBillingMoveItem)
    /// into tHE_Move and its tables, replacing an earlier post of the same key. Sub-items go on an issue document of
    /// @cDocTypeTreatment linked line by line. @cError tells why it refuses, or that the document is fiscalised.</summary>
    static void pVT_TranInvoceFromMobile(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var head = Rows(e, "SELECT acKey, anForPay, anRoundItem, anRoundHead FROM #tHE_Move");
        if (head.Count != 1) { a["@cerror"].Value = "There is no document to post."; return; }
        var key = (string)head[0][0];
        var k = ParamValues(a);
        (k["@acKey"], k["@cDocType"], k["@anRoundItem"], k["@anRoundValueOC"]) = (key, k["@cDocTypeTreatment"], RoundingStep(head[0][2]), RoundingStep(head[0][3]));
        if (Rows(e, "SELECT 1 FROM tHE_MoveFiscalisation WHERE acKey = @acKey AND acJIR <> ''", k).Count > 0)
        { a["@cerror"].Value = $"Document {key} is Fiscalized"; return; }
        if (Rows(e, "SELECT 1 FROM #tHE_MoveItem").Count == 0) { a["@cerror"].Value = $"Document {key} has no items."; return; }
        var cash = Rows(e, "SELECT count(*), sum(anAmount) FROM #tHE_MoveCash")[0];
        if ((long)cash[0] > 0 && Math.Abs(SqlType.ToDecimal(cash[1]).Value - SqlType.ToDecimal(head[0][1]).Value) >= 0.005m)
        { a["@cerror"].Value = $"The payments of document {key} ({cash[1]}) do not add up to its amount for payment ({head[0][1]})."; return; }
        if (Rows(e, "SELECT 1 FROM #tHE_MoveItemSubIdent").Count > 0 && string.IsNullOrEmpty(k["@cDocType"] as string))
        { a["@cerror"].Value = $"Document {key} has sub-items but no document type to issue them."; return; }

        e.Run(@"DELETE FROM tHE_MoveItemSerialNo WHERE acKey = @acKey OR acKey IN (SELECT acKey FROM tHE_LinkMoveItemMoveItem WHERE acLnkKey = @acKey)
                DELETE FROM tHE_MoveItem WHERE acKey = @acKey OR acKey IN (SELECT acKey FROM tHE_LinkMoveItemMoveItem WHERE acLnkKey = @acKey)
                DELETE FROM tHE_Move WHERE acKey = @acKey OR acKey IN (SELECT acKey FROM tHE_LinkMoveItemMoveItem WHERE acLnkKey = @acKey)
                DELETE FROM tHE_LinkMoveItemMoveItem WHERE acLnkKey = @acKey
                DELETE FROM tHE_MoveCash WHERE acKey = @acKey
                DELETE FROM tHE_LinkMoveMove WHERE acKey = @acKey AND acType = 'MS'
                INSERT INTO tHE_Move (acKey, acDocType, adDate, acReceiver, acPayMethod, acDept, adDateVAT, anForPay, anVAT, anValue, anDiscount,
                                      anClerk, acIssuer, acCurrency, adDateTimePrint, acFiscStatus, acDoc1, anRoundItem, anRoundValueOC)
                SELECT acKey, acDocType, adDate, acReceiver, acPayMethod, acDept, adDateVAT, anForPay, anVAT, anValue,
                       (SELECT isnull(sum(anQty * anPrice * anRebate / 100.0), 0) FROM #tHE_MoveItem),
                       anClerk, acIssuer, dbo.fHE_GetPrimCurrency(adDate), adDateTimePrint, acFiscStatus, acTreatment, @anRoundItem, @anRoundValueOC
                FROM #tHE_Move
                INSERT INTO tHE_MoveItem (acKey, anNo, acLnkKey, anLnkNo, acIdent, acName, anQty, acUM, anPrice, anRTPrice, anRebate, acVATCode, anVAT,
                                          anPVForPay, anPVVATBase, anPVVAT, insuranceItem)
                SELECT acKey, anNo, acLnkKey, isnull(anPack, anLnkNo), acIdent, acName, anQty, acUM, anPrice / (1 + rate / 100.0), anPrice, anRebate, acVATCode, rate,
                       forPay, forPay / (1 + rate / 100.0), forPay - forPay / (1 + rate / 100.0), insuranceItem
                FROM (SELECT i.*, isnull(v.anVAT, 0) AS rate, i.anQty * i.anPrice * (1 - i.anRebate / 100.0) AS forPay
                      FROM #tHE_MoveItem i LEFT JOIN tHE_SetTaxType v ON v.acVATCode = i.acVATCode) x
                INSERT INTO tHE_MoveCash (acKey, anNo, acPayMethod, anAmount, acCurrency)
                SELECT acKey, anNo, acPayMethod, anAmount, dbo.fHE_GetPrimCurrency(getdate()) FROM #tHE_MoveCash
                INSERT INTO tHE_MoveItemSerialNo (acKey, anNo, acType, acSerialNo, acIdent, anQty, adDateDue)
                SELECT acKey, anNo, acType, acSerialNo, acIdent, anQty, adDateDue FROM #tHE_MoveItemSerialNo WHERE isnull(anPack, 0) = 0
                INSERT INTO tHE_LinkMoveMove (acKey, acLnkKey, acType) SELECT acKey, acStorno, 'MS' FROM #tHE_Move WHERE isnull(acStorno, '') <> ''", k, r);

        if (Rows(e, "SELECT 1 FROM #tHE_MoveItemSubIdent").Count > 0)
        {
            var prefix = DateTime.Now.ToString("yy", CultureInfo.InvariantCulture) + ((string)k["@cDocType"]).PadRight(4)[..4];
            k["@prefix"] = prefix;
            k["@issue"] = prefix + (1 + (long)Rows(e, "SELECT count(*) FROM tHE_Move WHERE acKey LIKE @prefix + '%'", k)[0][0]).ToString("D7");
            e.Run(@"INSERT INTO tHE_Move (acKey, acDocType, adDate, acReceiver, anClerk, acDept)
                    SELECT @issue, @cDocType, adDate, acReceiver, anClerk, acDept FROM #tHE_Move
                    INSERT INTO tHE_MoveItem (acKey, anNo, acLnkKey, anLnkNo, acIdent, anQty)
                    SELECT @issue, row_number() OVER (ORDER BY anNo, anPack, acIdent), acKey, anPack, acIdent, anQty FROM #tHE_MoveItemSubIdent
                    INSERT INTO tHE_LinkMoveItemMoveItem (acKey, anNo, acLnkKey, anLnkNo)
                    SELECT @issue, row_number() OVER (ORDER BY anNo, anPack, acIdent), acKey, anNo FROM #tHE_MoveItemSubIdent
                    INSERT INTO tHE_MoveItemSerialNo (acKey, anNo, acType, acSerialNo, acIdent, anQty, adDateDue)
                    SELECT l.acKey, l.anNo, s.acType, s.acSerialNo, s.acIdent, s.anQty, s.adDateDue
                    FROM #tHE_MoveItemSerialNo s JOIN tHE_LinkMoveItemMoveItem l ON l.acLnkKey = s.acKey AND l.anLnkNo = s.anNo
                    JOIN tHE_MoveItem m ON m.acKey = l.acKey AND m.anNo = l.anNo AND m.anLnkNo = s.anPack AND m.acIdent = s.acIdent
                    WHERE s.anPack > 0", k, r);
        }
        a["@cerror"].Value = ReplaceTreatmentLinks(e, r);
    }

    /// <summary>The rounding step (0.01) of a number of decimals (2).</summary>
    static object RoundingStep(object decimals) => SqlType.ToLong(decimals) is long d ? Math.Pow(10, -d) : null;

    /// <summary>Replaces the treatment links of the invoices in #tVT_LnkTreatmentAnimalBillingMoveItem with its rows;
    /// the error when a row names an invoice line that does not exist.</summary>
    static string ReplaceTreatmentLinks(Engine e, List<Result> r)
    {
        var missing = Rows(e, @"SELECT l.acLnkKey, l.anLnkNo FROM #tVT_LnkTreatmentAnimalBillingMoveItem l
                                WHERE NOT EXISTS (SELECT 1 FROM tHE_MoveItem i WHERE i.acKey = l.acLnkKey AND i.anNo = l.anLnkNo)");
        if (missing.Count > 0) return $"Document {missing[0][0]} has no line {missing[0][1]} to link to the treatment.";
        e.Run(@"DELETE FROM tVT_LnkTreatmentAnimalBillingMoveItem WHERE acLnkKey IN (SELECT acLnkKey FROM #tVT_LnkTreatmentAnimalBillingMoveItem)
                INSERT INTO tVT_LnkTreatmentAnimalBillingMoveItem (acKey, anNo, anSubNo, acLnkKey, anLnkNo)
                SELECT acKey, anNo, anSubNo, acLnkKey, anLnkNo FROM #tVT_LnkTreatmentAnimalBillingMoveItem", new Dictionary<string, object>(), r);
        return null;
    }

    /// <summary>Links treatment billing lines to invoice lines (#tVT_LnkTreatmentAnimalBillingMoveItem).</summary>
    static void pVT_TranLinkTableFromMobile(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r) =>
        a["@p_cerror"].Value = ReplaceTreatmentLinks(e, r);

    /// <summary>Replaces the payments of invoice @cKey with its rows in #lHE_MoveCashEdit.</summary>
    static void pHE_PosMoveCashRestoreFromEdit(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var k = ParamValues(a);
        if (Rows(e, "SELECT 1 FROM tHE_Move WHERE acKey = @cKey", k).Count == 0) throw new SqlError(50000, $"Document {k["@cKey"]} does not exist.");
        e.Run(@"DELETE FROM tHE_MoveCash WHERE acKey = @cKey
                INSERT INTO tHE_MoveCash (acKey, anNo, acPayMethod, anAmount, acCurrency)
                SELECT acKey, anNo, acPayMethod, anAmount, acCurrency FROM #lHE_MoveCashEdit WHERE acKey = @cKey", k, r);
    }

    /// <summary>Registers (or changes) the fiscal business premise @acWorkPlace and makes it the workplace of @acDocType.</summary>
    static void pVT_TranBusinessPremisesFromMobileToPA(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var k = ParamValues(a);
        if (Rows(e, "SELECT 1 FROM tPA_SetDocType WHERE acDocType = @acDocType", k).Count == 0)
        { a["@cerror"].Value = $"Document type {k["@acDocType"]} does not exist."; return; }
        e.Run(@"DELETE FROM tHE_FiscalWorkPlace WHERE acWorkPlace = @acWorkPlace
                INSERT INTO tHE_FiscalWorkPlace (acWorkPlace, adStartDate, acDesc, anFiscalDevice, acDocType)
                VALUES (@acWorkPlace, @adStartDate, @acDesc, @anFiscalDevice, @acDocType)
                UPDATE tPA_SetDocType SET acWorkPlace = @acWorkPlace WHERE acDocType = @acDocType", k, r);
    }

    /// <summary>Closes the clerk's printed receipts of @cDocType still open (up to @cKeyTo and @dDateTo) into a new Z report,
    /// stamps the cash-register receipts paying them with it (acDoc1) and returns its key; no key when none is open.</summary>
    static void pHE_PosMoveZReportCreate(Engine e, IReadOnlyDictionary<string, Param> a, List<Result> r)
    {
        var k = ParamValues(a);
        const string open = @" FROM vHE_POSMoveReceipt m JOIN tHE_Move i ON i.acKey = m.acKey
                               WHERE m.acDocType = @cDocType AND i.anClerk = @iClerk AND m.adDateTimePrint IS NOT NULL
                                 AND (isnull(@cKeyTo, '') = '' OR m.acKey <= @cKeyTo) AND (@dDateTo IS NULL OR m.adDate <= @dDateTo)";
        if (Rows(e, "SELECT 1" + open, k).Count == 0) { a["@czreportkey"].Value = ""; return; }
        var prefix = DateTime.Now.ToString("yy", CultureInfo.InvariantCulture) + "ZR" + ((string)k["@cDocType"]).PadRight(4)[..4];
        k["@prefix"] = prefix;
        k["@key"] = prefix + (1 + (long)Rows(e, "SELECT count(DISTINCT acKey) FROM tHE_LinkMoveMove WHERE acType = 'ZR' AND acKey LIKE @prefix + '%'", k)[0][0]).ToString("D5");
        e.Run("INSERT INTO tHE_LinkMoveMove (acKey, acLnkKey, acType) SELECT @key, m.acKey, 'ZR'" + open + @"
               UPDATE tHE_CashReg SET acDoc1 = @key WHERE isnull(acDoc1, '') = '' AND acKey IN
                   (SELECT c.acKey FROM tHE_CashRegItem c JOIN tHE_LinkMoveMove z ON z.acLnkKey = c.acLnkKey WHERE z.acKey = @key AND z.acType = 'ZR')", k, r);
        a["@czreportkey"].Value = k["@key"];
    }
}
