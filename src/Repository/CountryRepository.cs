/*
 * Reads country data from tHE_SetCountry, opening a fresh connection per call. The two
 * single-value lookups return the first matching column value, or null when no row matches, and do
 * not log. The full list read is timed, and its outcome, success or failure, is written through
 * DbLogger on the same connection before that connection is closed.
 */
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using VetWebApi.Models;
using System.Collections.Generic;
using System.Diagnostics;
using System;

namespace VetWebApi.Repository
{
    public class CountryRepository : BaseRepository
    {
        public CountryRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        public string GetCurrencyByCountry(string acCountry)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                return connection.Query<string>("select acCurrency from tHE_SetCountry where acCountry = @p_acCountry", new { p_acCountry = acCountry }).FirstOrDefault();
            }
        }

        public string GetCountryByQId(int anQId)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                return connection.Query<string>("select acCountry from tHE_SetCountry where anQId = @anQId", new { anQId = anQId }).FirstOrDefault();
            }
        }

        public IEnumerable<Country> GetAllCountries(SyncTime syncTime)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                bool isSuccess = false;

                try
                {
                    string sql = @"SELECT *
                             FROM tHE_SetCountry";
                    // ToList buffers every row here, so the timing covers the whole read and the
                    // connection is still open when the finally block logs.
                    List<Country> result = connection.Query<Country>(sql, syncTime).ToList();
                    isSuccess = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    isSuccess = false;
                    // A bare throw keeps the original stack trace, and the finally block still
                    // logs the captured message first.
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection,
                        "GetAllCountries",
                        stopwatch.ElapsedMilliseconds,
                        errorMessage,
                        isSuccess);
                }
            }
        }
    }
}
