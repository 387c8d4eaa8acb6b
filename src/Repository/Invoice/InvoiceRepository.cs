/*
 * Reads and writes invoice documents through Dapper over SqlConnection: tHE_Move heads with their
 * items, payments, serial numbers, fiscalisation rows and print records. The reads query the
 * tables directly. getInvoiceByAcKey loads one head, fetches each child collection in one IN-list
 * query, and then walks linked treatment data per animal and per billing line. The larger writes
 * (Insert, UpdatePaymentType, InsertLinkedItems) first stage rows in session temp tables on one
 * connection and transaction, then call a stored procedure that reads those tables, so the staging
 * and the call must share that connection. Insert commits the invoice before the linked-item and
 * fiscalisation writes run, and those run on connections of their own.
 */
using Dapper;
namespace VetWebApi.Repository.Invoice
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using VetWebApi.Models.Bill;
    using VetWebApi.Repository;
    using Dapper;
    using VetWebApi.Models.Treatment.New;
    using VetWebApi.Models.Treatment;
    using VetWebApi.Models.PeopleAndSubject;
    using VetWebApi.Models.Bill.New;
    using VetWebApi.Models;

    /// <summary>
    /// Every method that reaches the database without being handed a connection opens its own
    /// through GetOpenConnection and disposes it before returning. The only field declared here is
    /// the history limit below.
    /// </summary>
    public class InvoiceRepository : BaseRepository
    {
        /// <summary>
        /// Spliced into the getInvoices SQL text as the TOP count, not passed as a parameter. With
        /// 1000, the query returns at most the 1000 rows with the highest acKey inside its
        /// one-month window.
        /// </summary>
        private readonly int NUMBER_OF_INVOICES_FOR_HISTORY = 1000;

        public InvoiceRepository(string sqlConnection) : base(sqlConnection)
        {

        }

        /// <summary>
        /// Returns the invoice heads of the given document types dated from one month before today
        /// onward, with no items, payments or fiscal data attached. Dapper expands acDocType into
        /// an IN list with one parameter per element. The window uses the database server's date: a
        /// run on the 20th of a month starts at the 20th of the previous month.
        /// </summary>
        public IEnumerable<InvoiceWrapper> getInvoices(IEnumerable<string> acDocType)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // acKey must be unique among the rows because ToDictionary keys the wrappers by
                // it. Each OUTER APPLY takes TOP 1, so a head is never multiplied by several
                // storno links. acStornoFrom is the other key of an 'MS' link where this move is
                // the source, and acStorno is the key of a move whose 'MS' link points at this
                // one.
                var invoiceWrapperDictionary = conn.Query<Move>(@"
																			select distinct top " + NUMBER_OF_INVOICES_FOR_HISTORY + @" m.anQId ,m.acKey,m.acDocType,m.adDate,m.acReceiver,m.acPayMethod,m.acDept,m.adDateVAT,m.anForPay,anVAT,
																				m.anValue,anClerk,m.acIssuer,m.anDiscount,m.acCurrency,m.adDateTimePrint,m.acFiscStatus, m.acDoc1 as  acTreatment,
                                                ms.ACLNKKEY as acStornoFrom, mss.acKey as acStorno
																				from tHE_Move m
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
                                                where acDocType IN @acDocType
                                                and adDate >= DATEADD(MONTH, -1, CAST(GETDATE() AS DATE))
                                                order by m.acKey desc", new { acDocType = acDocType }).ToDictionary(a => a.acKey, a => new InvoiceWrapper(a));

                // Values is a view over the dictionary and is enumerated by the caller after the
                // connection is disposed. That works because Dapper's Query buffers rows by
                // default, so every row is already in memory.
                return invoiceWrapperDictionary.Values;
            }
        }

        /// <summary>
        /// Returns the heads of one document type whose fiscal status is 1, 2 or 3, with no date
        /// window and no row limit. It records the call's duration and outcome through DbLogger on
        /// the same connection, whether the query succeeds or throws.
        /// </summary>
        public IEnumerable<InvoiceWrapper> getUnfiscalizedInvoices(string acDocType)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // Uses the same columns and storno lookups as getInvoices, filtered on
                // acFiscStatus instead of date. Rows come back ordered by acKey descending before
                // they go into the dictionary.
                string sqlQuery = @"
                                SELECT DISTINCT  
                                    m.anQId,
                                    m.acKey,
                                    m.acDocType,
                                    m.adDate,
                                    m.acReceiver,
                                    m.acPayMethod,
                                    m.acDept,
                                    m.adDateVAT,
                                    m.anForPay,
                                    m.anVAT,
                                    m.anValue,
                                    m.anClerk,
                                    m.acIssuer,
                                    m.anDiscount,
                                    m.acCurrency,
                                    m.adDateTimePrint,
                                    m.acFiscStatus,
                                    m.acDoc1 AS acTreatment,
                                    ms.ACLNKKEY AS acStornoFrom, 
                                    mss.acKey AS acStorno
                                FROM tHE_Move m
                                OUTER APPLY (SELECT TOP 1 ms.acLnkKey 
                                             FROM dbo.tHE_LinkMoveMove AS ms 
                                             WHERE ms.acKey = m.acKey AND ms.ACTYPE = 'MS') ms
                                OUTER APPLY (SELECT TOP 1 mss.acKey 
                                             FROM dbo.tHE_LinkMoveMove AS mss 
                                             WHERE mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') mss
                                WHERE acDocType = @acDocType
                                  AND m.acFiscStatus NOT IN (4,6) 
                                  AND m.acFiscStatus IN (1,2,3)
                                ORDER BY m.acKey DESC";

                // Timing starts after the SQL text is built, so the logged milliseconds cover the
                // query and the wrapping into InvoiceWrapper objects.
                var stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                // success stays false unless the dictionary was built, and errorMessage stays null
                // unless an exception was caught. The finally block logs whichever pair results.
                bool success = false;

                try
                {
                    // acDocType is bound as a single value here, unlike getInvoices, which expands
                    // a list.
                    var invoiceWrapperDictionary = conn.Query<Move>(sqlQuery, new { acDocType = acDocType })
                                                       .ToDictionary(a => a.acKey, a => new InvoiceWrapper(a));
                    success = true;
                    return invoiceWrapperDictionary.Values;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    // throw; rethrows the original exception with its stack trace, after its
                    // message has been kept for the log entry.
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    // Runs after the return value is computed or the exception is rethrown. The
                    // connection is still open at that point because the using block ends later.
                    // Insert passes its transaction in this position; this call passes null
                    // because there is none.
                    DbLogger.LogToDb(conn, "getUnfiscalizedInvoices", stopwatch.ElapsedMilliseconds, errorMessage, success, null);
                }
            }
        }

        /// <summary>
        /// Loads one complete invoice by acKey in three stages: the head; then every child
        /// collection, one query each over the head key set; then, when the head links to a
        /// treatment, the treatment tree per animal and per billing line. All queries run one after
        /// another on one connection without a transaction. An acKey with no head row returns null.
        /// </summary>
        public InvoiceWrapper getInvoiceByAcKey(string acKey)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The two CASE expressions turn a rounding step into a count of decimals by
                // finding the first '1' in its text. A step whose text is 0.01 has the '1' at
                // position 4, which gives 4 - 2 = 2 decimals; 0.001 gives 3. With no '1' in the
                // text, the defaults are 6 for items and 2 for the head. acTreatment comes from
                // the treatment link table, and TOP 1 keeps one row when several link rows join.
                var invoiceWrapperDictionary = conn.Query<Move>(@"select distinct top 1 m.anQId ,m.acKey,acDocType,adDate,acReceiver,acPayMethod,m.acDept,adDateVAT,anForPay,anVAT,anValue,anClerk,acIssuer,anDiscount,acCurrency,adDateTimePrint,acFiscStatus,l.acKey as  acTreatment,
                                                ms.ACLNKKEY as acStornoFrom, mss.acKey as acStorno,  us.acWorker as acClerkName,
																case when charindex('1',cast(anRoundItem as varchar)) = 0 then 6 else charindex('1',cast(anRoundItem as varchar))-2  end anRoundItem,
																case when charindex('1',cast(anRoundValueOC as varchar)) = 0 then 2 else charindex('1',cast(anRoundValueOC as varchar))-2  end anRoundHead
																from tHE_Move m
																left join vPA_SysUsersSelect us on m.anClerk=us.anUserId
																left join tVT_LnkTreatmentAnimalBillingMoveItem l on m.acKey=l.acLnkKey
                                                OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
                                               where m.acKey = @acKey
                                               order by m.acKey desc", new { acKey = acKey }).ToDictionary(a => a.acKey, a => new InvoiceWrapper(a));

                // Prices are realiased: the item's anRTPrice becomes anPrice, its anPrice becomes
                // anPriceExlVAT, and the PV columns fill the VAT amount, amount due and VAT base.
                // insuranceItem is 'T' when the ident appears in vVT_InsuranceItem and 'F'
                // otherwise.
                string moveItemQueryText = @"select a.anQId, a.acKey, a.anNo,a.acLnkKey,a.anLnkNo, a.acIdent, a.acName, a.anQty, a.acUM, a.anRTPrice as anPrice, 
                                            a.acVATCode, a.anRebate, a.anVAT,a.anPVVAT as anVatAmount,a.anPVForPay as anForPay,a.anPVVATBase as anVatBase, 
                                            a.anPrice as anPriceExlVAT , case when b.acIdent IS NULL then 'F' else 'T' end  as insuranceItem, a.anLnkNo AS  anPack 
                                            from the_moveitem a 
                                            left join dbo.vVT_InsuranceItem b on a.acIdent = b.acIdent
                                            where acKey in @acKeys";

                string moveCashQueryText = @"select acKey, acPayMethod, anAmount, anNo, anQId from the_movecash where acKey in @acKeys";

                // Merges two sources of serial numbers. Rows filed directly on an item get anPack
                // 0. Rows filed on sub-items linked through tHE_LinkMoveItemMoveItem are reported
                // under the parent's key and number (acLnkKey, anLnkNo), with the sub-item's
                // anLnkNo as anPack. The outer acKey filter therefore applies to the parent key
                // for that second part.
                string moveItemSerialNoQueryText = @"SELECT * FROM (select acKey, anNo, acType, acSerialNo, acIdent, anQty, adDateDue,0 anPack 
                                                    from dbo.the_moveitemserialno 
                                                    UNION ALL
                                                    select l.acLnkKey, l.anLnkNo, mi.acType, mi.acSerialNo, mi.acIdent, mi.anQty, mi.adDateDue, m.anLnkNo anPack 
                                                    from dbo.the_moveitemserialno mi
                                                    JOIN dbo.the_moveitem m ON mi.acKEy = m.acKey and mi.anNo = m.anNo
                                                    JOIN dbo.tHE_LinkMoveItemMoveItem AS l ON l.ACKEY=mi.acKey AND l.ANNO=mi.anNo) a
                                                    where a.acKey in @acKeys";

                string moveFiscalQueryText = @"select acKey, acWorkPlace, anFiscalDevice, anFiscalNumber, acZIK, acJIR, acDocType, acError, adFiscalDate, acFiscalDevice,anFiscVersion, acBarcode, acYearInv  from the_movefiscalisation where acKey in @acKeys";

                string moveFiscalPrintQueryText = @"select anQId, acKey, adTime, anUserId from tHE_MoveFiscalPrints where acKey in @acKeys";

                // Selects treatment links by acLnkKey, the invoice side of the link. acKey in
                // these rows is the same column the head query exposes as acTreatment, and
                // isConsolidated and extractConsolidatedKeys work on that acKey.
                string moveItemCashLinkedQueryText = @"select acKey,anNo,acLnkKey,anLnkNo,anSubNo from tVT_LnkTreatmentAnimalBillingMoveItem where acLnkKey in @acKeys";

                // Lists the sub-item idents of each invoice line, mapped back to the parent line
                // through the link's acLnkKey and anLnkNo, with the sub-item's own anLnkNo as
                // anPack.
                string moveItemSubIdentQueryText = @"Select l.acLnkKey acKey, l.anLnkNo anNo, mi.acIdent, mi.anQty, mi.anLnkNo anPack from  dbo.the_moveitem mi 
                                                    JOIN dbo.tHE_LinkMoveItemMoveItem AS l ON l.ACKEY=mi.acKey AND l.ANNO=mi.anNo
                                                    where l.acLnkKey in @acKeys";

                // Each child query runs once for the whole key set rather than once per head, and
                // Dapper turns the Keys collection into an IN list. With an unknown acKey the key
                // set is empty and these queries return no rows.
                IEnumerable<MoveItemSerialNo> serialNumbers = conn.Query<MoveItemSerialNo>(moveItemSerialNoQueryText, new { acKeys = invoiceWrapperDictionary.Keys });
                IEnumerable<MoveFiscal> moveFiscalWrappers = conn.Query<MoveFiscal>(moveFiscalQueryText, new { acKeys = invoiceWrapperDictionary.Keys });
                IEnumerable<MoveCash> moveCashItems = conn.Query<MoveCash>(moveCashQueryText, new { acKeys = invoiceWrapperDictionary.Keys });
                IEnumerable<MoveFiscalPrint> moveFiscalPrintItems = conn.Query<MoveFiscalPrint>(moveFiscalPrintQueryText, new { acKeys = invoiceWrapperDictionary.Keys });
                IEnumerable<MoveItemSubIdent> subIdents = conn.Query<MoveItemSubIdent>(moveItemSubIdentQueryText, new { acKeys = invoiceWrapperDictionary.Keys });

                // The Dapper call runs immediately, but the select is deferred. Every enumeration
                // of moveItems builds new MoveItemWrapper objects, including the per-head filters
                // below and any later walk by the caller. Each new wrapper scans the whole
                // serial-number and sub-ident lists for rows matching its acKey and anNo.
                var moveItems = (from a in conn.Query<MoveItem>(moveItemQueryText, new { acKeys = invoiceWrapperDictionary.Keys })
                                 select new MoveItemWrapper(a, from c in serialNumbers
                                                               where c.anNo == a.anNo && c.acKey == a.acKey
                                                               select c, from d in subIdents
                                                                         where d.anNo == a.anNo && d.acKey == a.acKey
                                                                         select d));

                var moveCashItemsLinkedToMoveItem = conn.Query<LinkTreatmentAnimalBillingMoveItem>(moveItemCashLinkedQueryText, new { acKeys = invoiceWrapperDictionary.Keys });

                // Each head's collections are deferred filters over the lists loaded above. The
                // foreach variable is fresh on each iteration, so each filter keeps the head it
                // was built for.
                foreach (InvoiceWrapper moveWrapper in invoiceWrapperDictionary.Values)
                {
                    moveWrapper.moveFiscalization = from a in moveFiscalWrappers
                                                    where a.acKey == moveWrapper.move.acKey
                                                    select a;

                    moveWrapper.moveCashItems = from a in moveCashItems
                                                where a.acKey == moveWrapper.move.acKey
                                                select a;

                    moveWrapper.moveItems = from a in moveItems
                                            where a.moveItem.acKey == moveWrapper.move.acKey
                                            select a;

                    moveWrapper.moveFiscalPrints = from a in moveFiscalPrintItems
                                                   where a.acKey == moveWrapper.move.acKey
                                                   select a;

                    // The whole link result is assigned without filtering by head. The query ran
                    // only for this call's key set, and the head query returns at most one row.
                    moveWrapper.lnkAnimalBillingMoveItems = moveCashItemsLinkedToMoveItem;
                }

                // Only a single head receives treatment data and is returned; when no head was
                // found, the method falls through to return null.
                if (invoiceWrapperDictionary.Values != null && invoiceWrapperDictionary.Values.Count == 1)
                {
                    InvoiceWrapper moveWrapper = invoiceWrapperDictionary.Values.ElementAt(0);
                    // Count() over the string counts its characters, so this condition only asks
                    // for a non-empty treatment key; a key made of spaces still passes.
                    if (moveWrapper.move.acTreatment != null && moveWrapper.move.acTreatment.Count() > 0)
                    {
                        // When the link rows name more than one treatment, each distinct treatment
                        // is loaded into consolidatedTreatments in the order its key first
                        // appears. The main treatment further down is loaded either way.
                        if (isConsolidated(moveCashItemsLinkedToMoveItem))
                        {
                            moveWrapper.consolidatedTreatments = new List<TreatmentWrapper>();
                            var consolidatedKeys = extractConsolidatedKeys(moveCashItemsLinkedToMoveItem);
                            // Each distinct treatment key gets its own TreatmentWrapper with head,
                            // animals and per-animal detail. It is built by the same steps as the
                            // main treatment below, keyed by the loop key instead of
                            // move.acTreatment.
                            foreach (string key in consolidatedKeys)
                            {
                                TreatmentWrapper consolData = new TreatmentWrapper();

                                // These query texts are rebuilt on every pass of the key loop but
                                // do not depend on the key; only the bound parameters change.
                                string treatmentHeadRoomQuery = @"select a.anQId, a.acKey,a.acDocType,a.acSubject,a.anUserSupervising,a.adDate,a.acNote, a.abIsPayerPrsn3, a.acPrsn3, a.anValue,a.anRebate,a.anVatBase,a.anVat,a.anForPay, a.acCurrency,a.anTreatmentType, a.anUserResp  , us.acWorker as acUserRespName, sig.acSignature
									from tVT_TreatmentHead a
									left join vPA_SysUsersSelect us on anUserResp=us.anUserId	
                                                    left join tPA_LinkTreatmentSignature lnk on lnk.anTreatmentID = a.anQid
                                                    left join tPA_Signature sig on lnk.anSignatureID = sig.anQid
									where acKey = @acKey";

                                string treatmentAnimalQuery = @"select acKey, anNo, anQId,acAnimalID,acName, acBillingType from tvt_treatmentAnimal where acKey = @acKey";

                                // Pack lines and plain billing lines come from two tables merged
                                // with UNION ALL and are told apart by isPackage: 1 for pack rows,
                                // 0 for the others. The aliases cross over, so the table's
                                // anSalePrice is read into the model's anPrice and its anPrice
                                // into anSalePrice.
                                string treatmentAnimalBillingQuery = @"select * from (Select acKey, anNo, anSubNo,acIdent,acName,anQty, anRebate,acVatCode,anVat,anVatBase,anVatAmount,anForPay,acUm,anValue,anRebateValue, anInsuranceValue,
                                                                anPack,anSalePrice as anPrice, anPrice as anSalePrice, CAST(1 AS BIT) as isPackage
                                                                from tVT_TreatmentAnimalBillingPack
                                                                UNION ALL
                                                                select acKey, anNo, anSubNo,acIdent,acName,anQty, anRebate,acVatCode,anVat,anVatBase,anVatAmount,anForPay,acUm,anValue,anRebateValue, anInsuranceValue,
                                                                anPack,anSalePrice as anPrice, anPrice as anSalePrice, CAST(0 AS BIT) as isPackage
                                                                from tVT_TreatmentAnimalBilling ) A 
                                                                where acKey = @acKey and anNo=@anNo";

                                string treatmentAnimalBillingSerialNoQuery = @"select acKey, anNo, anSubNo,acIdent,acSerialno,anQty, adDateDue
																from tVT_TreatmentAnimalBillingSerialno where acKey = @acKey and anNo=@anNo and anSubNo=@anSubNo";

                                string treatmentAnimalStateQuery = @"select acKey, anNo, anQId,acAnamnesis,acDiagnosis,acGuidelines,acClinicalExaminationNotes,anStatusTemperature,anStatusPulse,anStatusBreath,acStatusNote,anWaitingMilkDays,
																anWaitingMeatDays,anWaitingOrgansDays,adWaitingMilk,adWaitingMeat,acWaitingNote,anStatusWeight,adWaitingOrgans, anWaitingAddDays, anWaitingEggsDays, anWaitingHoneyDays, adWaitingEggs, adWaitingHoney from tVT_TreatmentAnimalState where acKey = @acKey and anNo=@anNo";

                                string treatmentAnimalInsemination = @"select acKey, anNo,anInsemCertNum,acInsemGMid,acInsemCowCalf,acInsemIsBullMother,acInsemRepNum,acInsemBullName,acInsemSemSerNo,anInsemInseminatorID,anInsemRutHours,acInsemRutType,acInsemFertDisturb,adInsemCalvingDate,
																acInsemCalvingCourse,anInsemCalvNum,acInsemCalvSex,acInsemAbortus,acInsemCalvDestiny,anBillNo,anPack,acInsemBullID,anDataFormType,anInsemCalvMale,anInsemCalvFemale,anInsemCalvUnknown,anInsemCalvWeak,anInsemCalvDead,anInsemCalvNormal,anInsemCalvSpacek from tVT_TreatmentAnimalInsemination 
																where acKey = @acKey and anNo=@anNo";

                                string treatmentAnimalReportInsemination = @"select acKey, anNo, anRptInsemCertNum,anRptInsemInsemNo,anRptInsemCertNumFirst,anRptInsemInseminatorID,acRptInsemGMId,acRptInsemBullName,acRptInsemBullID,acRptInsemRepNum,acRptInsemSemSerNo,acRptInsemPregnancy,acRptInsemFertDisturb,acRptInsemTreatment,anBillNo,anPack,anDataFormType from tVT_TreatmentAnimalRptInsemination 
																where acKey = @acKey and anNo=@anNo";

                                string treatmentAnimalVaccination = @"select acKey,anNo,adDate,anPeriod,acVacID,acVacIdent,anQty,anBillNo,acPeriodType,anPack from tVT_TreatmentAnimalVaccination 
																where acKey = @acKey and anNo=@anNo";

                                // This is an inner join with the_setitem, so an insurance row
                                // whose acInsuranceIdent has no matching item there is left out.
                                string treatmentAnimalInsurance = @"select acKey,anNo,acInsurance,acInsuranceNo,anParticipationPerc ,acInsuranceIdent ,adValidTo ,adValidFrom,acVatCode, acServiceTypeInsuranceSubject1 from tvt_TreatmentInsurance
                                                                 join  the_setitem t on t.acIdent=acInsuranceIdent
																where acKey = @acKey and anNo=@anNo";

                                // FirstOrDefault leaves treatmentHeadRoom null when the key has no
                                // head row; animals are still queried and may be empty.
                                consolData.treatmentHeadRoom = conn.Query<Models.Treatment.New.TreatmentHead>(treatmentHeadRoomQuery, new { acKey = key }).FirstOrDefault();
                                IEnumerable<Models.Treatment.New.TreatmentAnimal> animals = conn.Query<Models.Treatment.New.TreatmentAnimal>(treatmentAnimalQuery, new { acKey = key });

                                consolData.animals = new List<TreatmentAnimalWrapper>();

                                foreach (Models.Treatment.New.TreatmentAnimal single_animal in animals)
                                {
                                    TreatmentAnimalWrapper singleAnimalWrapper = new TreatmentAnimalWrapper();
                                    singleAnimalWrapper.treatmentAnimalRoom = single_animal;

                                    // Each animal costs six queries (state, billing, insemination,
                                    // insemination report, vaccination and insurance), plus one
                                    // serial-number query per billing line.
                                    singleAnimalWrapper.animalState = conn.Query<TreatmentAnimalState>(treatmentAnimalStateQuery, new { acKey = key, anNo = single_animal.anNo });

                                    IEnumerable<TreatmentAnimalBilling> billings = conn.Query<TreatmentAnimalBilling>(treatmentAnimalBillingQuery, new { acKey = key, anNo = single_animal.anNo });

                                    singleAnimalWrapper.billing = new List<TreatmentAnimalBillingWrapper>();
                                    singleAnimalWrapper.insemination = conn.Query<TreatmentAnimalInsemination>(treatmentAnimalInsemination, new { acKey = key, anNo = single_animal.anNo });
                                    singleAnimalWrapper.inseminationRpt = conn.Query<TreatmentAnimalRptInsemination>(treatmentAnimalReportInsemination, new { acKey = key, anNo = single_animal.anNo });
                                    singleAnimalWrapper.vaccination = conn.Query<TreatmentAnimalVaccination>(treatmentAnimalVaccination, new { acKey = key, anNo = single_animal.anNo });
                                    singleAnimalWrapper.insurance = conn.Query<Insurance>(treatmentAnimalInsurance, new { acKey = key, anNo = single_animal.anNo });

                                    foreach (TreatmentAnimalBilling single_billing in billings)
                                    {
                                        TreatmentAnimalBillingWrapper billingWrapper = new TreatmentAnimalBillingWrapper();

                                        billingWrapper.billing = single_billing;

                                        // Serial numbers are matched by treatment key, the
                                        // animal's anNo and the billing line's anSubNo, so each
                                        // billing line receives only its own rows.
                                        billingWrapper.serialNoByAnNo = conn.Query<TreatmentAnimalBillingSerialNo>(treatmentAnimalBillingSerialNoQuery, new { acKey = key, anNo = single_animal.anNo, anSubNo = single_billing.anSubNo });

                                        // Concat wraps the previous sequence instead of adding to
                                        // the list. After three lines, billing is a chain of three
                                        // Concat wrappers over the empty starting list. The
                                        // wrapper objects already exist and are not rebuilt when
                                        // the chain is read.
                                        singleAnimalWrapper.billing = singleAnimalWrapper.billing.Concat(new[] { billingWrapper });
                                    }

                                    consolData.animals = consolData.animals.Concat(new[] { singleAnimalWrapper });
                                }

                                moveWrapper.consolidatedTreatments.Add(consolData);
                            }
                        }

                        // The main treatment is the one named by the head's acTreatment. Its query
                        // texts repeat the consolidated ones, apart from column order in the state
                        // query.
                        TreatmentWrapper treatmentData = new TreatmentWrapper();

                        string treatmentHeadQuery = @"select a.anQId, a.acKey,a.acDocType,a.acSubject,a.anUserSupervising,a.adDate,a.acNote, a.abIsPayerPrsn3, a.acPrsn3, a.anValue,a.anRebate,a.anVatBase,a.anVat,a.anForPay, a.acCurrency,a.anTreatmentType, a.anUserResp  , us.acWorker as acUserRespName, sig.acSignature
										from tVT_TreatmentHead a
										left join vPA_SysUsersSelect us on anUserResp=us.anUserId	
                                                left join tPA_LinkTreatmentSignature lnk on lnk.anTreatmentID = a.anQid
                                                left join tPA_Signature sig on lnk.anSignatureID = sig.anQid
										where acKey = @acKey";

                        string mainTreatmentAnimalQuery = @"select acKey, anNo, anQId,acAnimalID,acName, acBillingType from tvt_treatmentAnimal where acKey = @acKey";

                        string mainTreatmentAnimalBillingQuery = @"select * from (Select acKey, anNo, anSubNo,acIdent,acName,anQty, anRebate,acVatCode,anVat,anVatBase,anVatAmount,anForPay,acUm,anValue,anRebateValue, anInsuranceValue,
                                                            anPack,anSalePrice as anPrice, anPrice as anSalePrice, CAST(1 AS BIT) as isPackage
                                                            from tVT_TreatmentAnimalBillingPack
                                                            UNION ALL
                                                            select acKey, anNo, anSubNo,acIdent,acName,anQty, anRebate,acVatCode,anVat,anVatBase,anVatAmount,anForPay,acUm,anValue,anRebateValue, anInsuranceValue,
                                                            anPack,anSalePrice as anPrice, anPrice as anSalePrice, CAST(0 AS BIT) as isPackage
                                                            from tVT_TreatmentAnimalBilling ) A 
                                                            where acKey = @acKey and anNo=@anNo";

                        string mainTreatmentAnimalBillingSerialNoQuery = @"select acKey, anNo, anSubNo,acIdent,acSerialno,anQty, adDateDue
															from tVT_TreatmentAnimalBillingSerialno where acKey = @acKey and anNo=@anNo and anSubNo=@anSubNo";

                        string mainTreatmentAnimalStateQuery = @"select acKey, anNo, anQId,acAnamnesis,acDiagnosis,acGuidelines,anStatusTemperature,acClinicalExaminationNotes,anStatusPulse,anStatusBreath,acStatusNote,anWaitingMilkDays,
															anWaitingMeatDays,anWaitingOrgansDays,adWaitingMilk,adWaitingMeat,acWaitingNote,anStatusWeight,adWaitingOrgans, anWaitingAddDays, anWaitingEggsDays, anWaitingHoneyDays, adWaitingEggs, adWaitingHoney from tVT_TreatmentAnimalState where acKey = @acKey and anNo=@anNo";

                        string mainTreatmentAnimalInsemination = @"select acKey, anNo,anInsemCertNum,acInsemGMid,acInsemCowCalf,acInsemIsBullMother,acInsemRepNum,acInsemBullName,acInsemSemSerNo,anInsemInseminatorID,anInsemRutHours,acInsemRutType,acInsemFertDisturb,adInsemCalvingDate,
															acInsemCalvingCourse,anInsemCalvNum,acInsemCalvSex,acInsemAbortus,acInsemCalvDestiny,anBillNo,anPack,acInsemBullID,anDataFormType,anInsemCalvMale,anInsemCalvFemale,anInsemCalvUnknown,anInsemCalvWeak,anInsemCalvDead,anInsemCalvNormal,anInsemCalvSpacek from tVT_TreatmentAnimalInsemination 
															where acKey = @acKey and anNo=@anNo";

                        string mainTreatmentAnimalReportInsemination = @"select acKey, anNo, anRptInsemCertNum,anRptInsemInsemNo,anRptInsemCertNumFirst,anRptInsemInseminatorID,acRptInsemGMId,acRptInsemBullName,acRptInsemBullID,acRptInsemRepNum,acRptInsemSemSerNo,acRptInsemPregnancy,acRptInsemFertDisturb,acRptInsemTreatment,anBillNo,anPack,anDataFormType from tVT_TreatmentAnimalRptInsemination 
															where acKey = @acKey and anNo=@anNo";

                        string mainTreatmentAnimalVaccination = @"select acKey,anNo,adDate,anPeriod,acVacID,acVacIdent,anQty,anBillNo,acPeriodType,anPack from tVT_TreatmentAnimalVaccination 
															where acKey = @acKey and anNo=@anNo";

                        string mainTreatmentAnimalInsurance = @"select acKey,anNo,acInsurance,acInsuranceNo,anParticipationPerc ,acInsuranceIdent ,adValidTo ,adValidFrom,acVatCode, acServiceTypeInsuranceSubject1 from tvt_TreatmentInsurance
                                                            join  the_setitem t on t.acIdent=acInsuranceIdent
															where acKey = @acKey and anNo=@anNo";


                        // All main-treatment queries are keyed by move.acTreatment where the
                        // consolidated loop used its own key.
                        treatmentData.treatmentHeadRoom = conn.Query<Models.Treatment.New.TreatmentHead>(treatmentHeadQuery, new { acKey = moveWrapper.move.acTreatment }).FirstOrDefault();
                        IEnumerable<Models.Treatment.New.TreatmentAnimal> treatmentAnimals = conn.Query<Models.Treatment.New.TreatmentAnimal>(mainTreatmentAnimalQuery, new { acKey = moveWrapper.move.acTreatment });

                        treatmentData.animals = new List<TreatmentAnimalWrapper>();


                        // The query count grows with the data: two animals with three billing
                        // lines each run 2 × 6 + 6 = 18 queries here, on top of the head and
                        // animal-list queries.
                        foreach (Models.Treatment.New.TreatmentAnimal single_animal in treatmentAnimals)
                        {
                            TreatmentAnimalWrapper singleAnimalWrapper = new TreatmentAnimalWrapper();
                            singleAnimalWrapper.treatmentAnimalRoom = single_animal;

                            singleAnimalWrapper.animalState = conn.Query<TreatmentAnimalState>(mainTreatmentAnimalStateQuery, new { acKey = moveWrapper.move.acTreatment, anNo = single_animal.anNo });

                            IEnumerable<TreatmentAnimalBilling> billings = conn.Query<TreatmentAnimalBilling>(mainTreatmentAnimalBillingQuery, new { acKey = moveWrapper.move.acTreatment, anNo = single_animal.anNo });

                            singleAnimalWrapper.billing = new List<TreatmentAnimalBillingWrapper>();
                            singleAnimalWrapper.insemination = conn.Query<TreatmentAnimalInsemination>(mainTreatmentAnimalInsemination, new { acKey = moveWrapper.move.acTreatment, anNo = single_animal.anNo });
                            singleAnimalWrapper.inseminationRpt = conn.Query<TreatmentAnimalRptInsemination>(mainTreatmentAnimalReportInsemination, new { acKey = moveWrapper.move.acTreatment, anNo = single_animal.anNo });
                            singleAnimalWrapper.vaccination = conn.Query<TreatmentAnimalVaccination>(mainTreatmentAnimalVaccination, new { acKey = moveWrapper.move.acTreatment, anNo = single_animal.anNo });
                            singleAnimalWrapper.insurance = conn.Query<Insurance>(mainTreatmentAnimalInsurance, new { acKey = moveWrapper.move.acTreatment, anNo = single_animal.anNo });

                            foreach (TreatmentAnimalBilling single_billing in billings)
                            {
                                TreatmentAnimalBillingWrapper billingWrapper = new TreatmentAnimalBillingWrapper();

                                billingWrapper.billing = single_billing;

                                billingWrapper.serialNoByAnNo = conn.Query<TreatmentAnimalBillingSerialNo>(mainTreatmentAnimalBillingSerialNoQuery, new { acKey = moveWrapper.move.acTreatment, anNo = single_animal.anNo, anSubNo = single_billing.anSubNo });

                                singleAnimalWrapper.billing = singleAnimalWrapper.billing.Concat(new[] { billingWrapper });
                            }

                            treatmentData.animals = treatmentData.animals.Concat(new[] { singleAnimalWrapper });
                        }

                        // treatmentData is attached even when no treatment head row was found; in
                        // that case its treatmentHeadRoom is null.
                        moveWrapper.treatmentData = treatmentData;
                    }

                    // Returned with its collections still deferred over buffered lists, so reading
                    // them after the connection closes needs no database access.
                    return moveWrapper;
                }
                return null;
            }
        }

        /// <summary>
        /// Reports whether the link rows name more than one treatment key. It compares each row
        /// with the first and stops at the first difference: keys A, A, B return true on the third
        /// row, while keys A, A return false.
        /// </summary>
        private bool isConsolidated(IEnumerable<LinkTreatmentAnimalBillingMoveItem> moveItems)
        {
            string firstKey = moveItems.First().acKey;
            foreach (LinkTreatmentAnimalBillingMoveItem item in moveItems)
            {
                if (item.acKey != firstKey)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the distinct acKey values in first-seen order, so rows with keys A, B, A give
        /// [A, B]. List.Contains compares strings ordinally, so keys that differ only in trailing
        /// spaces stay separate.
        /// </summary>
        private List<string> extractConsolidatedKeys(IEnumerable<LinkTreatmentAnimalBillingMoveItem> moveItems)
        {
            List<string> moveItemKeys = new List<string>();
            foreach (LinkTreatmentAnimalBillingMoveItem item in moveItems)
            {
                if (!moveItemKeys.Contains(item.acKey))
                {
                    moveItemKeys.Add(item.acKey);
                }
            }

            return moveItemKeys;
        }

        /// <summary>
        /// Builds one part of a cash register closing report from one user's printed receipts of
        /// one document type; type chooses which part. Only the wrapper property matching type is
        /// set. Receipts are bounded by a key number (nKey) or by a date (dDate).
        /// </summary>
        public CloseCashRegisterWrapper getInvoicesForCashRegOpen(string acDocType, string nKey, DateTime? dDate, string userName, string type = "OVERVIEW")
        {

            using (SqlConnection conn = GetOpenConnection())
            {
                CloseCashRegisterWrapper closeCashRegisterWrapper = new CloseCashRegisterWrapper();
                switch (type)
                {
                    case "OVERVIEW":
                        {
                            // A receipt qualifies when a bound is given and the receipt falls
                            // within it. With nKey 150 and dDate null, receipts with anKeyNum up
                            // to 150 count; with both null, no receipt qualifies. Only receipts
                            // printed (adDateTimePrint set) under userName are considered.
                            var overviewQuery = conn.Query<PosMoveReceipt>(@"
														    select distinct m.*, i.acCurrency
														    from vHE_POSMoveReceipt m
                                                            JOIN tHE_Move i ON m.ackey = i.acKey
                                                            OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                            OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') MSS
                                                           where m.acDocType = @acDocType AND ((@nKey IS NOT NULL AND m.anKeyNum <= @nKey) OR (@dDate IS NOT NULL AND m.adDate <= @dDate)) AND m.acUserId = @username AND m.adDateTimePrint IS NOT NULL
                                                           order by m.acKey desc", new { acDocType = acDocType, nKey = nKey, dDate = dDate, username = userName });
                            closeCashRegisterWrapper.posMoveReceipt = overviewQuery;
                            break;
                        }
                    case "PAYMENT_METHOD":
                        {
                            // Sums cash amounts per payment method name. The left joins keep
                            // receipts that have no cash rows or an unknown payment method; their
                            // amounts fall into the group with a null name.
                            var paymentMethodQuery = conn.Query<ReportItem>(@"
                                                    select null, pm.acname as name, sum(mc.anAmount) as anAmount
										    from vHE_POSMoveReceipt m
                                                    JOIN tHE_Move i ON m.ackey = i.acKey
										    LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
										    LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                    OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                    OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS')
                                                    MSS
										    WHERE m.acDocType = @acDocType AND ((@nKey IS NOT NULL AND m.anKeyNum <= @nKey) OR (@dDate IS NOT NULL AND m.adDate <= @dDate)) AND m.acUserId = @username AND m.adDateTimePrint IS NOT NULL
										    group by pm.acName", new { acDocType = acDocType, nKey = nKey, dDate = dDate, username = userName });
                            closeCashRegisterWrapper.reportByPaymentType = paymentMethodQuery;
                            break;
                        }
                    case "TAX":
                        {
                            // Sums item VAT amounts (anPVVAT) per VAT code and rate. The name is
                            // built from the code, ' - ', the rate and '%', so code A at rate 25
                            // gives 'A - 25%'.
                            var taxQuery = conn.Query<ReportItem>(@"
                                                    select null, concat(mi.acVATCode,' - ',mi.anVAT,'%') as name, sum(mi.anPVVAT) as anAmount
                                                    from vHE_POSMoveReceipt m
                                                    JOIN tHE_Move i ON m.ackey = i.acKey
                                                    LEFT join tHE_MoveItem mi ON mi.acKey = m.acKey
                                                    OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                    OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') 
                                                    MSS
                                                    WHERE m.acDocType = @acDocType AND ((@nKey IS NOT NULL AND m.anKeyNum <= @nKey) OR (@dDate IS NOT NULL AND m.adDate <= @dDate)) AND m.acUserId = @username AND m.adDateTimePrint IS NOT NULL
                                                    GROUP BY mi.acVATCode, mi.anVAT", new { acDocType = acDocType, nKey = nKey, dDate = dDate, username = userName });
                            closeCashRegisterWrapper.reportByTax = taxQuery;
                            break;
                        }
                    case "PAYMENT_METHOD_AND_TAX":
                        {
                            // This report is not grouped: it returns one row per cash line with
                            // the receipt key, payment method name and amount, ordered by name and
                            // then key. A receipt paid two ways therefore appears twice.
                            var paymentMethodAndTaxQuery = conn.Query<ReportItem>(@"
                                                    select m.acKey, pm.acname as name, mc.anAmount
                                                    from vHE_POSMoveReceipt m
                                                    JOIN tHE_Move i ON m.ackey = i.acKey
                                                    LEFT JOIN tHE_MoveCash mc ON mc.acKey = m.acKey
                                                    LEFT JOIN [dbo].[tHE_SetPayMet] as pm ON pm.acPayMethod = mc.acPayMethod	
                                                    OUTER APPLY (select top 1 ms.acLnkKey from dbo.tHE_LinkMoveMove AS ms where  ms.acKey = m.acKey AND ms.ACTYPE = 'MS') MS
                                                    OUTER APPLY (select top 1 mss.acKey from dbo.tHE_LinkMoveMove AS mss where  mss.acLnkKey = m.acKey AND mss.ACTYPE = 'MS') 
                                                    MSS
                                                    WHERE m.acDocType = @acDocType AND ((@nKey IS NOT NULL AND m.anKeyNum <= @nKey) OR (@dDate IS NOT NULL AND m.adDate <= @dDate)) AND m.acUserId = @username AND m.adDateTimePrint IS NOT NULL
                                                    ORDER BY name, acKey", new { acDocType = acDocType, nKey = nKey, dDate = dDate, username = userName });
                            closeCashRegisterWrapper.reportByPaymentTypeAndInvoice = paymentMethodAndTaxQuery;
                            break;
                        }
                    default:
                        {
                            // Any other type throws before a query runs, and the connection is
                            // disposed as the exception leaves the using block.
                            throw new Exception("Case: " + type + " is not supported for cash register invoices.");
                        }
                }

                return closeCashRegisterWrapper;
            }
        }

        /// <summary>
        /// Returns the first vHE_POSMoveReceipt row with this key, or null when the view has no
        /// such row.
        /// </summary>
        public PosMoveReceipt checkIfInvoiceInCashReg(string acKey)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                return conn.Query<PosMoveReceipt>(@"SELECT TOP 1 * FROM vHE_POSMoveReceipt m where m.ackey=@ackey", new { ackey = acKey })
                                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Records one printed copy of an invoice at invoicePrint's acKey and adTime for the
        /// database's current user. The insert is skipped when a row with the same key, time and
        /// user already exists. Duration and outcome are logged the same way as in
        /// getUnfiscalizedInvoices.
        /// </summary>
        public void InsertInvoiceCopy(MoveFiscalPrint invoicePrint)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                var insertQuery = @"
                            IF NOT EXISTS (
                                SELECT 1 
                                FROM [dbo].[tHE_MoveFiscalPrints] 
                                WHERE acKey = @acKey 
                                  AND adTime = @adTime 
                                  AND anUserId = (SELECT dbo.fPA_UserGetCurrentUserId())
                            )
                            INSERT INTO [dbo].[tHE_MoveFiscalPrints]
                                  ([adTime]
                                  ,[anUserId]
                                  ,[acKey])
                            VALUES
                                  (@adTime
                                  ,(SELECT dbo.fPA_UserGetCurrentUserId())
                                  ,@acKey)";

                var stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                bool success = false;
                try
                {
                    // Dapper binds @acKey and @adTime by name from invoicePrint's properties.
                    // anUserId is not taken from the object but from fPA_UserGetCurrentUserId on
                    // the server.
                    conn.Execute(insertQuery, invoicePrint);
                    success = true;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(conn, "InsertInvoiceCopy", stopwatch.ElapsedMilliseconds, errorMessage, success, null);
                }
            }
        }


        /// <summary>
        /// Saves an invoice from the mobile side: it stages the invoice in temp tables inside a
        /// transaction, runs pVT_TranInvoceFromMobile, and commits when the procedure reports no
        /// error. After that commit it writes the linked treatment items and the first
        /// fiscalisation record, each on its own connection and transaction, so those later steps
        /// can fail while the invoice stays saved. cError ends up holding the output of the last
        /// step that set it.
        /// </summary>
        public bool Insert(InvoiceWrapper invoice, string uuid, out string cError, bool isUnicode = false)
        {
            cError = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                string sqlMobileData = "select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)";
                // Reads the mobile settings for the current user and the device uuid. First throws
                // when the function returns no row, and that happens before the transaction opens,
                // so nothing has been staged yet. Only acDocTypeTreatment is used below.
                Veterinarian veterinarian = conn.Query<Veterinarian>(sqlMobileData, new { uuid }).First();

                // Temp tables created on this connection live in its session, which is what lets
                // the stored procedure below read them.
                using (var trans = conn.BeginTransaction())
                {
                    var stopwatch = Stopwatch.StartNew();
                    string errorMessage = null;
                    bool success = false;
                    try
                    {
                        // Creates and fills #tHE_Move and its child temp tables. This includes the
                        // empty link table that the next line fills, and both steps must precede
                        // the procedure call.
                        if (insertIntoTempTable(invoice, conn, trans, isUnicode))
                        {
                            insertIntoLinkedTreatmentMoveTempTable(invoice.lnkAnimalBillingMoveItems, conn, trans);
                            // Clears the fiscal status of an existing move whose status is '3' or
                            // higher. This runs inside the transaction, so it is rolled back with
                            // the rest when the procedure's error leaves the transaction
                            // uncommitted.
                            string sqlUpdateStatusMove = @"
                        UPDATE dbo.tHE_Move 
                        SET acFiscStatus = NULL 
                        WHERE acKey = @acKey 
                        AND acFiscStatus >= '3'";

                            conn.Execute(sqlUpdateStatusMove, new { acKey = invoice.move.acKey }, trans);

                            string sqlSaveMove = "pVT_TranInvoceFromMobile";
                            var param = new DynamicParameters();
                            param.Add("@cDocTypeTreatment", veterinarian.acDocTypeTreatment, DbType.String, ParameterDirection.Input, 4);
                            // The procedure reports failure through this 4000-character output
                            // parameter rather than by raising an error, so an empty or null value
                            // is read as success.
                            param.Add("@cError", null, DbType.String, ParameterDirection.Output, 4000);
                            conn.Query(sqlSaveMove, param, commandType: CommandType.StoredProcedure, transaction: trans);

                            cError = param.Get<string>("@cError");

                            // Committing first makes the invoice durable before the separate
                            // connections below run; their failures do not undo it.
                            if (string.IsNullOrEmpty(cError))
                            {
                                trans.Commit();
                                // InsertLinkedItems overwrites cError with the link procedure's
                                // output, and its outcome does not change what this method
                                // returns.
                                if (invoice.lnkAnimalBillingMoveItems != null && invoice.lnkAnimalBillingMoveItems.Any())
                                {
                                    InsertLinkedItems(invoice.lnkAnimalBillingMoveItems, out cError);
                                }

                                if (invoice.moveFiscalization != null && invoice.moveFiscalization.Any())
                                {
                                    // Only the first fiscalisation record is written. Its result
                                    // becomes this method's result, and its error text replaces
                                    // cError.
                                    if (InsertMoveFiscalization(invoice.moveFiscalization.ElementAt(0), out cError))
                                    {
                                        success = true;
                                        return true;
                                    }

                                    return false;
                                }

                                success = true;
                                return true;
                            }

                            // This exact message, built with the invoice's acKey, is treated as
                            // success. The method returns without committing, so disposing the
                            // transaction rolls back the staged rows and the status reset.
                            if (cError.Equals("Document " + invoice.move.acKey + " is Fiscalized"))
                            {
                                success = true;
                                return true;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessage = ex.Message;
                        success = false;
                        throw;
                    }
                    finally
                    {
                        stopwatch.Stop();
                        // Logs every exit path, including the early returns above, because finally
                        // runs before those returns complete.
                        DbLogger.LogToDb(conn, "InsertInvoice", stopwatch.ElapsedMilliseconds, errorMessage, success, trans);
                    }
                }
            }

            // Reached when the procedure returned an error other than the fiscalised message. The
            // transaction was disposed uncommitted, and cError holds the procedure's text.
            return false;
        }

        /// <summary>
        /// Replaces the payments of one document. It stages the new list in #lHE_MoveCashEdit with
        /// anNo renumbered from 1, calls pHE_PosMoveCashRestoreFromEdit with the first entry's
        /// acKey and anClerk as the user, then commits and returns true. The procedure receives
        /// only one key, so the list is treated as one document's payments. Exceptions propagate,
        /// and the uncommitted transaction is rolled back on dispose.
        /// </summary>
        public bool UpdatePaymentType(IEnumerable<MoveCash> paymentTypes, out string cError, int anClerk, bool isUnicode = false)
        {
            cError = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {

                    // Created without an existence check, so the session must not already hold
                    // this table. Most columns take defaults; only the columns named in the insert
                    // below are filled.
                    string createUpdateCashTable = @"CREATE TABLE [#lHE_MoveCashEdit](                 
                                                          	[acKey] [char](13) NOT NULL,
	                                                        [anNo] [int] NOT NULL,
	                                                        [acPayMethod] [varchar](3) NULL,
	                                                        [anAmount] [money] NULL,
	                                                        [acCurrency] [varchar](3) NULL,
	                                                        [anAmountCurr] [money] NULL,
	                                                        [adTimeChg] [datetime] NULL,
	                                                        [adTimeIns] [datetime] NULL,
	                                                        [anUserChg] [int] NULL,
	                                                        [anUserIns] [int] NULL,
	                                                        [acName] [varchar](50) NULL DEFAULT '',
	                                                        [anQId] [int] IDENTITY(1,1) NOT NULL,
	                                                        [anDiscount] [money] NOT NULL DEFAULT 0,
	                                                        [anRebate] [float] NOT NULL DEFAULT 0,
	                                                        [anRebateMove] [float] NOT NULL DEFAULT 0,
	                                                        [anForPayBase] [money] NOT NULL DEFAULT 0,
	                                                        [anDiscountCompensation] [money] NOT NULL DEFAULT 0,
	                                                        [acIsRefund] [char](1) NOT NULL DEFAULT 'F',
	                                                        [anRebateMoveError] [float] NOT NULL DEFAULT 0,
	                                                        [anPOSTerminalTransType] [int] NOT NULL DEFAULT 0,
	                                                        [acPOSTerminalTransStatus] [char](1) NOT NULL DEFAULT 'F')";
                    conn.Query(createUpdateCashTable, null, trans);

                    string insertCashUpdateTable = @"INSERT INTO [#lHE_MoveCashEdit]
                                                ([acKey],
                                                [anNo],
                                                [acPayMethod],
                                                [anAmount],
                                                [acCurrency],
                                                [anAmountCurr],
                                                [acName])
                                               VALUES
                                                    (@acKey,
                                                    @anNo,
                                                    @acPayMethod,
                                                    @anAmount,
                                                    @acCurrency,
                                                    @anAmount,
                                                    @acName)";
                    try
                    {
                        if (paymentTypes != null)
                        {
                            // Count() and ElementAt(i) walk the sequence from the start on each
                            // pass. paymentTypes must therefore yield the same objects on every
                            // enumeration for the anNo set here to be the value inserted.
                            for (int i = 0; i < paymentTypes.Count(); i++)
                            {
                                // Three entries get anNo 1, 2 and 3, replacing whatever numbers
                                // they arrived with; the caller's objects are changed.
                                paymentTypes.ElementAt(i).anNo = i + 1;
                                var primaryCurrency = conn.Query<string>("Select dbo.fHE_GetPrimCurrency(getdate())", null, trans).ToList();
                                var acName = conn.Query<string>("Select acName FROM tHE_SetPayMet WHERE acPayMethod=@acPayMethod", new { acPayMethod = paymentTypes.ElementAt(i).acPayMethod }, trans).ToList();

                                var mi = paymentTypes.ElementAt(i);

                                // The insert writes @anAmount into both anAmount and anAmountCurr,
                                // so the two columns receive the same value. The primary currency
                                // and the payment method name are looked up per entry inside the
                                // same transaction.
                                conn.Execute(insertCashUpdateTable,
                                    new
                                    {
                                        mi.acKey,
                                        mi.anNo,
                                        mi.acPayMethod,
                                        mi.anAmount,
                                        acCurrency = primaryCurrency,
                                        anAmountCurr = mi.anAmount,
                                        acName
                                    }, trans);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    var sqlRestore = "pHE_PosMoveCashRestoreFromEdit";
                    var param = new DynamicParameters();
                    // @cKey is sized 13 to match the char(13) key column of the staging table;
                    // bMultyRebate is passed as the text '0'.
                    param.Add("@cKey", paymentTypes.ElementAt(0).acKey, DbType.String, ParameterDirection.Input, 13);
                    param.Add("@bMultyRebate", "0", DbType.String, ParameterDirection.Input, 4);
                    param.Add("@nUserId", anClerk, DbType.Int32, ParameterDirection.Input);
                    // The procedure reads #lHE_MoveCashEdit from this session, so it must run on
                    // the same connection and transaction, after the inserts.
                    conn.Query(sqlRestore, param, commandType: CommandType.StoredProcedure, transaction: trans);

                    trans.Commit();
                    return true;
                }
            }
        }

        public void InsertLinkedItems(IEnumerable<LinkTreatmentAnimalBillingMoveItem> linkedItems, out string cError)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    var sqlSaveLinkTable = "pVT_TranLinkTableFromMobile";
                    // Takes the unicode setting from getIsUnicode here, whereas Insert and
                    // UpdatePaymentType receive it as an argument.
                    var isUnicode = getIsUnicode();
                    // The table is created on this method's own connection, so rows staged earlier
                    // by Insert's connection are not visible here, and the list is staged again
                    // from linkedItems.
                    CreateLnkBillingMoveTempTable(conn, trans, isUnicode);

                    InsertIntoLnkBillingMoveTempTable(linkedItems, conn, trans);
                    var param = new DynamicParameters();
                    param.Add("@p_cError", null, DbType.String, ParameterDirection.Output, 4000);
                    conn.Query(sqlSaveLinkTable, param, commandType: CommandType.StoredProcedure, transaction: trans);
                    cError = param.Get<string>("@p_cError");
                    if (string.IsNullOrEmpty(cError))
                    {
                        trans.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the fiscalisation row of invoiceFiscal.acKey in one transaction. anFiscalNumber,
        /// acZIK and acJIR are written only where the stored value is empty, so identifiers already
        /// recorded are kept; the other listed columns are always overwritten. Errors come back as
        /// false, with the message in cError.
        /// </summary>
        public bool UpdateMoveFiscalization(MoveFiscal invoiceFiscal, out string cError)
        {
            cError = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        // A null acJIR becomes the empty string before binding, so an empty stored
                        // JIR is rewritten as empty rather than set to NULL.
                        if (invoiceFiscal.acJIR == null)
                        {
                            invoiceFiscal.acJIR = "";
                        }
                        var query = @"UPDATE mf 
												   SET
													   [acWorkPlace] = @acWorkPlace
											          ,[anFiscalNumber] = CASE WHEN mf.anFiscalNumber = '' THEN @anFiscalNumber ELSE mf.anFiscalNumber END  
											          ,[acZIK] = CASE WHEN mf.acZIK = '' THEN @acZIK ELSE mf.acZIK END 
											          ,[acJIR] = CASE WHEN mf.acJIR = '' THEN @acJIR ELSE mf.acJIR END
											          ,[acDocType] = @acDocType
											          ,[acYearInv] = @acYearInv
											          ,[acError] = @acError
											          ,[adFiscalDate] = @adFiscalDate
											          ,[acFiscalDevice] = @acFiscalDevice
											          ,[anFiscalDevice] = @anFiscalDevice
											          ,[acBarcode] = @acBarcode
                                                        FROM [dbo].[tHE_MoveFiscalisation] mf
												  WHERE acKey=@acKey ";

                        // When acKey has no fiscalisation row, nothing matches, yet the call still
                        // commits and returns true.
                        conn.Execute(query, invoiceFiscal, trans);
                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The exception becomes a return value, and the transaction is rolled back
                        // when the using block disposes it uncommitted. A failure to open the
                        // connection or begin the transaction happens outside this try and still
                        // throws.
                        cError = ex.Message;
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Inserts a fiscalisation row for invoiceFiscal.acKey unless one already exists. An
        /// existing row is left as it is, and the method still returns true. Errors are returned as
        /// false, with the message in cError.
        /// </summary>
        public bool InsertMoveFiscalization(MoveFiscal invoiceFiscal, out string cError)
        {
            cError = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        // Null JIR and ZIK become empty strings, which is the value
                        // UpdateMoveFiscalization's CASE tests for when it later fills them in.
                        if (invoiceFiscal.acJIR == null)
                        {
                            invoiceFiscal.acJIR = "";
                        }
                        if (invoiceFiscal.acZIK == null)
                        {
                            invoiceFiscal.acZIK = "";
                        }
                        // Dapper binds every @ name from invoiceFiscal's properties, including
                        // acFiscalNumber and anFiscVersion.
                        var query = @"IF NOT EXISTS (SELECT 1 From [dbo].[tHE_MoveFiscalisation] where ackey=@ackey)
                                                            INSERT INTO [dbo].[tHE_MoveFiscalisation]
									           ([acKey]
									           ,[acWorkPlace]
									           ,[anFiscalDevice]
									           ,[anFiscalNumber]
									           ,[acZIK]
									           ,[acJIR]
									           ,[acDocType]
									           ,[acYearInv]
									           ,[acError]
									           ,[adFiscalDate]
									           ,[acFiscalDevice]
									           ,[acBarcode]
                                               ,[acFiscalNumber]
									           ,[anFiscVersion])
									     VALUES
									           (@acKey
									           ,@acWorkPlace
									           ,@anFiscalDevice
									           ,@anFiscalNumber
									           ,@acZIK
									           ,@acJIR
									           ,@acDocType
									           ,@acYearInv
									           ,@acError
									           ,@adFiscalDate
									           ,@acFiscalDevice
									           ,@acBarcode
                                               ,@acFiscalNumber
									           ,@anFiscVersion)";

                        conn.Execute(query, invoiceFiscal, trans);
                        trans.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        cError = ex.Message;
                        return false;
                    }
                }
            }
        }

        internal bool InsertBusinesPremise(PantheonBusinessPremise b, out string cError)
        {
            cError = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    string sqlSaveMove = "pVT_TranBusinessPremisesFromMobileToPA";
                    // Building DynamicParameters from an anonymous object names the inputs after
                    // its properties: @acWorkPlace, @adStartDate, @acDesc, @acDocType and
                    // @anFiscalDevice. The output parameter is added beside them.
                    var param = new DynamicParameters(new { b.acWorkPlace, b.adStartDate, b.acDesc, b.acDocType, b.anFiscalDevice });
                    param.Add("@cError", null, DbType.String, ParameterDirection.Output, 4000);
                    conn.Query(sqlSaveMove, param, commandType: CommandType.StoredProcedure, transaction: trans);
                    cError = param.Get<string>("@cError");

                    if (string.IsNullOrEmpty(cError))
                    {
                        trans.Commit();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Logs one fiscalisation request with its response, then moves the invoice's fiscal
        /// status. Both run in one transaction, so the log row and the status change commit
        /// together.
        /// </summary>
        public void insertMoveFiscalRequest(MoveFiscalisationRequest request)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    var query = @"INSERT INTO [dbo].[tHE_MoveFiscalisationRequest]
									   ([acKey]
									   ,[adDateTime]
									   ,[acRequest]
									   ,[acResponse]
									   ,[acError]
									   ,[acStatus])
								     VALUES
									   (@acKey
									   ,@adDateTime
									   ,@acRequest
									   ,@acResponse
									   ,@acError
									   ,@acStatus)";

                    conn.Execute(query, request, trans);
                    // acStatus 1 maps to fiscal status 4 and any other value maps to 2, so a
                    // request with acStatus 0 sets the move to 2.
                    int fiscStatus= 2;
                    if (request.acStatus == 1)
                    {
                        fiscStatus = 4;
                    }
                    // Moves already at '4', '5' or '6' are left untouched, so a later request with
                    // another status does not turn a status-4 invoice back to 2.
                    var updateMoveQuery = @"update the_move
									  set acFiscStatus=@fiscStatus
									  where acKey=@acKey and acFiscStatus not in ('4','5','6')";
                    conn.Execute(updateMoveQuery, new
                    {
                        acKey = request.acKey,
                        fiscStatus = fiscStatus
                    }, trans);

                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Drops any existing #tVT_LnkTreatmentAnimalBillingMoveItem in the session before
        /// recreating it, so it also works on a connection where the table exists. It always
        /// returns true; failures surface as exceptions.
        /// </summary>
        private bool CreateLnkBillingMoveTempTable(SqlConnection conn, SqlTransaction trans, bool isUnicode)
        {
            string createTempTable = @"IF OBJECT_ID('tempdb..#tVT_LnkTreatmentAnimalBillingMoveItem') IS NOT NULL
                                        DROP TABLE #tVT_LnkTreatmentAnimalBillingMoveItem 
                                        CREATE TABLE [#tVT_LnkTreatmentAnimalBillingMoveItem](
	                                    [acKey] [char](13) NOT NULL,
	                                    [anNo] [int] NOT NULL,
	                                    [anSubNo] [int] NOT NULL,
	                                    [acLnkKey] [char](13) NOT NULL,
	                                    [anLnkNo] [int] NOT NULL)";
            if (isUnicode)
            {
                createTempTable = replaceTextForUnicode(createTempTable);
            }

            conn.Query(createTempTable, null, trans);
            return true;
        }

        /// <summary>
        /// Inserts one row per item, one Execute each. Count and ElementAt restart the enumeration
        /// on each pass, so the sequence should yield the same items every time.
        /// </summary>
        private void InsertIntoLnkBillingMoveTempTable(IEnumerable<LinkTreatmentAnimalBillingMoveItem> linkedItems, SqlConnection conn, SqlTransaction trans)
        {
            for (int i = 0; i < linkedItems.Count(); i++)
            {
                InsertIntoTempLnkTable(linkedItems.ElementAt(i), conn, trans);
            }
        }

        /// <summary>
        /// Column values bind by name from the link item, and the temp table must already exist in
        /// conn's session.
        /// </summary>
        private void InsertIntoTempLnkTable(LinkTreatmentAnimalBillingMoveItem linkBillingMoveItem, SqlConnection conn, SqlTransaction trans)
        {
            string lnkInsertQuery = @"INSERT INTO [#tVT_LnkTreatmentAnimalBillingMoveItem]
                                                     ([acKey]
                                                     ,[anNo]
                                                     ,[anSubNo]
                                                     ,[acLnkKey]
                                                     ,[anLnkNo])
                                               VALUES
                                                     (@acKey
                                                     ,@anNo
                                                     ,@anSubNo
                                                     ,@acLnkKey
                                                     ,@anLnkNo)";

            conn.Execute(lnkInsertQuery, linkBillingMoveItem, trans);
        }

        /// <summary>
        /// Static and parameterised only by the connection and transaction, so it needs the temp
        /// table to already exist in that session. A null list inserts nothing.
        /// </summary>
        public static void insertIntoLinkedTreatmentMoveTempTable(IEnumerable<LinkTreatmentAnimalBillingMoveItem> linkTreatmentAnimalBillingMoveItems, SqlConnection conn, SqlTransaction trans)
        {
            // This is the same statement as InsertIntoTempLnkTable. It targets the temp table that
            // insertIntoTempTable creates in Insert's session.
            string lnkSaveMove = @"INSERT INTO [#tVT_LnkTreatmentAnimalBillingMoveItem]
                                                     ([acKey]
                                                     ,[anNo]
                                                     ,[anSubNo]
                                                     ,[acLnkKey]
                                                     ,[anLnkNo])
                                               VALUES
                                                     (@acKey
                                                     ,@anNo
                                                     ,@anSubNo
                                                     ,@acLnkKey
                                                     ,@anLnkNo)";

            foreach (LinkTreatmentAnimalBillingMoveItem linkBillingMoveItem in linkTreatmentAnimalBillingMoveItems ?? Enumerable.Empty<LinkTreatmentAnimalBillingMoveItem>())
            {
                conn.Execute(lnkSaveMove, linkBillingMoveItem, trans);
            }
        }

        /// <summary>
        /// Creates all staging temp tables for one invoice and fills the head, payments, items,
        /// serial numbers and sub-idents from the wrapper. It changes the wrapper along the way:
        /// keys and payment numbers are assigned, and a null pay method or fiscal status gets a
        /// default. It returns true or throws, and the caller's transaction decides whether
        /// anything is kept.
        /// </summary>
        private bool insertIntoTempTable(InvoiceWrapper invoice, SqlConnection conn, SqlTransaction trans, bool isUnicode)
        {
            // The CREATE statements have no existence check, so none of these tables may already
            // exist in the session. This batch also creates the link table that
            // insertIntoLinkedTreatmentMoveTempTable fills.
            string createTempTable = @"CREATE TABLE [#tHE_Move](                 
                                                          [acKey] [char](13) NOT NULL,
                                                          [acDocType] [char](4)  NULL,
                                                          [adDate] [smalldatetime] NULL,
                                                          [acReceiver] [char](30)  NULL,
                                                          [acTreatment] [char](13)  NULL,
                                                          [acPayMethod] [char](3)  NOT NULL,
                                                          [acDept] [varchar](30)  NULL,
                                                          [adDateVAT] [smalldatetime] NULL,
                                                          [anForPay] [money] NOT NULL,
                                                          [anVAT] [money] NOT NULL,
                                                          [anValue] [money] NOT NULL,
                                                          [anClerk] int NULL,
                                                          [acIssuer] [char] (30) NULL,
                                                          [acZIK][char] (30) NULL,
                                                          [acJIR][char] (30) NULL,
                                                          [anFiscalNumber] int NULL,
                                                          [acWorkPlace][char] (30) NULL,
                                                          [acFiscalDevice][char] (30) NULL,
                                                          [adDateTimePrint] [datetime]  NULL,
                                                          [acStorno] [char](13) NULL,
														  [anRoundHead] int NULL,
														  [anRoundItem] int NULL,
                                                          [acFiscStatus] [char] (1) NOT NULL

)
                                                  
                                  
                                         CREATE TABLE [#tVT_LnkTreatmentAnimalBillingMoveItem](
                                                          [acKey] [char](13) NOT NULL,
	                                                      [anNo] [int] NOT NULL,
	                                                      [anSubNo] [int] NOT NULL,
	                                                      [acLnkKey] [char](13) NOT NULL,
	                                                      [anLnkNo] [int] NOT NULL)
                                
                                          CREATE TABLE [#tHE_MoveItem](
                                                          [acKey] [char](13)  NOT NULL,
                                                          [anNo] [int] NOT NULL,
                                                          [acLnkKey] [char](13) NULL,
                                                          [anLnkNo] [int] NULL,
                                                          [acIdent] [varchar](16)  NULL,
                                                          [acName] [varchar](80)  NULL,
                                                          [anQty] [decimal](19, 6) NOT NULL,
                                                          [acUM] [char](3)  NULL,
                                                          [anPrice] [float] NOT NULL,
                                                          [anRebate] [float] NOT NULL,            
                                                          [acVATCode] [char](2) NULL,
                                                          [insuranceItem] [char](1) NULL,
                                                          [anPack] [int] NULL,
                                                          [acDept] [varchar](30) NULL)
                                          
                                          CREATE TABLE [#tHE_MoveCash](     
                                                          [acKey] [char](13)  NOT NULL,
                                                          [anNo] [int] NOT NULL,
                                                          [acPayMethod] [char](3) NULL,
                                                          [anAmount] [money] NULL)

	                                      CREATE TABLE  [#tHE_MoveItemSerialNo](
	                                                      [acKey] [char](13)  NOT NULL,
	                                                      [anNo] [int] NOT NULL,
	                                                      [acType] [char](1)  NULL,
	                                                      [acSerialNo] [varchar](100) NOT NULL,
	                                                      [acIdent] [char](16)  NULL,
	                                                      [anQty] [decimal](19, 6) NOT NULL,
	                                                      [adDateDue] [smalldatetime] NOT NULL,
	                                                      [anPack] [int] NULL)

                                          CREATE TABLE  [#tHE_MoveItemSubIdent](
                                                          [acKey] [char](13)  NOT NULL,
	                                                      [anNo] [int] NOT NULL,
                                                          [acIdent] [char](16) NOT NULL,
                                                          [anPack] [int] NOT NULL,
	                                                      [anQty] [decimal](19, 6) NOT NULL)";
            if (isUnicode)
            {
                createTempTable = replaceTextForUnicode(createTempTable);
            }

            conn.Query(createTempTable, null, trans);

            string moveCashQuery = @"INSERT INTO [#tHE_MoveCash]
                                                     ([acKey]
                                                     ,[anNo]
                                                     ,[acPayMethod]
                                                     ,[anAmount])
                                               VALUES
                                                     (@acKey
                                                     , @anNo
                                                     , @acPayMethod
                                                     , @anAmount)";

            string mitemquery = @"INSERT INTO [#tHE_MoveItem]
                                                     ([acKey],                           
                                                      [anNo],
                                                      [acLnkKey],                           
                                                      [anLnkNo],
                                                      [acIdent],
                                                      [acName],
                                                      [anQty],
                                                      [acUM],
                                                      [anPrice],
                                                      [anRebate],
                                                      [acVATCode],
                                                      [insuranceItem],
                                                      [anPack])
                                               VALUES
                                                     (@acKey
                                                     , @anNo
                                                     , @acLnkKey
                                                     , @anLnkNo
                                                     , @acIdent
                                                     , @acName
                                                     , @anQty
                                                     , @acUM
                                                     , @anPrice
                                                     , @anRebate
                                                     , @acVATCode
                                                     , @insuranceItem
                                                     , @anPack)";

            // Values bind by name from the anonymous object built below. anClerk is filled from
            // fPA_UserGetCurrentUserId on the server, so the invoice's own anClerk is not what
            // reaches the table.
            string moveTableInsert = @"INSERT INTO [#tHE_Move]
                                                     (   [acKey] 
                                                        ,[acDocType] 
                                                        ,[acTreatment]
                                                        ,[adDate]
                                                        ,[acReceiver]
                                                        ,[acPayMethod] 
                                                        ,[acDept] 
                                                        ,[adDateVAT]
                                                        ,[anForPay]
                                                        ,[anVAT] 
                                                        ,[anValue] 
                                                        ,[anClerk] 
                                                        ,[acIssuer] 
														,[adDateTimePrint] 
                                                        ,[acStorno] 
														,[anRoundHead] 
														,[anRoundItem]
                                                        ,[acFiscStatus]
                                                        )
                                               VALUES
                                                     ( @acKey
                                                     , @acDocType
                                                     , @acTreatment
                                                     , @adDate
                                                     , @acReceiver
                                                     , @acPayMethod 
                                                     , @acDept
                                                     , @adDateVAT
                                                     , @anForPay
                                                     , @anVAT
                                                     , @anValue
                                                     , (select dbo.fPA_UserGetCurrentUserId())
                                                     , @acIssuer
													 , @adDateTimePrint
                                                     , @acStorno
													 , @anRoundHead 
													 , @anRoundItem
                                                     , @acFiscStatus  )";

            string serialNoQuery = @"INSERT INTO [#tHE_MoveItemSerialNo]
                                                        ([acKey]
                                                        ,[anNo]
                                                        ,[acType]
                                                        ,[acSerialNo]
                                                        ,[acIdent]
                                                        ,[anQty]
                                                        ,[adDateDue]
                                                        ,[anPack])
                                                  VALUES
                                                        (@acKey
                                                        ,@anNo
                                                        ,@acType
                                                        ,@acSerialNo
                                                        ,@acIdent
                                                        ,@anQty         
                                                        ,@adDateDue         
                                                        ,@anPack)";

            string subIdentInsert = @"INSERT INTO [#tHE_MoveItemSubIdent]
                                                        ([acKey]
                                                        ,[anNo]
                                                        ,[acIdent]
                                                        ,[anPack]
                                                        ,[anQty])
                                                  VALUES
                                                        (@acKey
                                                        ,@anNo
                                                        ,@acIdent
                                                        ,@anPack
                                                        ,@anQty)";
            try
            {
                // A null payment list is skipped. Each payment is given the head's acKey and a
                // line number from 1, so three payments become 1, 2 and 3 whatever numbers they
                // carried before.
                if (invoice.moveCashItems != null)
                {
                    for (int i = 0; i < invoice.moveCashItems.Count(); i++)
                    {
                        invoice.moveCashItems.ElementAt(i).acKey = invoice.move.acKey;
                        invoice.moveCashItems.ElementAt(i).anNo = i + 1;
                        conn.Execute(moveCashQuery, invoice.moveCashItems.ElementAt(i), trans);
                    }
                }

                // acPayMethod is NOT NULL in #tHE_Move, so a missing method is staged as an empty
                // string.
                if (invoice.move.acPayMethod == null)
                {
                    invoice.move.acPayMethod = "";
                }

                // acFiscStatus is NOT NULL as well, so a head that arrives without one is staged
                // with status '3'.
                if (invoice.move.acFiscStatus == null)
                {
                    invoice.move.acFiscStatus = "3";
                }

                conn.Execute(moveTableInsert, new
                {
                    invoice.move.acKey,
                    invoice.move.acDocType,
                    invoice.move.acTreatment,
                    invoice.move.adDate,
                    invoice.move.acReceiver,
                    invoice.move.acPayMethod,
                    invoice.move.acDept,
                    invoice.move.adDateVAT,
                    invoice.move.anForPay,
                    invoice.move.anVAT,
                    invoice.move.anValue,
                    invoice.move.anClerk,
                    invoice.move.acIssuer,
                    invoice.move.adDateTimePrint,
                    invoice.move.acStorno,
                    invoice.move.anRoundHead,
                    invoice.move.anRoundItem,
                    invoice.move.acFiscStatus
                }, trans);
                // moveItems must not be null. Each item takes the head's acKey before it is
                // inserted.
                for (int i = 0; i < invoice.moveItems.Count(); i++)
                {
                    MoveItemWrapper mi = invoice.moveItems.ElementAt(i);
                    mi.moveItem.acKey = invoice.move.acKey;
                    conn.Execute(mitemquery, mi.moveItem, trans);

                    if (mi.moveItemSerialNoList != null && mi.moveItemSerialNoList.Any())
                    {
                        // Passing a collection makes Dapper run the insert once per element.
                        // Serial numbers and sub-idents keep the acKey and anNo they arrived with,
                        // unlike items, whose acKey is overwritten.
                        conn.Execute(serialNoQuery, mi.moveItemSerialNoList, trans);
                    }

                    if (mi.moveItemSubIdentList != null && mi.moveItemSubIdentList.Any())
                    {
                        conn.Execute(subIdentInsert, mi.moveItemSubIdentList, trans);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }



        /// <summary>
        /// Returns the highest anFiscalNumber recorded in the_MoveFiscalisation for acDocType
        /// across all its rows, or null when there are none, since MAX over no rows yields NULL.
        /// </summary>
        public int? GetMaxFiscalNumberFromLastYear(string acDocType)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                string sqlMaxFiscalNumber = "select max(anFiscalNumber) from the_MoveFiscalisation  where acDocType=@acDocType ";

                int? maxNumber = conn.Query<int?>(sqlMaxFiscalNumber, new { acDocType = acDocType }).FirstOrDefault();
                return maxNumber;
            }
        }
    }
}
