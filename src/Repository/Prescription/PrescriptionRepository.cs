/*
 * Gives create, read, update and delete access to animal prescriptions in tVT_AnimalsPrescription
 * and to the medicine catalogue in tVT_PrescriptionMedicines. It also offers time-windowed reads
 * for offline sync. Every method has the same shape: open a connection from the base class, time
 * the call with a Stopwatch, run one Dapper statement, then in finally pass the method name,
 * elapsed milliseconds, error message and success flag to DbLogger.LogToDb over that same
 * connection. Exceptions are rethrown after their message is captured, so callers still see the
 * failure while the log records it. Prescriptions are addressed by acKey and medicines by
 * acMedicineName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using System.Web;
using VetWebApi.Models.Prescription;
using System.Diagnostics;

namespace VetWebApi.Repository.Prescription
{
    /// <summary>
    /// The class keeps no state between calls, so its methods can be called in any order and each
    /// one stands alone.
    /// </summary>
    public class PrescriptionRepository : BaseRepository
    {
        public PrescriptionRepository(string sqlconnection) : base(sqlconnection) { }

        // ==========================================
        // PRESCRIPTION CRUD METHODS
        // ==========================================

        /// <summary>
        /// Get all prescriptions for an animal
        /// </summary>
        public IEnumerable<AnimalsPrescription> GetPrescriptionsByAnimalId(string animalId)
        {
            // The using block encloses the try/finally, so the logging in finally still runs on an
            // open connection and the connection is disposed only afterwards.
            using (SqlConnection connection = GetOpenConnection())
            {
                // The stopwatch starts before the SQL text is built and the query runs, so the
                // logged time covers execution and mapping.
                Stopwatch stopwatch = Stopwatch.StartNew();
                // errmsg stays null and success stays false unless the try or catch sets them; the
                // finally reads both.
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = @"SELECT anQId, acAnimalID, acKey, adDate, acPrescription, anPrescriptionNo, 
                                            anYear, acPrescriptionNo, adTimeIns, anUserIns, adTimeChg, anUserChg,
                                            acMedicineName, acLabel, acIssuingOrder, acUserResp, anWaitingPeriodDays
                                     FROM tVT_AnimalsPrescription 
                                     WHERE acAnimalID = @animalId
                                     ORDER BY adDate DESC";

                    // ToList forces enumeration inside the try, so a read or mapping error is
                    // caught and logged here rather than surfacing later in the caller. Rows come
                    // with the latest adDate first.
                    var result = connection.Query<AnimalsPrescription>(sql, new { animalId }).ToList();
                    success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    // A bare throw keeps the original stack trace, and the finally still logs
                    // before the exception leaves the method.
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    // The method name is passed as a fixed string, so the log entry is tied to
                    // that literal, not to the method's actual name.
                    DbLogger.LogToDb(connection, "GetPrescriptionsByAnimalId", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Get prescription by key
        /// </summary>
        public AnimalsPrescription GetPrescriptionByKey(string acKey)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = @"SELECT anQId, acAnimalID, acKey, adDate, acPrescription, anPrescriptionNo, 
                                            anYear, acPrescriptionNo, adTimeIns, anUserIns, adTimeChg, anUserChg,
                                            acMedicineName, acLabel, acIssuingOrder, acUserResp, anWaitingPeriodDays
                                     FROM tVT_AnimalsPrescription 
                                     WHERE acKey = @acKey";

                    // FirstOrDefault returns null when no row has this acKey, and that outcome is
                    // still logged as a success. The query has no ORDER BY, so if several rows
                    // share a key, which one comes back is up to the server.
                    var result = connection.Query<AnimalsPrescription>(sql, new { acKey }).FirstOrDefault();
                    success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "GetPrescriptionByKey", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Get prescriptions for offline sync
        /// Fetches prescriptions modified between the given time range
        /// </summary>
        public IEnumerable<AnimalsPrescription> GetPrescriptionsOffline(Models.SyncTime syncTime)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = @"SELECT anQId, acAnimalID, acKey, adDate, acPrescription, anPrescriptionNo, 
                                            anYear, acPrescriptionNo, adTimeIns, anUserIns, adTimeChg, anUserChg,
                                            acMedicineName, acLabel, acIssuingOrder, acUserResp, anWaitingPeriodDays
                                     FROM tVT_AnimalsPrescription 
                                     WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                    // The SyncTime object is the parameter source itself, so Dapper binds
                    // @timeFromSync and @timeToSync from its properties of those names. Both
                    // bounds are inclusive.
                    var result = connection.Query<AnimalsPrescription>(sql, syncTime).ToList();
                    success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "GetPrescriptionsOffline", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Insert prescription
        /// </summary>
        public bool InsertPrescription(AnimalsPrescription prescription)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    // adTimeIns and adTimeChg are set by GETDATE() on the server, so any values
                    // the model holds for them are ignored. anQId is not part of the column list.
                    string sql = @"INSERT INTO tVT_AnimalsPrescription 
                                     (acAnimalID, acKey, adDate, acPrescription, anPrescriptionNo, anYear, acPrescriptionNo,acStatement,
                                      adTimeIns, anUserIns, adTimeChg, anUserChg, acMedicineName, acLabel, acIssuingOrder, 
                                      acUserResp, anWaitingPeriodDays)
                                     VALUES 
                                     (@acAnimalID, @acKey, @adDate, @acPrescription, @anPrescriptionNo, @anYear, @acPrescriptionNo, @acStatement,
                                      GETDATE(), @anUserIns, GETDATE(), @anUserChg, @acMedicineName, @acLabel, @acIssuingOrder, 
                                      @acUserResp, @anWaitingPeriodDays)";

                    // Execute returns the affected row count. A count of 1 gives true; a count of
                    // 0 gives false, which is logged as unsuccessful with a null error message.
                    success = connection.Execute(sql, prescription) > 0;
                    return success;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "InsertPrescription", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Update existing prescription
        /// </summary>
        public bool UpdatePrescription(AnimalsPrescription prescription)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    // Rows are matched on acKey, which is not itself changed. adTimeIns and
                    // anUserIns keep their inserted values, while adTimeChg is refreshed with
                    // GETDATE().
                    string sql = @"UPDATE tVT_AnimalsPrescription 
                                     SET acAnimalID = @acAnimalID, adDate = @adDate, acPrescription = @acPrescription,acStatement = @acStatement,
                                         anPrescriptionNo = @anPrescriptionNo, anYear = @anYear, acPrescriptionNo = @acPrescriptionNo,
                                         adTimeChg = GETDATE(), anUserChg = @anUserChg, acMedicineName = @acMedicineName,
                                         acLabel = @acLabel, acIssuingOrder = @acIssuingOrder, acUserResp = @acUserResp,
                                         anWaitingPeriodDays = @anWaitingPeriodDays
                                     WHERE acKey = @acKey";

                    // When no row has the given acKey, zero rows are affected and the method
                    // returns false without throwing. If several rows share the key, all of them
                    // are updated.
                    success = connection.Execute(sql, prescription) > 0;
                    return success;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "UpdatePrescription", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Delete prescription
        /// </summary>
        public bool DeletePrescription(string acKey)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = "DELETE FROM tVT_AnimalsPrescription WHERE acKey = @acKey";
                    // Returns true only when at least one row was removed. Deleting an unknown key
                    // returns false, and the log records success as false with a null error.
                    success = connection.Execute(sql, new { acKey }) > 0;
                    return success;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "DeletePrescription", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        // ==========================================
        // PRESCRIPTION MEDICINE CRUD METHODS
        // ==========================================

        /// <summary>
        /// Get all prescription medicines
        /// </summary>
        public IEnumerable<PrescriptionMedicine> GetAllMedicines()
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = @"SELECT anQId, acMedicineName, acIssuingOrder, acLabel, acPrescription, 
                                            abIsActive, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tVT_PrescriptionMedicines 
                                     ORDER BY acMedicineName";

                    // There is no filter, so inactive medicines are included; rows are ordered by
                    // name.
                    var result = connection.Query<PrescriptionMedicine>(sql).ToList();
                    success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "GetAllMedicines", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Get active prescription medicines only
        /// </summary>
        public IEnumerable<PrescriptionMedicine> GetActiveMedicines()
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = @"SELECT anQId, acMedicineName, acIssuingOrder, acLabel, acPrescription, 
                                            abIsActive, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tVT_PrescriptionMedicines 
                                     WHERE abIsActive = 1
                                     ORDER BY acMedicineName";

                    // Only rows with abIsActive = 1 are returned, so rows holding 0 or NULL are
                    // left out.
                    var result = connection.Query<PrescriptionMedicine>(sql).ToList();
                    success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "GetActiveMedicines", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Get prescription medicine by name
        /// </summary>
        public PrescriptionMedicine GetMedicineByName(string medicineName)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = @"SELECT anQId, acMedicineName, acIssuingOrder, acLabel, acPrescription, 
                                            abIsActive, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tVT_PrescriptionMedicines 
                                     WHERE acMedicineName = @medicineName";

                    // Returns null when no medicine has this name; whether the match is
                    // case-sensitive follows the column's collation.
                    var result = connection.Query<PrescriptionMedicine>(sql, new { medicineName }).FirstOrDefault();
                    success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "GetMedicineByName", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Get medicines for offline sync
        /// Fetches medicines modified between the given time range
        /// </summary>
        public IEnumerable<PrescriptionMedicine> GetMedicinesOffline(Models.SyncTime syncTime)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = @"SELECT anQId, acMedicineName, acIssuingOrder, acLabel, acPrescription, 
                                            abIsActive, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tVT_PrescriptionMedicines 
                                     WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                    // The SyncTime properties bind to @timeFromSync and @timeToSync directly, and
                    // both bounds are inclusive, so medicines changed exactly at a boundary can
                    // appear in two consecutive syncs.
                    var result = connection.Query<PrescriptionMedicine>(sql, syncTime).ToList();
                    success = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "GetMedicinesOffline", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Insert prescription medicine
        /// </summary>
        public bool InsertMedicine(PrescriptionMedicine medicine)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    // The name is not checked for duplicates before inserting. This matters
                    // because UpdateMedicine and DeleteMedicine select rows by name and so act on
                    // every row sharing it.
                    string sql = @"INSERT INTO tVT_PrescriptionMedicines 
                                     (acMedicineName, acIssuingOrder, acLabel, acPrescription, abIsActive,
                                      adTimeIns, anUserIns, adTimeChg, anUserChg)
                                     VALUES 
                                     (@acMedicineName, @acIssuingOrder, @acLabel, @acPrescription, @abIsActive,
                                      GETDATE(), @anUserIns, GETDATE(), @anUserChg)";

                    // True when the insert affected at least one row; a database error goes to the
                    // catch and is rethrown.
                    success = connection.Execute(sql, medicine) > 0;
                    return success;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "InsertMedicine", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Update prescription medicine
        /// </summary>
        public bool UpdateMedicine(PrescriptionMedicine medicine)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    // acMedicineName is the match key, so this update cannot rename a medicine.
                    // Every row with that name is changed, and Execute > 0 counts all of them.
                    string sql = @"UPDATE tVT_PrescriptionMedicines 
                                     SET acIssuingOrder = @acIssuingOrder, acLabel = @acLabel, 
                                         acPrescription = @acPrescription, abIsActive = @abIsActive,
                                         adTimeChg = GETDATE(), anUserChg = @anUserChg
                                     WHERE acMedicineName = @acMedicineName";

                    // Returns false when no medicine has this name, since zero affected rows
                    // yields false.
                    success = connection.Execute(sql, medicine) > 0;
                    return success;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "UpdateMedicine", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }

        /// <summary>
        /// Delete prescription medicine
        /// </summary>
        public bool DeleteMedicine(string medicineName)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errmsg = null;
                bool success = false;
                try
                {
                    string sql = "DELETE FROM tVT_PrescriptionMedicines WHERE acMedicineName = @medicineName";
                    // Removes every row with this exact name and returns true if at least one was
                    // removed; an unknown name gives false.
                    success = connection.Execute(sql, new { medicineName }) > 0;
                    return success;
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                    success = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection, "DeleteMedicine", stopwatch.ElapsedMilliseconds, errmsg, success);
                }
            }
        }
    }
}
