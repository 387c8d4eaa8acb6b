/*
 * Returns clinical examination notes, with their audit and active columns, that changed inside the
 * SyncTime window. Each call is timed and its outcome is logged to the database through DbLogger.
 * Any exception is rethrown after it has been logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using VetWebApi.Models;
using System.Data.SqlClient;
using VetWebApi.Helpers;
using System.Diagnostics;

namespace VetWebApi.Repository
{
    public class ClinicalExaminationNotesRepository : BaseRepository
    {
        public ClinicalExaminationNotesRepository(string sqlconnection) : base(sqlconnection)
        {

        }

        public IEnumerable<ClinicalExaminationNote> GetAllClinicalExaminationNotesOffline(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var sw = Stopwatch.StartNew();
                string error = null;
                bool isSuccess = false;

                try
                {
                    // Both window bounds are inclusive, and the parameters are bound by name from
                    // the SyncTime object.
                    const string query = @"SELECT anQId, anID, acName, acNote, abIsActive,
                             adTimeIns, anUserIns, adTimeChg, anUserChg
                             FROM tVT_ClinicalExaminationNotes
                             WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                    // ToList reads every row while the connection is still open, so the caller
                    // gets a full list and not a lazy reader.
                    var result = conn.Query<ClinicalExaminationNote>(query, syncTime).ToList();
                    isSuccess = true;
                    return result;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    isSuccess = false;
                    // A bare throw keeps the original stack trace, while the finally block still
                    // records the message and the elapsed time.
                    throw;
                }
                finally
                {
                    sw.Stop();
                    // The method name is passed as a fixed string, so renaming the method does not
                    // change how the log rows are labelled.
                    DbLogger.LogToDb(conn, "GetAllClinicalExaminationNotesOffline", sw.ElapsedMilliseconds, error, isSuccess);
                }
            }
        }

    }
}
