/*
 * Reads treatments in an older shape, where each animal carries a single state, insemination and
 * repeat insemination plus lists of vaccinations and billed lines, selected by animal, owner,
 * treatment key or invoice. It also serves the offline sync by returning rows whose adTimeChg lies
 * in a SyncTime window. ReadAnimals is the shared read path: it fills AnimalQuery's placeholder
 * with a caller's condition, then queries each part per animal, reusing NewTreatmentRepository's
 * vaccination and billing queries so prices come back swapped in the same way. Writes are limited
 * to serial numbers in a transaction and to linked items, which InvoiceRepository writes.
 */
using Dapper;
namespace VetWebApi.Repository.General
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading.Tasks;
    using VetWebApi.Models;
    using VetWebApi.Models.Animals;
    using VetWebApi.Models.Bill;
    using VetWebApi.Models.Treatment;
    using VetWebApi.Repository.Invoice;

    /// <summary>
    /// Treatment history, details and offline sync on the older Models.Treatment shapes (one
    /// TreatmentAnimal with its parts), plus the links and serial numbers of billed lines. History
    /// intervals count whole years back from today.
    /// </summary>
    public class TreatmentRepository : BaseRepository
    {
        // A part of an animal (state, insemination, repeat insemination) with the treatment's date.
        private const string PartQuery = @"select x.*, h.adDate from {0} x join tVT_TreatmentHead h on h.acKey = x.acKey where x.acKey = @acKey and x.anNo = @anNo";

        // Animals of treatments, newest treatment first; the caller adds the condition.
        private const string AnimalQuery = @"select a.acKey, a.anNo, a.anQId, a.acAnimalID, a.acName, a.acBillingType
                                            from tvt_treatmentAnimal a join tVT_TreatmentHead h on h.acKey = a.acKey
                                            where {0} order by h.adDate desc, a.acKey, a.anNo";

        // The columns of a billed line, the two prices swapped.
        private const string BillingColumns = "anQId, acKey, anNo, anSubNo, acIdent, acName, anQty, anRebate, acVatCode, anVat, anVatBase, anVatAmount, anForPay, acUm, anValue, anRebateValue, anInsuranceValue, anPack, acCostDrv, acDept, adIdentDateTime, abMedicineIPV, adTimeChg, anSalePrice as anPrice, anPrice as anSalePrice";

        public TreatmentRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// The same operation as InvoiceRepository.InsertLinkedItems: true when it reports no error.
        /// </summary>
        public bool InsertLinkedItems(IEnumerable<LinkTreatmentAnimalBillingMoveItem> linkedItems, out string errorMsg)
        {
            // Success is judged only from errorMsg being null or empty after the call.
            new InvoiceRepository(SqlConnectionString).InsertLinkedItems(linkedItems, out errorMsg);
            return string.IsNullOrEmpty(errorMsg);
        }

        /// <summary>
        /// Adds the serial numbers to their billed lines, all or none.
        /// </summary>
        public bool InsertTreatmentAnimalBillingSerialNo(IEnumerable<TreatmentAnimalBillingSerialNo> items, out string errorMsg)
        {
            errorMsg = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        // Given a sequence, Dapper runs the insert once per item inside the
                        // transaction, so one failing item rolls back all of them. An empty
                        // sequence inserts nothing and still returns true. No acKey or anNo is
                        // filled in; each item must already carry its line's keys.
                        conn.Execute(NewTreatmentRepository.InsertSql("tVT_TreatmentAnimalBillingSerialNo", "acKey, anNo, anSubNo, acType, acIdent, acSerialNo, anQty, adDateDue, anPack"), items, trans);
                        trans.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        errorMsg = e.Message;
                        return false;
                    }
                }
            }
        }

        private static DateTime From(TreatmentHistoryData historyData)
        {
            // The cutoff is midnight today minus whole years: an interval of 2 gives the same
            // calendar day two years back, and 0 gives today's midnight, so only today's
            // treatments pass the adDate >= filter.
            return DateTime.Today.AddYears(-historyData.timeYearInterval);
        }

        /// <summary>
        /// The animal's treatments of the last timeYearInterval years, newest first.
        /// </summary>
        public List<TreatmentAnimal> GetAllHistoryForAnimal(TreatmentHistoryData historyData)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The condition fills AnimalQuery's {0}, with alias a for the animal and h for the
                // head; its parameters must be in the object passed alongside.
                return ReadAnimals(conn, "a.acAnimalID = @acAnimalID and h.adDate >= @adFrom", new { historyData.acAnimalID, adFrom = From(historyData) });
            }
        }

        /// <summary>
        /// The animals treated in treatment acKey.
        /// </summary>
        public List<TreatmentAnimal> GetAnimalsOnTreatment(TreatmentHistoryData historyData)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The year interval is not applied here; every animal of the treatment is
                // returned.
                return ReadAnimals(conn, "a.acKey = @acKey", new { historyData.acKey });
            }
        }

        /// <summary>
        /// The items billed for the animal in the last timeYearInterval years, newest first.
        /// </summary>
        public List<MoveItem> GetItemHistoryForAnimal(TreatmentHistoryData historyData)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // Only plain lines are read; package lines in tVT_TreatmentAnimalBillingPack are
                // left out. The swapped columns map stored anSalePrice to anPrice and stored
                // anPrice to anPriceExlVAT, a null anPack becomes 0, and the remaining columns are
                // renamed to MoveItem's property names.
                return conn.Query<MoveItem>(@"select b.anQId, b.acKey, b.anNo, b.acIdent, b.acName, b.anQty, b.acUm as acUM, b.anSalePrice as anPrice, b.acVatCode as acVATCode, b.anRebate, b.anVat as anVAT,
                                              b.anVatAmount, b.anForPay, b.anVatBase, b.anPrice as anPriceExlVAT, isnull(b.anPack, 0) as anPack
                                              from tVT_TreatmentAnimalBilling b
                                              join tvt_treatmentAnimal a on a.acKey = b.acKey and a.anNo = b.anNo
                                              join tVT_TreatmentHead h on h.acKey = b.acKey
                                              where a.acAnimalID = @acAnimalID and h.adDate >= @adFrom
                                              order by h.adDate desc, b.acKey, b.anSubNo", new { historyData.acAnimalID, adFrom = From(historyData) }).ToList();
            }
        }

        /// <summary>
        /// The owner's treatments of the last timeYearInterval years, newest first.
        /// </summary>
        public List<OwnerTreatmentHistory> GetAllHistoryForOwner(TreatmentHistoryData historyData)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The user join is a left join, so a treatment without a matching user keeps
                // acUserRespName null.
                return conn.Query<OwnerTreatmentHistory>(@"select a.acKey, a.adDate, a.acVerifyStatus as acStatus, a.acSubject, a.acDepartment as acDept, a.acNote, us.acWorker as acUserRespName, a.anForPay
                                                          from tVT_TreatmentHead a
                                                          left join vPA_SysUsersSelect us on a.anUserResp = us.anUserId
                                                          where a.acSubject = @acSubject and a.adDate >= @adFrom
                                                          order by a.adDate desc, a.acKey desc", new { historyData.acSubject, adFrom = From(historyData) }).ToList();
            }
        }

        /// <summary>
        /// Vaccination types changed in the sync window whose vaccine is kept in the warehouse
        /// (or that name no item), with the item's name and VAT code.
        /// </summary>
        public List<VaccinationType> GetAllVaccinationTypeOffline(SyncTime syncTime, string acWarehouse)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // BETWEEN includes both window ends. The item join is a left join, so a type with
                // no vaccine item, or whose item is missing, keeps a null acIdentName and
                // acIdentTax. A type naming an item passes only when a stock row for that item
                // exists in acWarehouse.
                return conn.Query<VaccinationType>(@"select v.anQId, v.acVacID, v.acName, v.acVacIdent, v.abIsActive, v.abIsDefault, v.abExport, i.acName as acIdentName,
                                                    v.anPeriod, v.anQty, v.acPeriodType, i.acVATCode as acIdentTax
                                                    from tVT_VaccinationType v
                                                    left join tHE_SetItem i on i.acIdent = v.acVacIdent
                                                    where v.adTimeChg BETWEEN @timeFromSync AND @timeToSync
                                                    and (v.acVacIdent is null or exists (select 1 from tHE_Stock s where s.acIdent = v.acVacIdent and s.acWarehouse = @acWarehouse))",
                                                    new { syncTime.timeFromSync, syncTime.timeToSync, acWarehouse }).ToList();
            }
        }

        public List<TreatmentAnimalInseminationHistory> GetAllInseminationHistoryOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The certificate number is cast to text for the model. The inner joins drop
                // insemination rows whose animal or head row is missing.
                return conn.Query<TreatmentAnimalInseminationHistory>(@"select i.anQId, cast(i.anInsemCertNum as varchar(20)) as anInsemCertNum, a.acAnimalID, i.adInsemCalvingDate, h.adDate
                                                                       from tVT_TreatmentAnimalInsemination i
                                                                       join tvt_treatmentAnimal a on a.acKey = i.acKey and a.anNo = i.anNo
                                                                       join tVT_TreatmentHead h on h.acKey = i.acKey
                                                                       where i.adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime).ToList();
            }
        }

        /// <summary>
        /// Insurances changed in the sync window, with the insured animal's acId.
        /// </summary>
        public List<TreatmentAnimalInsurance> GetAllInsurancesForAnimalOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The animal's acAnimalID is returned as acId next to every insurance column.
                return conn.Query<TreatmentAnimalInsurance>(@"select i.*, a.acAnimalID as acId from tVT_TreatmentInsurance i
                                                             join tvt_treatmentAnimal a on a.acKey = i.acKey and a.anNo = i.anNo
                                                             where i.adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime).ToList();
            }
        }

        public List<TreatmentAnimalInsemination> GetAllInseminationHistoryForAnimal(string acId)
        {
            return PartsOfAnimal<TreatmentAnimalInsemination>("tVT_TreatmentAnimalInsemination", acId);
        }

        public List<TreatmentAnimalRptInsemination> GetAllRptInseminationHistoryForAnimal(string acId)
        {
            return PartsOfAnimal<TreatmentAnimalRptInsemination>("tVT_TreatmentAnimalRptInsemination", acId);
        }

        /// <summary>
        /// The animal's rows of one part table with their treatment's date, newest first.
        /// </summary>
        private List<T> PartsOfAnimal<T>(string table, string acId)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // table comes only from the two literal names passed by the methods above. Rows
                // are ordered by treatment date only, so rows from the same date have no set
                // order.
                return conn.Query<T>(@"select x.*, h.adDate from " + table + @" x
                                      join tvt_treatmentAnimal a on a.acKey = x.acKey and a.anNo = x.anNo
                                      join tVT_TreatmentHead h on h.acKey = x.acKey
                                      where a.acAnimalID = @acId order by h.adDate desc", new { acId }).ToList();
            }
        }

        /// <summary>
        /// The treatment with its animals, or null when no treatment has this key.
        /// </summary>
        public TreatmentHead getTreatmentDetails(string acKey)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // A missing head returns null without reading any animals.
                TreatmentHead head = conn.Query<TreatmentHead>("select * from tVT_TreatmentHead where acKey = @acKey", new { acKey }).FirstOrDefault();
                if (head != null)
                {
                    head.treatmentAnimals = ReadAnimals(conn, "a.acKey = @acKey", new { acKey });
                }
                return head;
            }
        }

        /// <summary>
        /// The treatment whose billed lines the invoice acKeyInvoice holds, or null.
        /// </summary>
        public TreatmentHead getTreatmentDetailsFromInvoice(string acKeyInvoice)
        {
            string acKey;
            using (SqlConnection conn = GetOpenConnection())
            {
                // Uses its own short-lived connection and closes it before getTreatmentDetails
                // opens another.
                acKey = conn.Query<string>("select top 1 acKey from tVT_LnkTreatmentAnimalBillingMoveItem where acLnkKey = @acKeyInvoice", new { acKeyInvoice }).FirstOrDefault();
            }
            return acKey == null ? null : getTreatmentDetails(acKey);
        }

        /// <summary>
        /// The treatment's animals with their parts and the first animal's insurance, for a new
        /// treatment copied from this one.
        /// </summary>
        public async Task<CopyTreatmentWrapper> getTreatmentCopy(string acKey)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // All animals share the one acKey, so AnimalQuery's order makes the first animal
                // the one with the lowest anNo.
                var copy = new CopyTreatmentWrapper { treatmentAnimal = ReadAnimals(conn, "a.acKey = @acKey", new { acKey }) };
                var first = copy.treatmentAnimal.FirstOrDefault();
                if (first != null)
                {
                    // Only this insurance query runs asynchronously; ReadAnimals above is
                    // synchronous. Only the first insurance row of that first animal is kept.
                    copy.treatmentInsurance = (await conn.QueryAsync<Insurance>(NewTreatmentRepository.InsuranceQuery, new { acKey, first.anNo })).FirstOrDefault();
                }
                return copy;
            }
        }

        /// <summary>
        /// Animals of the treatments that match the condition, each with its state, insemination,
        /// repeat insemination, vaccinations and billed lines.
        /// </summary>
        private List<TreatmentAnimal> ReadAnimals(SqlConnection conn, string condition, object param)
        {
            // string.Format puts the condition text into the query while its values travel in
            // param, so conditions must name parameters rather than embed values.
            var animals = conn.Query<TreatmentAnimal>(string.Format(AnimalQuery, condition), param).ToList();
            foreach (TreatmentAnimal animal in animals)
            {
                var key = new { animal.acKey, animal.anNo };
                // Each of the three single parts takes the first matching row; an animal without
                // one gets null, and extra rows are ignored. PartQuery adds the treatment's adDate
                // to each part.
                animal.animalState = conn.Query<TreatmentAnimalState>(string.Format(PartQuery, "tVT_TreatmentAnimalState"), key).FirstOrDefault();
                animal.insemination = conn.Query<TreatmentAnimalInsemination>(string.Format(PartQuery, "tVT_TreatmentAnimalInsemination"), key).FirstOrDefault();
                animal.rptInsemination = conn.Query<TreatmentAnimalRptInsemination>(string.Format(PartQuery, "tVT_TreatmentAnimalRptInsemination"), key).FirstOrDefault();
                animal.animalVaccination = conn.Query<TreatmentAnimalVaccination>(NewTreatmentRepository.VaccinationQuery, key).ToList();
                // Billing lines include package lines, with isPackage set and the prices swapped
                // as in NewTreatmentRepository's read.
                animal.animalBillings = conn.Query<TreatmentAnimalBilling>(NewTreatmentRepository.BillingQuery + " order by anSubNo", key).ToList();
            }
            return animals;
        }

        /// <summary>
        /// Each offline reader hands GetChanged the select of one table together with the sync
        /// window.
        /// </summary>
        public List<TreatmentHead> GetAllTreatmentHeadOffline(SyncTime syncTime)
        {
            return GetChanged<TreatmentHead>("select * from tVT_TreatmentHead", syncTime);
        }

        public List<LinkTreatmentAnimalBillingMoveItem> GetAllTreatmentAnimalBillingMoveItems(SyncTime syncTime)
        {
            return GetChanged<LinkTreatmentAnimalBillingMoveItem>("select * from tVT_LnkTreatmentAnimalBillingMoveItem", syncTime);
        }

        public List<Models.Treatment.New.TreatmentAnimal> GetAllTreatmentAnimal(SyncTime syncTime)
        {
            return GetChanged<Models.Treatment.New.TreatmentAnimal>("select * from tVT_TreatmentAnimal", syncTime);
        }

        public List<TreatmentAnimalBillingSerialNo> GetAllTreatmentAnimalBillingSerialNo(SyncTime syncTime)
        {
            return GetChanged<TreatmentAnimalBillingSerialNo>("select * from tVT_TreatmentAnimalBillingSerialNo", syncTime);
        }

        public List<TreatmentAnimalInsemination> GetAllTreatmentAnimalInsemination(SyncTime syncTime)
        {
            return GetChanged<TreatmentAnimalInsemination>("select * from tVT_TreatmentAnimalInsemination", syncTime);
        }

        public List<TreatmentAnimalRptInsemination> GetAllTreatmentAnimalRptInsemination(SyncTime syncTime)
        {
            return GetChanged<TreatmentAnimalRptInsemination>("select * from tVT_TreatmentAnimalRptInsemination", syncTime);
        }

        public List<TreatmentAnimalState> GetAllTreatmentAnimalState(SyncTime syncTime)
        {
            return GetChanged<TreatmentAnimalState>("select * from tVT_TreatmentAnimalState", syncTime);
        }

        public List<TreatmentAnimalVaccination> GetAllTreatmentAnimalVaccination(SyncTime syncTime)
        {
            return GetChanged<TreatmentAnimalVaccination>("select * from tVT_TreatmentAnimalVaccination", syncTime);
        }

        /// <summary>
        /// Billed lines and package lines changed in the sync window, with the prices swapped and
        /// isPackage set as the treatment reads do.
        /// </summary>
        public List<TreatmentAnimalBilling> GetAllTreatmentAnimalBilling(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // BillingColumns fills both halves of the union; it carries adTimeChg so the outer
                // where can filter both tables, and it applies the same price swap as
                // BillingQuery. BETWEEN includes both window ends.
                return conn.Query<TreatmentAnimalBilling>(string.Format(@"select * from (select {0}, CAST(1 AS BIT) as isPackage from tVT_TreatmentAnimalBillingPack
                                                           UNION ALL
                                                           select {0}, CAST(0 AS BIT) as isPackage from tVT_TreatmentAnimalBilling) A
                                                           where adTimeChg BETWEEN @timeFromSync AND @timeToSync", BillingColumns), syncTime).ToList();
            }
        }

        public List<TreatmentAnimalInsurance> GetAllTreatmentAnimalInsurance(SyncTime syncTime)
        {
            return GetChanged<TreatmentAnimalInsurance>("select * from tVT_TreatmentInsurance", syncTime);
        }
    }
}
