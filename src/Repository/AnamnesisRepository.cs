/*
 * Reads anamnesis rows whose change time falls inside a sync window. Each call times the query
 * with a Stopwatch and writes the method name, duration, error message and success flag through
 * DbLogger, whether the query succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Dapper;
using VetWebApi.Models;
using System.Data.SqlClient;
using VetWebApi.Helpers;
using System.Diagnostics;

namespace VetWebApi.Repository
{
    public class AnamnesisRepository : BaseRepository
    {
        public AnamnesisRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        public IEnumerable<Anamnesis> GetAllAnamnesis(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var sw = Stopwatch.StartNew();
                string error = null; bool isSuccess = false;
                try
                {
                    const string query = @"SELECT anQId, anId, acNote, acName 
                             FROM tvt_anamnesis 
                             WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                    // Dapper fills @timeFromSync and @timeToSync from the SyncTime properties with
                    // the same names. BETWEEN includes both ends, so a row changed exactly on a
                    // bound matches. Dapper buffers by default, so the rows are already read
                    // before the connection closes.
                    var result = conn.Query<Anamnesis>(query, syncTime);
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
                    // The finally block runs before the using block disposes the connection, so
                    // the log write can still use it. On failure, the message is logged and then
                    // the rethrow continues.
                    DbLogger.LogToDb(conn, "GetAllAnamnesis", sw.ElapsedMilliseconds, error, isSuccess);
                }
            }
        }
    }

}
