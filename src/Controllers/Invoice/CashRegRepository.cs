/*
 * Data access for cash register receipts over SQL Server through Dapper: writing a receipt with
 * its items and optional signature, closing receipts into a Z report through a stored procedure,
 * and reading receipts, linked invoices and closure reports. Every method opens its own connection
 * from BaseRepository and disposes it before returning. Reads load the header rows first, key them
 * by acKey (or acDoc1 for closures), then fetch child rows for all keys in one IN-list query and
 * split them per header in memory. Insert and CloseCashReg write inside one transaction and commit
 * only on their success path.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using VetWebApi.Models.Bill;
using VetWebApi.Models.Register;
using VetWebApi.Repository;

namespace VetWebApi.Controllers.Invoice
{

    /// <summary>
    /// Thin repository over BaseRepository; it holds no state of its own beyond the connection
    /// string passed to the base constructor.
    /// </summary>
    class CashRegRepository : BaseRepository
    {
        public CashRegRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Writes one receipt header, its optional signature and its items in one transaction;
        /// returns true only after Commit, and any exception from a statement leaves the using
        /// block with the transaction uncommitted when it is disposed.
        /// </summary>
        public bool Insert(CashRegWrapper cashRegWrapper)
        {
            using (var con = GetOpenConnection())
            {
                using (var tran = con.BeginTransaction())
                {

                    // The temp table must exist before cashRegisterInsertSql runs, which reads
                    // from it; it is created on the same connection and transaction so the later
                    // batch sees it.
                    var isUnicode = getIsUnicode();
                    string query = @"CREATE TABLE [#tVT_CashRegSignature](
	                                    [acSignature] varbinary(max) NULL)";
                    // When getIsUnicode reports true, the DDL text is passed through
                    // replaceTextForUnicode before running; the other statements are sent
                    // unchanged.
                    if (isUnicode)
                    {
                        query = replaceTextForUnicode(query);
                    }
                    con.Query(query, null, tran);

                    // One batch: the signature goes into the temp table, then into tPA_Signature
                    // only when not NULL, with OUTPUT capturing new ids; the header is inserted
                    // with acType 'P', anPaid equal to anValue, currency from
                    // fHE_GetPrimCurrency(GETDATE()) and clerk from fPA_UserGetCurrentUserId().
                    // CROSS APPLY pairs each captured signature id with the header id, so with a
                    // NULL signature @SignatureIns is empty and no link row is written.
                    var cashRegisterInsertSql = @"
                                                DECLARE @SignatureIns TABLE (
	                                                anSignatureQId INT
                                                )
                                                DECLARE @CashRegIns TABLE (
	                                                anCashRegQId INT
                                                )

                                                INSERT INTO #tVT_CashRegSignature (acSignature) VALUES (@acSignature)

			                                    INSERT INTO tPA_Signature (acSignature)
			                                    OUTPUT inserted.anQId INTO @SignatureIns(anSignatureQId)
			                                    SELECT acSignature FROM #tVT_CashRegSignature
                                                WHERE acSignature IS NOT NULL

                                                  INSERT INTO [dbo].[tHE_CashReg]
                                                         ([acKey]
                                                         ,[acSubject]
                                                         ,[acDocType]
                                                         ,[acType]
                                                         ,[anValue]
                                                         ,[anPaid]
                                                         ,[adDate]
														,[acNote]
														,[acCurrency]
														,[anClerk])
                                                   OUTPUT inserted.anQId INTO @CashRegIns(anCashRegQId)
                                                   VALUES
                                                         (@acKey      
                                                         ,@acSubject
                                                         ,@acDocType
                                                         ,'P'
                                                         ,@anValue
                                                         ,@anValue
                                                         ,@adDate
														,@acNote
														,[dbo].[fHE_GetPrimCurrency](GETDATE())
														,( select dbo.fPA_UserGetCurrentUserId()))

			                                        INSERT INTO dbo.tPA_LinkCashRegSignature(anCashRegID, anSignatureID)
			                                        SELECT c.anCashRegQId, s.anSignatureQId FROM @SignatureIns s
			                                        CROSS APPLY @CashRegIns c";


                    // Each item row carries its own acKey, link key and line number; none are
                    // derived here, so the caller must set them consistently with the header's
                    // acKey.
                    var cashRegItemInsertSql =
                                                @"INSERT INTO[dbo].[tHE_CashRegItem]
                                                         ([acKey]
                                                         ,[acLnkKey]
                                                         ,[anNo]
                                                         ,[acName]
                                                         ,[acPayMethod]
                                                         ,[anAmount]
														 )
                                                   VALUES
                                                         ( @acKey
                                                         , @acLnkKey
                                                         , @anNo
                                                         , @acName
                                                         , @acPayMethod
                                                         , @anAmount
														 )";

                    // Dapper binds @acKey, @acSubject, @acDocType, @anValue, @adDate, @acNote and
                    // @acSignature by name from the header object's properties.
                    con.Execute(cashRegisterInsertSql, cashRegWrapper.cashRegister, tran);


                    // A null item list is allowed and simply writes a header with no items; each
                    // item is a separate Execute, in list order, within the same transaction.
                    if (cashRegWrapper.cashRegItems != null)
                    {
                        foreach (var cashRegItem in cashRegWrapper.cashRegItems)
                        {
                            con.Execute(cashRegItemInsertSql, cashRegItem, tran);
                        }
                    }
                    tran.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns up to the 30 newest receipts of one subject (highest anQId first), each with its
        /// signature and its items attached.
        /// </summary>
        internal IEnumerable<CashRegWrapper> getAllCashRegisterForSubject(string acSubject)
        {
            using (var con = GetOpenConnection())
            {
                // The LEFT JOINs keep receipts that have no linked signature, giving acSignature
                // NULL; a receipt linked to two signatures would return two rows with the same
                // acKey.
                var cashRegisterQuery = @"select top 30 c.[anQId], c.[acKey], c.[acSubject], c.[acDocType], c.[adDate], c.[acType], c.[anValue], c.[acNote], sig.[acSignature]
                                                    from [dbo].[tHE_CashReg] c
                                                    left join tPA_LinkCashRegSignature lnk on lnk.anCashRegID = c.anQid
                                                    left join tPA_Signature sig on lnk.anSignatureID = sig.anQid
                                                    where acSubject = @acSubject order by anQId desc";
                // ToDictionary needs one row per acKey and throws ArgumentException on a duplicate
                // key, for example the two-signature case above.
                var cashRegWrapperList = con.Query<CashReg>(cashRegisterQuery, new { acSubject = acSubject }).ToDictionary(a => a.acKey, a => new CashRegWrapper(a));

                // Dapper expands @acKeys into one parameter per dictionary key, so all items for
                // the listed receipts come back in one round trip.
                var cashregItemQuery = @"select  acKey, anNo,acName,acPayMethod, anAmount, anQid from tHE_CashRegItem where acKey in @acKeys";
                var cashRegItems = con.Query<CashRegItem>(cashregItemQuery, new { acKeys = cashRegWrapperList.Keys });
                // Dapper buffers the query result by default, so each lazy Where filters the
                // in-memory list and still works after the connection is disposed.
                foreach (var wrapper in cashRegWrapperList.Values)
                {

                    wrapper.cashRegItems = cashRegItems.Where(a => a.acKey == wrapper.cashRegister.acKey);
                }

                return cashRegWrapperList.Values;
            }
        }
        /// <summary>
        /// Same flow as getAllCashRegisterForSubject, but filtered by document type and capped at
        /// the 100 newest receipts.
        /// </summary>
        internal IEnumerable<CashRegWrapper> getAllCashRegisterForVet(string acDocType)
        {
            using (var con = GetOpenConnection())
            {
                var cashRegisterQuery = @"select top 100 c.[anQId], c.[acKey], c.[acSubject], c.[acDocType], c.[adDate], c.[acType], c.[anValue], c.[acNote], sig.[acSignature]
                                                    from [dbo].[tHE_CashReg] c
                                                    left join tPA_LinkCashRegSignature lnk on lnk.anCashRegID = c.anQid
                                                    left join tPA_Signature sig on lnk.anSignatureID = sig.anQid
                                                    where acDocType = @acDocType order by anQId desc";
                var cashRegWrapperList = con.Query<CashReg>(cashRegisterQuery, new { acDocType = acDocType }).ToDictionary(a => a.acKey, a => new CashRegWrapper(a));

                var cashregItemQuery = @"select  acKey, anNo,acName,acPayMethod, anAmount, anQid from tHE_CashRegItem where acKey in @acKeys";
                var cashRegItems = con.Query<CashRegItem>(cashregItemQuery, new { acKeys = cashRegWrapperList.Keys });
                foreach (var wrapper in cashRegWrapperList.Values)
                {

                    wrapper.cashRegItems = cashRegItems.Where(a => a.acKey == wrapper.cashRegister.acKey);
                }

                return cashRegWrapperList.Values;
            }
        }

        /// <summary>
        /// Produces a Z report through pHE_PosMoveZReportCreate; cZReportKey is always assigned
        /// from the output parameter, and the call returns true only when it is non-empty.
        /// </summary>
        public bool CloseCashReg(CashReg cashReg, out string cZReportKey)
        {
            using (var con = GetOpenConnection())
            {

                // The current user id is read before the transaction starts; if the function
                // returns no row, FirstOrDefault passes 0 as @iClerk.
                var clerkId = con.Query<int>("select dbo.fPA_UserGetCurrentUserId()").ToList();
                using (var tran = con.BeginTransaction())
                {
                    string query = "pHE_PosMoveZReportCreate";
                    var p = new DynamicParameters();
                    // The output parameter is sized to 13 characters, the same width as @cKeyTo,
                    // so the procedure's key fits.
                    p.Add("@cZReportKey", dbType: System.Data.DbType.String, direction: System.Data.ParameterDirection.Output, size: 13);
                    p.Add("@cDocType", cashReg.acDocType, System.Data.DbType.String, System.Data.ParameterDirection.Input, 4);
                    p.Add("@dDateTo", cashReg.adDate, System.Data.DbType.DateTime, System.Data.ParameterDirection.Input);
                    p.Add("@cKeyTo", cashReg.acKey, System.Data.DbType.String, System.Data.ParameterDirection.Input, 13);
                    p.Add("@iClerk", clerkId.FirstOrDefault(), System.Data.DbType.Int32, System.Data.ParameterDirection.Input, 13);

                    // @nUserId is bound from acSubject with DbType Int32, so the provider must be
                    // able to convert the subject text to an integer.
                    p.Add("@nUserId", cashReg.acSubject, System.Data.DbType.Int32, System.Data.ParameterDirection.Input);
                    p.Add("@nZReportNo2CashReg", 0, System.Data.DbType.Int32, System.Data.ParameterDirection.Input);
                    p.Add("@nZReportDateType", 0, System.Data.DbType.Int32, System.Data.ParameterDirection.Input);




                    // The procedure runs inside the transaction so its changes stay uncommitted
                    // until the returned key is checked.
                    con.Query(query, p, commandType: System.Data.CommandType.StoredProcedure, transaction: tran);
                    cZReportKey = p.Get<string>("@cZReportKey");
                    // An empty or null key returns false without Commit, so disposing the
                    // transaction discards whatever the procedure wrote.
                    if (!String.IsNullOrEmpty(cZReportKey))
                    {
                        tran.Commit();
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Returns up to the 100 newest receipts of the clerk that appear as a link key in
        /// tHE_LinkMoveCashReg, headers only, without items or signatures.
        /// </summary>
        internal IEnumerable<CashReg> GetAllCashRegisterByUser(string anClerk)
        {
            using (var con = GetOpenConnection())
            {
                string query = @"select top 100 [anQId],[acKey], [acSubject], [acDocType],[adDate], [acType], [anValue],[acNote] 
                                                from [dbo].[tHE_CashReg] 
                                                where anClerk = @anClerk AND acKey IN (Select Distinct aclnkkey From tHE_LinkMoveCashReg)
                                                order by anQId desc";
                var cashRegisters = con.Query<CashReg>(query, new { anClerk = anClerk });



                return cashRegisters;
            }
        }

        /// <summary>
        /// Returns the clerk's 30 newest linked receipts, each with its items, linked invoices and
        /// a three-part closure report, built with three extra queries per receipt.
        /// </summary>
        internal IEnumerable<CashRegWrapper> getAllCashRegisterForUser(string anClerk)
        {
            using (var con = GetOpenConnection())
            {
                // The document type is resolved through two nested scalar subqueries: the clerk's
                // mobile device gives an invoice doc type, which tpa_setdoctype maps to a cash
                // register doc type. If either subquery returns more than one row SQL Server
                // raises an error; if none, the comparison with NULL is unknown and no receipt
                // matches.
                var cashRegisterQuery = @"select top 30 [anQId],[acKey], [acSubject], [acDocType],[adDate], [acType], [anValue],[acNote]
                            from [dbo].[tHE_CashReg] 
                            where anClerk = @anClerk 
                            AND acKey IN (Select Distinct aclnkkey From tHE_LinkMoveCashReg) 
                            AND acdoctype = (select acdoctypecashreg From tpa_setdoctype where acDocType = (Select acDocTypeMobileInv from tvt_linkmobiledevices where anUserIns = @anClerk))
                            order by anQId desc";
                var cashRegWrapperList = con.Query<CashReg>(cashRegisterQuery, new { anClerk = anClerk }).ToDictionary(a => a.acKey, a => new CashRegWrapper(a));

                var cashregItemQuery = @"select  acKey, anNo,acName,acPayMethod, anAmount, anQid from tHE_CashRegItem where acKey in @acKeys";
                var cashRegItems = con.Query<CashRegItem>(cashregItemQuery, new { acKeys = cashRegWrapperList.Keys });


                // Linked invoices come from the overview view, where acLnkKey holds the receipt
                // key and acKey the invoice key, hence the filter on acLnkKey.
                var linkCashRegInvoicesQuery = @"select acLnkKey, acKey, adDate, adDateTimePrint, acReceiver, anForPay from vHE_CashRegItemOverview where acLnkKey in @acKeys";
                var linkCashRegInvoices = con.Query<LinkCashRegInvoice>(linkCashRegInvoicesQuery, new { acKeys = cashRegWrapperList.Keys });

                // Items and invoices are split in memory, but the report queries below run once
                // per receipt on the still-open connection.
                foreach (var wrapper in cashRegWrapperList.Values)
                {

                    wrapper.cashRegItems = cashRegItems.Where(a => a.acKey == wrapper.cashRegister.acKey);
                    wrapper.linkCashRegInvoices = linkCashRegInvoices.Where(a => a.acLnkKey == wrapper.cashRegister.acKey);
                    var closeWrapper = new CloseCashRegisterWrapper();
                    // Totals paid amounts per payment method name for the invoices linked to this
                    // receipt; the LEFT JOINs keep invoices without a cash row, which then fall
                    // into a group whose name is NULL.
                    var reportByPaymentTypeQuery =
                                                @"select null, pm.acname as name, sum(mc.anAmount) as anAmount, null
												from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
												LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
												LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
												where m.acLnkKey = @acKeys
												group by pm.acName";
                    IEnumerable<ReportItem> reportByPaymentType = con.Query<ReportItem>(reportByPaymentTypeQuery, new { acKeys = wrapper.cashRegister.acKey });
                    closeWrapper.reportByPaymentType = reportByPaymentType;

                    // Same joins without grouping: one row per invoice and payment row, ordered by
                    // method name then invoice key so a reader can list invoices under each
                    // method.
                    var reportByPaymentTypeAndInvoiceQuery = @"
												select m.acKey, pm.acname as name, mc.anAmount, null
                                                from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
                                                LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
                                                LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
												where m.acLnkKey = @acKeys
                                                ORDER BY name, acKey";
                    IEnumerable<ReportItem> reportByPaymentTypeAndInvoice = con.Query<ReportItem>(reportByPaymentTypeAndInvoiceQuery, new { acKeys = wrapper.cashRegister.acKey });
                    closeWrapper.reportByPaymentTypeAndInvoice = reportByPaymentTypeAndInvoice;

                    // Groups invoice lines by VAT code and rate, summing VAT and base; the name is
                    // built as code, ' - ', rate, '%', so code A at rate 22 reads 'A - 22%'.
                    var reportByTaxQuery = @"	select null, concat(mi.acVATCode,' - ',mi.anVAT,'%') as name, sum(mi.anPVVAT) as anAmount, sum(mi.anPVVATBase) as anBase
                                                from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
                                                LEFT join tHE_MoveItem mi ON mi.acKey = m.acKey
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
                                                where m.acLnkKey = @acKeys
                                                GROUP BY mi.acVATCode, mi.anVAT";
                    IEnumerable<ReportItem> reportByTax = con.Query<ReportItem>(reportByTaxQuery, new { acKeys = wrapper.cashRegister.acKey });
                    closeWrapper.reportByTax = reportByTax;
                    wrapper.closeCashRegisterWrapper = closeWrapper;

                }

                return cashRegWrapperList.Values;
            }
        }

        /// <summary>
        /// Same as getAllCashRegisterForUser with an extra acDoc1 filter and without the report
        /// queries; it supplies the per-closure subItems of getAllCashRegisterClosuresForUser.
        /// </summary>
        internal IEnumerable<CashRegWrapper> getCashRegisterForUserByAcDoc(string anClerk, string acDoc1)
        {
            using (var con = GetOpenConnection())
            {
                var cashRegisterQuery = @"select top 30 [anQId],[acKey], [acSubject], [acDocType],[adDate], [acType], [anValue],[acNote]
                            from [dbo].[tHE_CashReg] 
                            where anClerk = @anClerk 
                            AND acDoc1 = @acDoc1
                            AND acKey IN (Select Distinct aclnkkey From tHE_LinkMoveCashReg) 
                            AND acdoctype = (select acdoctypecashreg From tpa_setdoctype where acDocType = (Select acDocTypeMobileInv from tvt_linkmobiledevices where anUserIns = @anClerk))
                            order by anQId desc";
                // Both parameters are bound by name; @anClerk feeds the clerk filter and the doc
                // type subquery.
                var cashRegWrapperList = con.Query<CashReg>(cashRegisterQuery, new { anClerk = anClerk, acDoc1 = acDoc1 }).ToDictionary(a => a.acKey, a => new CashRegWrapper(a));

                var cashregItemQuery = @"select  acKey, anNo,acName,acPayMethod, anAmount, anQid from tHE_CashRegItem where acKey in @acKeys";
                var cashRegItems = con.Query<CashRegItem>(cashregItemQuery, new { acKeys = cashRegWrapperList.Keys });


                var linkCashRegInvoicesQuery = @"select acLnkKey, acKey, adDate, adDateTimePrint, acReceiver, anForPay from vHE_CashRegItemOverview where acLnkKey in @acKeys";
                var linkCashRegInvoices = con.Query<LinkCashRegInvoice>(linkCashRegInvoicesQuery, new { acKeys = cashRegWrapperList.Keys });

                foreach (var wrapper in cashRegWrapperList.Values)
                {

                    wrapper.cashRegItems = cashRegItems.Where(a => a.acKey == wrapper.cashRegister.acKey);
                    wrapper.linkCashRegInvoices = linkCashRegInvoices.Where(a => a.acLnkKey == wrapper.cashRegister.acKey);
                }

                return cashRegWrapperList.Values;
            }
        }

        /// <summary>
        /// Builds the three closure reports for one receipt key; the queries compare acLnkKey with
        /// equality, so only invoices linked to that single receipt count.
        /// </summary>
        internal CloseCashRegisterWrapper getCloseCashRegisterByAcKey(string acKey)
        {
            using (var con = GetOpenConnection())
            {
                CloseCashRegisterWrapper closeCashRegisterWrapper = new CloseCashRegisterWrapper();
                // Sums paid amounts per payment method name for the invoices linked to this
                // receipt key.
                var reportByPaymentTypeQuery =
                                                    @"select null, pm.acname as name, sum(mc.anAmount) as anAmount, null
												from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
												LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
												LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
												where m.acLnkKey = @acKeys
												group by pm.acName";
                IEnumerable<ReportItem> reportByPaymentType = con.Query<ReportItem>(reportByPaymentTypeQuery, new { acKeys = acKey });
                closeCashRegisterWrapper.reportByPaymentType = reportByPaymentType;

                // Lists each invoice with its payment method and amount, ordered by method name
                // then invoice key.
                var reportByPaymentTypeAndInvoiceQuery = @"
												select m.acKey, pm.acname as name, mc.anAmount, null
                                                from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
                                                LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
                                                LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
												where m.acLnkKey = @acKeys
                                                ORDER BY name, acKey";
                IEnumerable<ReportItem> reportByPaymentTypeAndInvoice = con.Query<ReportItem>(reportByPaymentTypeAndInvoiceQuery, new { acKeys = acKey });
                closeCashRegisterWrapper.reportByPaymentTypeAndInvoice = reportByPaymentTypeAndInvoice;

                // Groups invoice lines by VAT code and rate, summing VAT amount and base, with a
                // 'code - rate%' name.
                var reportByTaxQuery = @"	select null, concat(mi.acVATCode,' - ',mi.anVAT,'%') as name, sum(mi.anPVVAT) as anAmount, sum(mi.anPVVATBase) as anBase
                                                from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
                                                LEFT join tHE_MoveItem mi ON mi.acKey = m.acKey
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
                                                where m.acLnkKey = @acKeys
                                                GROUP BY mi.acVATCode, mi.anVAT";
                IEnumerable<ReportItem> reportByTax = con.Query<ReportItem>(reportByTaxQuery, new { acKeys = acKey });
                closeCashRegisterWrapper.reportByTax = reportByTax;
                return closeCashRegisterWrapper;
            }
        }

        /// <summary>
        /// Builds the same three reports, but across every receipt sharing the given acDoc1, with
        /// no clerk filter.
        /// </summary>
        internal CloseCashRegisterWrapper getCloseCashRegisterByAcDoc(string acDoc)
        {

            using (var con = GetOpenConnection())
            {
                // FOR XML PATH('') joins the keys as ', K1, K2', and STUFF removes the first two
                // characters, giving 'K1, K2'.
                string queryCashReg = @"SELECT Stuff((SELECT ', ' + t2.acKey FROM tHE_CashReg t2
                                      WHERE  t2.acDoc1 = @acDoc1
                                      FOR XML PATH('')), 1, 2, '') acKeys";
                // Splitting on ',' and trimming turns 'K1, K2' into K1 and K2, which Dapper then
                // expands as the IN list of the report queries below.
                var acKeys = ((string)con.ExecuteScalar(queryCashReg, new { acDoc1 = acDoc })).Split(',').Select(p => p.Trim()).ToList();


                var closeCashRegisterWrapper = new CloseCashRegisterWrapper();
                // Same payment method totals as the single-key version, but IN @acKeys sums across
                // all receipts of the closure.
                var reportByPaymentTypeQuery =
                                                    @"select null, pm.acname as name, sum(mc.anAmount) as anAmount, null
												from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
												LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
												LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
												where m.acLnkKey in @acKeys
												group by pm.acName";
                IEnumerable<ReportItem> reportByPaymentType = con.Query<ReportItem>(reportByPaymentTypeQuery, new { acKeys = acKeys });
                closeCashRegisterWrapper.reportByPaymentType = reportByPaymentType;

                // One row per invoice and payment row across all receipts of the closure, ordered
                // by method name then invoice key.
                var reportByPaymentTypeAndInvoiceQuery = @"
												select m.acKey, pm.acname as name, mc.anAmount, null
                                                from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
                                                LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
                                                LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
												where m.acLnkKey in @acKeys
                                                ORDER BY name, acKey";
                IEnumerable<ReportItem> reportByPaymentTypeAndInvoice = con.Query<ReportItem>(reportByPaymentTypeAndInvoiceQuery, new { acKeys = acKeys });
                closeCashRegisterWrapper.reportByPaymentTypeAndInvoice = reportByPaymentTypeAndInvoice;

                // VAT totals per code and rate across all receipts of the closure.
                var reportByTaxQuery = @"	select null, concat(mi.acVATCode,' - ',mi.anVAT,'%') as name, sum(mi.anPVVAT) as anAmount, sum(mi.anPVVATBase) as anBase
                                                from vHE_CashRegItemOverview m
                                                JOIN tHE_Move i ON m.ackey = i.acKey
                                                LEFT join tHE_MoveItem mi ON mi.acKey = m.acKey
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
                                                where m.acLnkKey in @acKeys
                                                GROUP BY mi.acVATCode, mi.anVAT";
                IEnumerable<ReportItem> reportByTax = con.Query<ReportItem>(reportByTaxQuery, new { acKeys = acKeys });
                closeCashRegisterWrapper.reportByTax = reportByTax;
                return closeCashRegisterWrapper;
            }

        }


        /// <summary>
        /// Lists the clerk's closures (from up to 30 rows), newest by adTimeIns. Each groups the receipts
        /// sharing an acDoc1 with their summed value, count and comma-joined keys. Rows with an
        /// empty or NULL acDoc1 are excluded. The query gives one row per adDate, doc type and
        /// adTimeIns, so the rows of one acDoc1 are merged into its newest before ToDictionary.
        /// </summary>
        internal IEnumerable<CashRegWrapper> getAllCashRegisterClosuresForUser(string anClerk)
        {
            using (var con = GetOpenConnection())
            {
                // The acKey column is a correlated subquery that depends only on acDoc1 and the
                // clerk, so every row of one acDoc1 carries the same joined key list, such as 'K1,
                // K2'.
                var cashRegisterQuery = @" select top 30
                    acDoc1 , 
                    sum(anValue) anValue, 
                    count(*) invoicesQuantity,
                    adDate ,
                    adTimeIns,
                    acDocType ,
                    Stuff((SELECT ', ' + t2.acKey
                                  FROM   tHE_CashReg t2 
                                  WHERE  t2.acDoc1  = t1.acDoc1 
                                    AND t2.anClerk = @anClerk
                                  FOR XML PATH('')), 1, 2, '') acKey
                    from dbo.tHE_CashReg t1 
                    where anClerk =  @anClerk
                    AND acKey IN (Select Distinct aclnkkey From tHE_LinkMoveCashReg) 
                    AND acdoctype = (select acdoctypecashreg From tpa_setdoctype where acDocType = (Select acDocTypeMobileInv from tvt_linkmobiledevices where anUserIns =  @anClerk))
                    and isnull(acDoc1, '') <> ''
                    group by acDoc1, adDate, acDocType, adTimeIns
                    order by adTimeIns desc";
                // Aggregate mutates the first row of each group: rows D1 with anValue 10 and
                // quantity 1, and D1 with 15 and 2, become one row with 25 and 3, and its adDate
                // and adTimeIns stay those of the first row.
                var cashRegWrapperList = con.Query<CashReg>(cashRegisterQuery, new { anClerk = anClerk }).GroupBy(a => a.acDoc1)
                    .ToDictionary(g => g.Key, g => new CashRegWrapper(g.Aggregate((a, b) => { a.anValue += b.anValue; a.invoicesQuantity += b.invoicesQuantity; return a; })));

                var cashregItemQuery = @"SELECT i.acKey, i.anNo, i.acName, i.acPayMethod, i.anAmount, i.anQId FROM dbo.tHE_CashRegItem i JOIN dbo.tHE_CashReg r ON r.acKey = i.acKey WHERE r.acDoc1 IN @acDoc1Array";
                // Builds a comma-separated acDoc1 list for the IN queries, skipping empty values:
                // closures D1 and D2 give 'D1,D2,' and then 'D1,D2' once the trailing comma is
                // removed.
                string acDoc1List = "";
                foreach (var cashRegWrapper in cashRegWrapperList.Values)
                {
                    if (cashRegWrapper.cashRegister.acDoc1 != "")
                    {
                        acDoc1List = acDoc1List + cashRegWrapper.cashRegister.acDoc1 + ",";
                    }
                }
                if (acDoc1List != "")
                {
                    acDoc1List = acDoc1List.Remove(acDoc1List.Length - 1);
                }
                // Split turns the list back into an array that Dapper expands into an IN list; the
                // join to tHE_CashReg selects items through their receipt's acDoc1.
                var cashRegItems = con.Query<CashRegItem>(cashregItemQuery, new { acDoc1Array = acDoc1List.Split(',') });


                // Linked invoices are joined through acLnkKey to receipts of the listed closures,
                // with the same IN-list expansion.
                var linkCashRegInvoicesQuery = @"SELECT i.acLnkKey, i.acKey, i.adDate, i.adDateTimePrint, i.acReceiver, i.anForPay FROM dbo.vHE_CashRegItemOverview i JOIN dbo.tHE_CashReg r ON r.acKey = i.acLnkKey WHERE r.acDoc1 IN @acDoc1Array";
                var linkCashRegInvoices = con.Query<LinkCashRegInvoice>(linkCashRegInvoicesQuery, new { acDoc1Array = acDoc1List.Split(',') });

                foreach (var wrapper in cashRegWrapperList.Values)
                {
                    // Here acKey holds the joined key list of the closure, so string Contains
                    // checks whether the item's receipt key occurs within that text.
                    wrapper.cashRegItems = cashRegItems.Where(a => wrapper.cashRegister.acKey.Contains(a.acKey));
                    wrapper.linkCashRegInvoices = linkCashRegInvoices.Where(a => wrapper.cashRegister.acKey.Contains(a.acLnkKey));
                    // The nested call opens a second connection per closure while this one is
                    // still open, adding its own queries for each closure returned.
                    wrapper.subItems = getCashRegisterForUserByAcDoc(anClerk, wrapper.cashRegister.acDoc1);
                }

                return cashRegWrapperList.Values;
            }
        }
    }

}
