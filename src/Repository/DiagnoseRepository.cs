/*
 * Loads diagnosis rows changed between the SyncTime bounds and logs the duration and result of
 * each call through DbLogger. Errors are logged in the finally block and then rethrown to the
 * caller.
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
    public class DiagnoseRepository : BaseRepository
    {
        public DiagnoseRepository(string sqlconnection) : base(sqlconnection)
        {

        }

        /// <summary>
        /// The Obsolete attribute makes every call site raise a compiler warning, but the method
        /// still works.
        /// </summary>
        [Obsolete]
        public IEnumerable<Diagnose> GetAllDiagnoseOffline(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var sw = Stopwatch.StartNew();
                string error = null; bool isSuccess = false;
                try
                {
                    const string query = @"SELECT anQId, anId, acNote, acName 
                             FROM tvt_diagnosis 
                             WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                    // Dapper binds the SyncTime properties by name. ToList reads all rows before
                    // the connection is disposed.
                    var result = conn.Query<Diagnose>(query, syncTime).ToList();
                    isSuccess = true;
                    return result;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    isSuccess = false;
                    throw;
                }
                finally
                {
                    sw.Stop();
                    // The log write uses the same connection, so it happens before disposal, and
                    // it runs for both the success path and the failure path.
                    DbLogger.LogToDb(conn, "GetAllDiagnoseOffline", sw.ElapsedMilliseconds, error, isSuccess);
                }
            }
        }
    }

}
