/*
 * Persists a treatment as one head row plus, per animal, rows in the animal, billing, serial
 * number, state, insemination, repeat insemination, vaccination, insurance and parasitological
 * exam tables, and reads it back into the same wrapper shape. A write runs in a single
 * transaction: the head is inserted or updated, on update the old signature and animal rows are
 * deleted, and then the signature and each animal with its parts are inserted through InsertSql,
 * which turns a column list into a parameterised insert. A read takes the head with HeadQuery,
 * then runs one query per part table for each animal and one per billing line for its serial
 * numbers. InsertSql and several of the internal query constants are also used by
 * TreatmentRepository, so their column aliases shape both repositories' models.
 */
using Dapper;
namespace VetWebApi.Repository.General
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using VetWebApi.Models.Treatment;
    using VetWebApi.Models.Treatment.New;
    using TreatmentHead = VetWebApi.Models.Treatment.New.TreatmentHead;

    /// <summary>
    /// Writes and reads whole treatments (Models.Treatment.New.TreatmentWrapper): the head in
    /// tVT_TreatmentHead and, per animal, the rows of the treatment tables keyed by acKey and anNo.
    /// The read SQL is the one InvoiceRepository uses for the treatment of an invoice.
    /// </summary>
    public class NewTreatmentRepository : BaseRepository
    {
        /// <summary>
        /// Has no where clause of its own; ReadTreatment appends the acKey condition. The joins are
        /// left joins, so a head with no matching user or no linked signature still comes back,
        /// with acUserRespName or acSignature null.
        /// </summary>
        internal const string HeadQuery = @"select a.anQId, a.acKey,a.acDocType,a.acSubject,a.anUserSupervising,a.adDate,a.acNote, a.abIsPayerPrsn3, a.acPrsn3, a.anValue,a.anRebate,a.anVatBase,a.anVat,a.anForPay, a.acCurrency,a.anTreatmentType, a.anUserResp  , us.acWorker as acUserRespName, sig.acSignature,
                                    a.anInsuranceCover, a.acVerifyStatus, a.acVerifiedPrices, a.acWarehouse, a.acCostDrv, a.acDepartment, a.abIsStorno
									from tVT_TreatmentHead a
									left join vPA_SysUsersSelect us on anUserResp=us.anUserId	
                                                    left join tPA_LinkTreatmentSignature lnk on lnk.anTreatmentID = a.anQid
                                                    left join tPA_Signature sig on lnk.anSignatureID = sig.anQid
									";

        /// <summary>
        /// Callers append the ordering, so the text must stay free of an order by.
        /// </summary>
        internal const string AnimalQuery = @"select acKey, anNo, anQId,acAnimalID,acName, acBillingType from tvt_treatmentAnimal where acKey = @acKey";

        /// <summary>
        /// The union is wrapped in a subquery so the acKey/anNo filter applies to package and plain
        /// lines alike, and isPackage records which table a row came from. The stored prices are
        /// read swapped: column anSalePrice becomes property anPrice and the reverse. Callers
        /// append " order by anSubNo".
        /// </summary>
        internal const string BillingQuery = @"select * from (Select acKey, anNo, anSubNo,acIdent,acName,anQty, anRebate,acVatCode,anVat,anVatBase,anVatAmount,anForPay,acUm,anValue,anRebateValue, anInsuranceValue,
                                                                anPack,anSalePrice as anPrice, anPrice as anSalePrice, CAST(1 AS BIT) as isPackage
                                                                from tVT_TreatmentAnimalBillingPack
                                                                UNION ALL
                                                                select acKey, anNo, anSubNo,acIdent,acName,anQty, anRebate,acVatCode,anVat,anVatBase,anVatAmount,anForPay,acUm,anValue,anRebateValue, anInsuranceValue,
                                                                anPack,anSalePrice as anPrice, anPrice as anSalePrice, CAST(0 AS BIT) as isPackage
                                                                from tVT_TreatmentAnimalBilling ) A 
                                                                where acKey = @acKey and anNo=@anNo";

        /// <summary>
        /// Matches on anSubNo as well, so each billing line gets only the serial numbers stored
        /// under its own sub-number.
        /// </summary>
        internal const string SerialNoQuery = @"select acKey, anNo, anSubNo,acIdent,acSerialno,anQty, adDateDue
																from tVT_TreatmentAnimalBillingSerialno where acKey = @acKey and anNo=@anNo and anSubNo=@anSubNo";

        internal const string StateQuery = @"select acKey, anNo, anQId,acAnamnesis,acDiagnosis,acGuidelines,acClinicalExaminationNotes,anStatusTemperature,anStatusPulse,anStatusBreath,acStatusNote,anWaitingMilkDays,
																anWaitingMeatDays,anWaitingOrgansDays,adWaitingMilk,adWaitingMeat,acWaitingNote,anStatusWeight,adWaitingOrgans, anWaitingAddDays, anWaitingEggsDays, anWaitingHoneyDays, adWaitingEggs, adWaitingHoney from tVT_TreatmentAnimalState where acKey = @acKey and anNo=@anNo";

        internal const string InseminationQuery = @"select acKey, anNo,anInsemCertNum,acInsemGMid,acInsemCowCalf,acInsemIsBullMother,acInsemRepNum,acInsemBullName,acInsemSemSerNo,anInsemInseminatorID,anInsemRutHours,acInsemRutType,acInsemFertDisturb,adInsemCalvingDate,
																acInsemCalvingCourse,anInsemCalvNum,acInsemCalvSex,acInsemAbortus,acInsemCalvDestiny,anBillNo,anPack,acInsemBullID,anDataFormType,anInsemCalvMale,anInsemCalvFemale,anInsemCalvUnknown,anInsemCalvWeak,anInsemCalvDead,anInsemCalvNormal,anInsemCalvSpacek from tVT_TreatmentAnimalInsemination 
																where acKey = @acKey and anNo=@anNo";

        internal const string RptInseminationQuery = @"select acKey, anNo, anRptInsemCertNum,anRptInsemInsemNo,anRptInsemCertNumFirst,anRptInsemInseminatorID,acRptInsemGMId,acRptInsemBullName,acRptInsemBullID,acRptInsemRepNum,acRptInsemSemSerNo,acRptInsemPregnancy,acRptInsemFertDisturb,acRptInsemTreatment,anBillNo,anPack,anDataFormType from tVT_TreatmentAnimalRptInsemination 
																where acKey = @acKey and anNo=@anNo";

        internal const string VaccinationQuery = @"select acKey,anNo,adDate,anPeriod,acVacID,acVacIdent,anQty,anBillNo,acPeriodType,anPack from tVT_TreatmentAnimalVaccination 
																where acKey = @acKey and anNo=@anNo";

        /// <summary>
        /// The inner join on the_setitem drops any insurance row whose acInsuranceIdent has no
        /// matching item, and acServiceTypeInsuranceSubject1 comes from that item.
        /// </summary>
        internal const string InsuranceQuery = @"select acKey,anNo,acInsurance,acInsuranceNo,anParticipationPerc ,acInsuranceIdent ,adValidTo ,adValidFrom,acVatCode, acServiceTypeInsuranceSubject1 from tvt_TreatmentInsurance
                                                                 join  the_setitem t on t.acIdent=acInsuranceIdent
																where acKey = @acKey and anNo=@anNo";

        private const string ParasitExamQuery = @"select * from tVT_TreatmentAnimalParasitExam where acKey = @acKey and anNo=@anNo";

        // Columns written from the model property of the same name.
        private const string HeadColumns = "acKey, acDocType, adDate, acSubject, acVerifyStatus, acVerifiedPrices, acWarehouse, anUserResp, anUserSupervising, acNote, anTreatmentType, anForPay, anVat, anValue, anRebate, anVatBase, anInsuranceCover, abIsPayerPrsn3, acPrsn3, acCostDrv, acDepartment, abIsStorno";
        private const string AnimalColumns = "acKey, anNo, acAnimalID, acName, acBillingType";
        /// <summary>
        /// Holds neither anPrice nor anSalePrice; InsertAnimal appends both and binds them swapped.
        /// </summary>
        private const string BillingColumns = "acKey, anNo, anSubNo, acIdent, acName, anQty, anRebate, acVatCode, anVat, anVatBase, anVatAmount, anForPay, acUm, anValue, anRebateValue, anInsuranceValue, anPack, acCostDrv, acDept, adIdentDateTime, abMedicineIPV";
        /// <summary>
        /// Writes acType and anPack, which SerialNoQuery does not read back.
        /// </summary>
        private const string SerialNoColumns = "acKey, anNo, anSubNo, acType, acIdent, acSerialNo, anQty, adDateDue, anPack";
        private const string StateColumns = "acKey, anNo, anStateSubNo, adStateDateTime, acAnamnesis, acDiagnosis, acGuidelines, acClinicalExaminationNotes, acStatusNote, anStatusTemperature, anStatusPulse, anStatusBreath, anStatusWeight, anWaitingMilkDays, anWaitingMeatDays, anWaitingOrgansDays, anWaitingEggsDays, anWaitingHoneyDays, anWaitingAddDays, adWaitingMilk, adWaitingMeat, adWaitingOrgans, adWaitingEggs, adWaitingHoney, acWaitingNote";
        private const string InseminationColumns = "acKey, anNo, anInsemCertNum, acInsemGMid, acInsemCowCalf, acInsemIsBullMother, acInsemRepNum, acInsemBullName, acInsemBullID, acInsemSemSerNo, anInsemInseminatorID, anInsemRutHours, acInsemRutType, acInsemFertDisturb, adInsemCalvingDate, acInsemCalvingCourse, anInsemCalvNum, acInsemCalvSex, acInsemAbortus, acInsemCalvDestiny, anBillNo, anPack, anDataFormType, anInsemCalvMale, anInsemCalvFemale, anInsemCalvUnknown, anInsemCalvWeak, anInsemCalvDead, anInsemCalvNormal, anInsemCalvSpacek, acCustomBullData, acInsemPrefix, acInsemNote, acInsemInseminatorName, anUserInsemInseminatorID, acInsemBullBreed";
        private const string RptInseminationColumns = "acKey, anNo, anRptInsemCertNum, anRptInsemInsemNo, anRptInsemCertNumFirst, anRptInsemInseminatorID, acRptInsemGMId, acRptInsemBullName, acRptInsemBullID, acRptInsemRepNum, acRptInsemSemSerNo, acRptInsemPregnancy, acRptInsemFertDisturb, acRptInsemTreatment, anBillNo, anPack, anDataFormType, acCustomBullData, acRptInsemPrefix, acRptInsemNote, acRptInsemInseminatorName, acRptInsemBullBreed, anRptUserInsemInseminatorID, adRptInsemDateFirst";
        private const string VaccinationColumns = "acKey, anNo, adDate, anPeriod, acVacID, acVacIdent, anQty, anBillNo, acPeriodType, adNextVaccDate, anPack";
        /// <summary>
        /// acVatCode and acServiceTypeInsuranceSubject1 are not written here; InsuranceQuery reads
        /// them together with the item join.
        /// </summary>
        private const string InsuranceColumns = "acKey, anNo, acInsurance, acInsuranceNo, anParticipationPerc, acInsuranceIdent, adValidFrom, adValidTo";
        private const string ParasitExamColumns = "acKey, anNo, acTakenBy, anNoOfCattleUnder6m, anNoOfCattleOver6m, anNoOfSmallCattle, acAnimalsOther, acAdditionalRequirements, acSampleReceivedBy, acSampleReceivedDate, adSampleTakenDate, acFasiolaHepaticaS, acFasiolaHepaticaF, acFasiolaHepaticaDesc, acParamphistomumS, acParamphistomumF, acParamphistomumDesc, acDicrocoeliumDendriticumS, acDicrocoeliumDendriticumF, acDicrocoeliumDendriticumDesc, acMonieziaS, acMonieziaF, acMonieziaDesc, acStrongylidaS, acStrongylidaF, acStrongylidaDesc, acNematodirusS, acNematodirusF, acNematodirusDesc, acDictyocaulidaeS, acDictyocaulidaeF, acDictyocaulidaeDesc, acStrongyloidesPapillosusS, acStrongyloidesPapillosusF, acStrongyloidesPapillosusDesc, acNeoascarisVitulorumS, acNeoascarisVitulorumF, acNeoascarisVitulorumDesc, acEimeriaSppS, acEimeriaSppF, acEimeriaSppDesc, acTrichuriSpS, acTrichuriSpF, acTrichuriSpDesc, acCapillariaSpS, acCapillariaSpF, acCapillariaSpDesc, acTreatmentNeeded, acNote, acExamenedBy";

        // The tables holding a treatment's animals and their parts, all keyed by acKey.
        private static readonly string[] AnimalTables = { "tVT_TreatmentAnimal", "tVT_TreatmentAnimalBilling", "tVT_TreatmentAnimalBillingPack", "tVT_TreatmentAnimalBillingSerialNo", "tVT_TreatmentAnimalState", "tVT_TreatmentAnimalInsemination", "tVT_TreatmentAnimalRptInsemination", "tVT_TreatmentAnimalVaccination", "tVT_TreatmentInsurance", "tVT_TreatmentAnimalParasitExam" };

        public NewTreatmentRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// "insert into table (a, b) values (@a, @b)": each column takes the parameter of its name.
        /// </summary>
        internal static string InsertSql(string table, string columns)
        {
            // Only names that follow exactly a comma and a single space get an @ from the Replace
            // (the first gets its @ from the literal), so a column list must keep the ", "
            // separator. Every list passed in, including BillingColumns with ", anPrice,
            // anSalePrice" appended, uses it.
            return "insert into " + table + " (" + columns + ") values (@" + columns.Replace(", ", ", @") + ")";
        }

        /// <summary>
        /// The obsolete route's insert: the same write as api/treatment/insert.
        /// </summary>
        public bool Insert(TreatmentWrapper treatment, out string errorMsg)
        {
            // Always passes insert = true, so this route never takes the update branch.
            return InsertOrUpdateWithTempTables(treatment, true, out errorMsg);
        }

        /// <summary>
        /// Writes the treatment in one transaction. insert adds a new head (a key that exists is
        /// refused by the table's key); update rewrites the head of that key and replaces its
        /// animals with the ones given. A write the database refuses rolls back and returns false
        /// with the database's message.
        /// </summary>
        public bool InsertOrUpdateWithTempTables(TreatmentWrapper treatment, bool insert, out string errorMsg)
        {
            errorMsg = "";
            // head.acKey is the key every head, animal and part row of this write is stored under.
            TreatmentHead head = treatment.treatmentHeadRoom;
            using (SqlConnection conn = GetOpenConnection())
            {
                // Every Execute below passes trans, so the head, the signature and all animal rows
                // commit or vanish together.
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        if (insert)
                        {
                            conn.Execute(InsertSql("tVT_TreatmentHead", HeadColumns), head, trans);
                        }
                        else
                        {
                            // Splitting on ',' and trimming turns each column into "col = @col".
                            // For example, "acKey, acDocType" gives "acKey = @acKey, acDocType =
                            // @acDocType". acKey is in the set list too and is set to its own
                            // value; adTimeChg is stamped by the server.
                            string update = "update tVT_TreatmentHead set " + string.Join(", ", HeadColumns.Split(',').Select(c => c.Trim() + " = @" + c.Trim())) + ", adTimeChg = getdate() where acKey = @acKey";
                            // Execute returns the affected row count, and 0 means no head has this
                            // key. Returning here leaves the transaction uncommitted, so its
                            // disposal undoes nothing that was written.
                            if (conn.Execute(update, head, trans) == 0)
                            {
                                errorMsg = "Treatment " + head.acKey + " does not exist";
                                return false;
                            }
                            // head = false keeps the head row just updated while removing its
                            // signature and every animal table row, so the animals inserted below
                            // replace the old set instead of adding to it.
                            DeleteRows(conn, trans, head.acKey, false);
                        }

                        // scope_identity() yields the anQId of the signature inserted in the same
                        // batch, which the link row then pairs with the head's anQId. On update
                        // the old signature was deleted above, so a null acSignature leaves the
                        // treatment with none.
                        if (head.acSignature != null)
                        {
                            conn.Execute(@"insert into tPA_Signature (acSignature) values (@acSignature);
                                           insert into tPA_LinkTreatmentSignature (anTreatmentID, anSignatureID)
                                           select anQId, scope_identity() from tVT_TreatmentHead where acKey = @acKey", new { head.acSignature, head.acKey }, trans);
                        }

                        // A null animals list writes no animals; on update that leaves the
                        // treatment with only its head.
                        foreach (TreatmentAnimalWrapper animal in treatment.animals ?? Enumerable.Empty<TreatmentAnimalWrapper>())
                        {
                            InsertAnimal(conn, trans, head.acKey, animal);
                        }

                        // Reached only after every insert succeeded; any exception skips it and
                        // goes to the catch.
                        trans.Commit();
                        return true;
                    }
                    catch (Exception e)
                    {
                        // The transaction is disposed without a commit, so nothing of it stays.
                        errorMsg = e.Message;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// The animal and its parts, each row under the treatment's acKey and the animal's anNo
        /// (and serial numbers under their billing line's anSubNo).
        /// </summary>
        private void InsertAnimal(SqlConnection conn, SqlTransaction trans, string acKey, TreatmentAnimalWrapper animal)
        {
            // The method writes acKey into the caller's model objects (room, billing, serial
            // numbers) rather than into copies, so they carry the treatment's key after the call.
            var room = animal.treatmentAnimalRoom;
            room.acKey = acKey;
            // anNo is taken from the model as given and is not checked for duplicates; every part
            // row of this animal is stored under it.
            int anNo = room.anNo;
            conn.Execute(InsertSql("tVT_TreatmentAnimal", AnimalColumns), room, trans);

            foreach (TreatmentAnimalBillingWrapper line in animal.billing ?? Enumerable.Empty<TreatmentAnimalBillingWrapper>())
            {
                var billing = line.billing;
                // The line's own acKey and anNo are overwritten, so a billing line always belongs
                // to the animal it is nested in.
                billing.acKey = acKey;
                billing.anNo = anNo;
                // The reads swap the two prices (anPrice is read from anSalePrice), so they are
                // stored the other way round.
                var p = new DynamicParameters(billing);
                // Round trip: a model with anPrice 10 and anSalePrice 12 is stored with column
                // anPrice 12 and column anSalePrice 10; BillingQuery then reads "anSalePrice as
                // anPrice", giving back anPrice 10.
                p.Add("anPrice", billing.anSalePrice);
                p.Add("anSalePrice", billing.anPrice);
                // Package and plain lines share one column list, so the two tables need the same
                // columns.
                conn.Execute(InsertSql(billing.isPackage ? "tVT_TreatmentAnimalBillingPack" : "tVT_TreatmentAnimalBilling", BillingColumns + ", anPrice, anSalePrice"), p, trans);
                // InsertParts sets only acKey and anNo, so the serial numbers must get the line's
                // anSubNo here; otherwise SerialNoQuery would not find them under their line.
                foreach (var serialNo in line.serialNoByAnNo ?? Enumerable.Empty<TreatmentAnimalBillingSerialNo>())
                {
                    serialNo.anSubNo = billing.anSubNo;
                }
                // A null serial number list writes nothing.
                InsertParts(conn, trans, "tVT_TreatmentAnimalBillingSerialNo", SerialNoColumns, line.serialNoByAnNo, acKey, anNo);
            }

            // Animal-level serial numbers keep whatever anSubNo they carry. ReadTreatment returns
            // them only inside the billing line with that anSubNo and never fills animal.serialNo.
            InsertParts(conn, trans, "tVT_TreatmentAnimalBillingSerialNo", SerialNoColumns, animal.serialNo, acKey, anNo);
            // Each part list may be null or empty and then writes no rows; each list element
            // becomes one row.
            InsertParts(conn, trans, "tVT_TreatmentAnimalState", StateColumns, animal.animalState, acKey, anNo);
            InsertParts(conn, trans, "tVT_TreatmentAnimalInsemination", InseminationColumns, animal.insemination, acKey, anNo);
            InsertParts(conn, trans, "tVT_TreatmentAnimalRptInsemination", RptInseminationColumns, animal.inseminationRpt, acKey, anNo);
            InsertParts(conn, trans, "tVT_TreatmentAnimalVaccination", VaccinationColumns, animal.vaccination, acKey, anNo);
            InsertParts(conn, trans, "tVT_TreatmentInsurance", InsuranceColumns, animal.insurance, acKey, anNo);
            InsertParts(conn, trans, "tVT_TreatmentAnimalParasitExam", ParasitExamColumns, animal.parasitologicalExamination, acKey, anNo);
        }

        /// <summary>
        /// One row per part, under the treatment's acKey and the animal's anNo.
        /// </summary>
        private static void InsertParts<T>(SqlConnection conn, SqlTransaction trans, string table, string columns, IEnumerable<T> parts, string acKey, int anNo)
        {
            foreach (T part in parts ?? Enumerable.Empty<T>())
            {
                // The part is the template, and the added acKey and anNo override the part's own
                // values of those names.
                var p = new DynamicParameters(part);
                p.Add("acKey", acKey);
                p.Add("anNo", anNo);
                // The insert text is rebuilt for every row, and any failure throws to the caller's
                // transaction.
                conn.Execute(InsertSql(table, columns), p, trans);
            }
        }

        /// <summary>
        /// Removes the treatment's animals with their parts and its signature, and with head also
        /// the head row.
        /// </summary>
        private static void DeleteRows(SqlConnection conn, SqlTransaction trans, string acKey, bool head)
        {
            // Signatures are found through their link rows joined to the head, so they must be
            // deleted before the links; the other order would leave them unreachable. Both
            // statements need the head row, which is still present here.
            conn.Execute(@"delete from tPA_Signature where anQId in (select lnk.anSignatureID from tPA_LinkTreatmentSignature lnk join tVT_TreatmentHead a on lnk.anTreatmentID = a.anQId where a.acKey = @acKey);
                           delete from tPA_LinkTreatmentSignature where anTreatmentID in (select anQId from tVT_TreatmentHead where acKey = @acKey)", new { acKey }, trans);
            // With head = true the head table is appended after the animal tables, so it is
            // deleted last.
            foreach (string table in head ? AnimalTables.Concat(new[] { "tVT_TreatmentHead" }) : AnimalTables)
            {
                // The table name comes only from the AnimalTables constant or the head table, and
                // each statement removes every row of that table under acKey.
                conn.Execute("delete from " + table + " where acKey = @acKey", new { acKey }, trans);
            }
        }

        /// <summary>
        /// Deletes the treatment with everything recorded under it, in one transaction. An unknown
        /// key returns false with a message.
        /// </summary>
        public bool DeleteTreatment(string acKey, out string errorMsg)
        {
            errorMsg = "";
            using (SqlConnection conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    // The existence check runs inside the transaction before anything is deleted.
                    // An unknown key returns false without a commit.
                    if (!conn.Query<string>("select acKey from tVT_TreatmentHead where acKey = @acKey", new { acKey }, trans).Any())
                    {
                        errorMsg = "Treatment " + acKey + " does not exist";
                        return false;
                    }
                    // There is no catch here, so a failing delete throws to the caller and the
                    // uncommitted transaction is rolled back on disposal.
                    DeleteRows(conn, trans, acKey, true);
                    trans.Commit();
                    return true;
                }
            }
        }

        /// <summary>
        /// The newest treatments of a document type (at most count), each with its animals.
        /// </summary>
        public List<TreatmentWrapper> GetTreatments(string acDocType, int count)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // acKey desc breaks ties between heads of the same adDate. With count 3 the three
                // newest keys come back; with count 0 none do.
                var keys = conn.Query<string>("select top " + count + " acKey from tVT_TreatmentHead where acDocType = @acDocType order by adDate desc, acKey desc", new { acDocType }).ToList();
                // Each key is read in full on the same open connection. A treatment with A animals
                // and L billing lines in total costs 1 + 1 + 7A + L queries.
                return keys.Select(acKey => ReadTreatment(conn, acKey)).ToList();
            }
        }

        /// <summary>
        /// The treatment with its animals, or null when no treatment has this key.
        /// </summary>
        public TreatmentWrapper GetTreatmentByAcKey(string acKey)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                return ReadTreatment(conn, acKey);
            }
        }

        private TreatmentWrapper ReadTreatment(SqlConnection conn, string acKey)
        {
            // FirstOrDefault keeps the first row, so a head whose left joins yield several rows
            // still gives one TreatmentHead.
            TreatmentHead head = conn.Query<TreatmentHead>(HeadQuery + " where acKey = @acKey", new { acKey }).FirstOrDefault();
            if (head == null)
            {
                return null;
            }

            var treatment = new TreatmentWrapper(head);
            var animals = new List<TreatmentAnimalWrapper>();
            // Animals come back in anNo order, and each one drives its own set of part queries
            // below.
            foreach (var room in conn.Query<Models.Treatment.New.TreatmentAnimal>(AnimalQuery + " order by anNo", new { acKey }))
            {
                // The same acKey/anNo object parameterises every part query of this animal.
                var key = new { acKey, anNo = room.anNo };
                var billings = conn.Query<TreatmentAnimalBilling>(BillingQuery + " order by anSubNo", key).ToList();
                animals.Add(new TreatmentAnimalWrapper
                {
                    treatmentAnimalRoom = room,
                    animalState = conn.Query<TreatmentAnimalState>(StateQuery, key).ToList(),
                    insemination = conn.Query<TreatmentAnimalInsemination>(InseminationQuery, key).ToList(),
                    inseminationRpt = conn.Query<TreatmentAnimalRptInsemination>(RptInseminationQuery, key).ToList(),
                    vaccination = conn.Query<TreatmentAnimalVaccination>(VaccinationQuery, key).ToList(),
                    insurance = conn.Query<Insurance>(InsuranceQuery, key).ToList(),
                    parasitologicalExamination = conn.Query<ParasitologicalExamination>(ParasitExamQuery, key).ToList(),
                    billing = billings.Select(b => new TreatmentAnimalBillingWrapper
                    {
                        billing = b,
                        serialNoByAnNo = conn.Query<TreatmentAnimalBillingSerialNo>(SerialNoQuery, new { acKey, anNo = room.anNo, anSubNo = b.anSubNo }).ToList()
                    }).ToList()
                });
            }
            // An existing treatment with no animals gets an empty list, not null.
            treatment.animals = animals;
            return treatment;
        }

        /// <summary>
        /// Keys of the client's treatments that no invoice line is linked to yet, oldest first:
        /// the treatments that can be consolidated into one invoice.
        /// </summary>
        public List<string> GetConsolidatedTreatmentsAcKeys(string client)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // A treatment counts as consolidated once any link row carries its acKey, whatever
                // the line. Ordering by adDate then acKey gives a stable oldest-first order.
                return conn.Query<string>(@"select a.acKey from tVT_TreatmentHead a
                                            where a.acSubject = @client
                                            and not exists (select 1 from tVT_LnkTreatmentAnimalBillingMoveItem l where l.acKey = a.acKey)
                                            order by a.adDate, a.acKey", new { client }).ToList();
            }
        }
    }
}
