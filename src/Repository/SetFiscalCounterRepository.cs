/*
 * Reads and writes fiscal counter rows in tPA_SetFiscalCounter, opening a new connection per call.
 * Lookups by anQId, anUserIns or anYear return the first matching row or null, and they are not
 * logged. GetAll, Insert and UpdateType share a timing pattern: a stopwatch, a success flag and a
 * captured error message go to DbLogger in a finally block on the open connection. Both successful
 * and failed calls are therefore recorded before any exception reaches the caller. Insert and
 * UpdateType take the insert or change time from the server clock.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using VetWebApi.Models;
using System;
using System.Diagnostics;

namespace VetWebApi.Repository
{
    public class SetFiscalCounterRepository : BaseRepository
    {
        public SetFiscalCounterRepository(string sqlConnection) : base(sqlConnection) { }

        public IEnumerable<SetFiscalCounter> GetAll()
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                bool isSuccess = false;

                try
                {
                    string sql = @"SELECT anQId, anYear, anType, anStartFrom, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tPA_SetFiscalCounter";
                    List<SetFiscalCounter> result = connection.Query<SetFiscalCounter>(sql).ToList();
                    isSuccess = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    isSuccess = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection,
                        "GetAllSetFiscalCounter",
                        stopwatch.ElapsedMilliseconds,
                        errorMessage,
                        isSuccess);
                }
            }
        }

        public SetFiscalCounter GetByQId(int anQId)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                return connection.Query<SetFiscalCounter>(@"SELECT anQId, anYear, anType, anStartFrom, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tPA_SetFiscalCounter 
                                     WHERE anQId = @anQId", new { anQId = anQId }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Several rows can share an anUserIns, and with no ORDER BY the row FirstOrDefault returns
        /// depends on the order in which the server yields them.
        /// </summary>
        public SetFiscalCounter GetByAnUserIns(int anUserIns)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                return connection.Query<SetFiscalCounter>(@"SELECT anQId, anYear, anType, anStartFrom, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tPA_SetFiscalCounter 
                                     WHERE anUserIns= @anUserIns", new { anUserIns = anUserIns }).FirstOrDefault();
            }
        }

        /// <summary>
        /// The same holds here if more than one counter exists for a year.
        /// </summary>
        public SetFiscalCounter GetByYear(int anYear)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                return connection.Query<SetFiscalCounter>(@"SELECT anQId, anYear, anType, anStartFrom, adTimeIns, anUserIns, adTimeChg, anUserChg
                                     FROM tPA_SetFiscalCounter 
                                     WHERE anYear = @anYear", new { anYear = anYear }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Inserts a counter and returns its new identity. The input's anQId, adTimeChg and
        /// anUserChg are not written, and the input object is not updated with the new id.
        /// </summary>
        public int Insert(SetFiscalCounter fiscalCounter, int anUserIns)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                bool isSuccess = false;

                try
                {
                    // SCOPE_IDENTITY returns the identity created by this INSERT in the same
                    // scope, so triggers that insert elsewhere don't affect it. The cast turns its
                    // decimal result into the int the query reads.
                    string sql = @"INSERT INTO tPA_SetFiscalCounter (anYear, anType, anStartFrom, adTimeIns, anUserIns)
                                   VALUES (@anYear, @anType, @anStartFrom, GETDATE(), @anUserIns);
                                   SELECT CAST(SCOPE_IDENTITY() as int)";
                    int result = connection.Query<int>(sql, new
                    {
                        fiscalCounter.anYear,
                        fiscalCounter.anType,
                        fiscalCounter.anStartFrom,
                        anUserIns
                    }).Single();
                    isSuccess = true;
                    return result;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    isSuccess = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    // The log call reuses the connection opened for the statement, so it runs
                    // before the using block disposes it.
                    DbLogger.LogToDb(connection,
                        "InsertSetFiscalCounter",
                        stopwatch.ElapsedMilliseconds,
                        errorMessage,
                        isSuccess);
                }
            }
        }

        /// <summary>
        /// Changes only anType plus the change stamp, and returns false when no row has the given
        /// anQId.
        /// </summary>
        public bool UpdateType(int anQId, int anType, int anUserChg)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                bool isSuccess = false;

                try
                {
                    string sql = @"UPDATE tPA_SetFiscalCounter 
                                   SET anType = @anType, 
                                       adTimeChg = GETDATE(), 
                                       anUserChg = @anUserChg
                                   WHERE anQId = @anQId";
                    // isSuccess doubles as the return value. A missing row is therefore logged as
                    // unsuccessful with a null error message, while a thrown failure carries the
                    // exception text.
                    isSuccess = connection.Execute(sql, new { anQId = anQId, anType = anType, anUserChg = anUserChg }) > 0;
                    return isSuccess;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    isSuccess = false;
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection,
                        "UpdateSetFiscalCounterType",
                        stopwatch.ElapsedMilliseconds,
                        errorMessage,
                        isSuccess);
                }
            }
        }
    }
}
