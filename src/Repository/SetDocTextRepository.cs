/*
 * Reads document text rows from tHE_SetDocText. GetAll materializes the whole table and logs its
 * duration and outcome as GetAllSetDocText through DbLogger, on the still-open connection.
 * GetByQId returns the row with the given anQId, or null when there is none, and does not log.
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
    public class SetDocTextRepository : BaseRepository
    {
        private const string SelectColumns = @"acStatement, adTimeIns, anUserIns, adTimeChg, anUserChg, acName, acDesc, anQId, acActive, acEDocument";

        public SetDocTextRepository(string sqlConnection) : base(sqlConnection) { }

        public IEnumerable<SetDocText> GetAll()
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                bool isSuccess = false;

                try
                {
                    string sql = @"SELECT acStatement, adTimeIns, anUserIns, adTimeChg, anUserChg, acName, acDesc, anQId, acActive, acEDocument
                                     FROM tHE_SetDocText";
                    List<SetDocText> result = connection.Query<SetDocText>(sql).ToList();
                    isSuccess = true;
                    // The list is complete before returning, so the finally block logs after the
                    // query and before the using block disposes the connection.
                    return result;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    isSuccess = false;
                    // Rethrowing hands the exception to the caller, while the finally block still
                    // records the failure with its message and isSuccess false.
                    throw;
                }
                finally
                {
                    stopwatch.Stop();
                    DbLogger.LogToDb(connection,
                        "GetAllSetDocText",
                        stopwatch.ElapsedMilliseconds,
                        errorMessage,
                        isSuccess);
                }
            }
        }

        /// <summary>
        /// Unlike GetAll, failures here reach the caller without being logged.
        /// </summary>
        public SetDocText GetByQId(int anQId)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                string sql = @"SELECT acStatement, adTimeIns, anUserIns, adTimeChg, anUserChg, acName, acDesc, anQId, acActive, acEDocument
                                FROM tHE_SetDocText
                                WHERE anQId = @anQId";
                return connection.Query<SetDocText>(sql, new { anQId = anQId }).FirstOrDefault();
            }
        }
    }
}
