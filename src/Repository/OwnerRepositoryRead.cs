using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using VetWebApi.Models;
using VetWebApi.Models.PeopleAndSubject;

namespace VetWebApi.Repository
{
    /// <summary>
    /// The reading half of OwnerRepository: owners (the buyer subjects pVT_CreateAnimalOwner writes), cost drivers,
    /// places, the vet's settings from fVT_GEtMobileData, insemination numbers and an owner's open debt.
    /// </summary>
    public partial class OwnerRepository
    {
        public OwnerRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Owners changed in the sync window, both ends inclusive.
        /// </summary>
        public IEnumerable<Owner> GetAllOwnersOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                string query = @"SELECT * FROM tHE_SetSubj
                                WHERE acBuyer = 'T' AND adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                return conn.Query<Owner>(query, new { syncTime.timeFromSync, syncTime.timeToSync });
            }
        }

        public IEnumerable<CostDriver> GetAllCostDriversOffline()
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                return conn.Query<CostDriver>("SELECT acCostDrv, acName, acClassif, acStatus, acDept, acSuprCostDrv, anQId FROM vHE_CostDrvActive");
            }
        }

        /// <summary>
        /// Every user's settings with each of his registered devices.
        /// </summary>
        public IEnumerable<Veterinarian> getAllVeterinarian()
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                var devices = conn.Query("SELECT anUserIns, acDeviceID FROM tVT_LinkMobileDevices").ToList();
                return devices.SelectMany(d => conn.Query<Veterinarian>("select * from fVT_GEtMobileData(@anUserId, @uuid)", new { anUserId = (int?)d.anUserIns, uuid = (string)d.acDeviceID })).ToList();
            }
        }

        /// <summary>
        /// The current user's settings with his device, found as InseminationRepository finds it; null when he has none.
        /// </summary>
        public Veterinarian getVet()
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                return conn.Query<Veterinarian>(@"select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),
                                                  (select acDeviceID from tVT_LinkMobileDevices where anUserIns = dbo.fPA_UserGetCurrentUserId()))").FirstOrDefault();
            }
        }

        /// <summary>
        /// The current user's settings with the device; null when the device is not registered to him.
        /// </summary>
        public Veterinarian getVetWithDevice(string uuid)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                return conn.Query<Veterinarian>("select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)", new { uuid }).FirstOrDefault();
            }
        }

        public InseminationGoNumbers getInseminationGO(string anUserId)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                string query = @"SELECT anVetInsemGONumFrom, anVetInsemGONumTo, anVetRptInsemGONumFrom, anVetRptInsemGONumTo
                                FROM tPA_User WHERE anUserId = @anUserId";
                return conn.Query<InseminationGoNumbers>(query, new { anUserId }).First();
            }
        }

        /// <summary>
        /// The number the next repeat insemination of the animal on the date gets: one more than the highest repeat
        /// since its last (first) insemination up to that date, the first insemination counting as 1.
        /// </summary>
        public IEnumerable<int> getNextRptInseminaitonNo(DateTime date, string animalId)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                string query = @"SELECT ISNULL(MAX(r.anRptInsemInsemNo), 1) + 1
                                FROM tVT_TreatmentAnimalRptInsemination r
                                JOIN tVT_TreatmentAnimal a ON a.acKey = r.acKey AND a.anNo = r.anNo
                                JOIN tVT_TreatmentHead h ON h.acKey = r.acKey
                                WHERE a.acAnimalID = @animalId AND h.adDate <= @date
                                  AND h.adDate >= (SELECT MAX(fh.adDate) FROM tVT_TreatmentAnimalInsemination f
                                                   JOIN tVT_TreatmentAnimal fa ON fa.acKey = f.acKey AND fa.anNo = f.anNo
                                                   JOIN tVT_TreatmentHead fh ON fh.acKey = f.acKey
                                                   WHERE fa.acAnimalID = @animalId AND fh.adDate <= @date)";
                return conn.Query<int>(query, new { date, animalId });
            }
        }

        public IEnumerable<Places> getPlaces()
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                return conn.Query<Places>("SELECT anQId, acRegionCode, acMunicipCode, acPlaceCode, acName FROM tVT_Places");
            }
        }

        /// <summary>
        /// What the owner still owes: his invoices' amounts for payment less what was paid on each. A payment is recorded
        /// when the invoice is issued (tHE_MoveCash) and by the cash-register receipt linked to the invoice (tHE_CashRegItem),
        /// often both for the same payment, so each invoice counts the greater of the two.
        /// </summary>
        public DebtCheck checkOwnerDebt(string acSubject)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                string query = @"SELECT CAST(ISNULL(SUM(p.anForPay - CASE WHEN p.anCash > p.anReceipts THEN p.anCash ELSE p.anReceipts END), 0) AS float) AS anDebtAmount
                                FROM (SELECT m.anForPay,
                                             ISNULL((SELECT SUM(c.anAmount) FROM tHE_MoveCash c WHERE c.acKey = m.acKey), 0) AS anCash,
                                             ISNULL((SELECT SUM(i.anAmount) FROM tHE_CashRegItem i WHERE i.acLnkKey = m.acKey), 0) AS anReceipts
                                      FROM tHE_Move m WHERE m.acReceiver = @acSubject) p";
                return conn.Query<DebtCheck>(query, new { acSubject }).First();
            }
        }
    }
}
