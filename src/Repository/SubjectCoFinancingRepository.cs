/*
 * Provides create, read, update and delete access to dbo.tvT_SubjectCoFinancing, each call on its
 * own connection. Only GetAll is timed and logged through DbLogger, whether it succeeds or throws;
 * the other methods pass exceptions straight to the caller. Insert and Update take their SQL
 * parameters from SubjectCoFinancing properties by name, so each @name must match a property on
 * that type.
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
    public class SubjectCoFinancingRepository : BaseRepository
    {
        public SubjectCoFinancingRepository(string sqlConnection) : base(sqlConnection) { }

        public IEnumerable<SubjectCoFinancing> GetAll(SyncTime syncTime = null)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                string errorMessage = null;
                bool isSuccess = false;

                try
                {
                    string sql = @"SELECT * FROM dbo.tvT_SubjectCoFinancing";
                    // The query is SELECT *, so every column whose name matches a property of
                    // SubjectCoFinancing is filled.
                    List<SubjectCoFinancing> result = connection.Query<SubjectCoFinancing>(sql).ToList();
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
                        "GetAll_SubjectCoFinancing",
                        stopwatch.ElapsedMilliseconds,
                        errorMessage,
                        isSuccess);
                }
            }
        }

        /// <summary>
        /// Returns null when no row has this anQId.
        /// </summary>
        public SubjectCoFinancing GetById(int anQId)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                string sql = @"SELECT * FROM dbo.tvT_SubjectCoFinancing WHERE anQId = @anQId";
                return connection.Query<SubjectCoFinancing>(sql, new { anQId = anQId }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when no row has this anSubjectQId.
        /// </summary>
        public IEnumerable<SubjectCoFinancing> GetBySubjectQId(int anSubjectQId)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                string sql = @"SELECT * FROM dbo.tvT_SubjectCoFinancing WHERE anSubjectQId = @anSubjectQId";
                return connection.Query<SubjectCoFinancing>(sql, new { anSubjectQId = anSubjectQId }).ToList();
            }
        }

        /// <summary>
        /// Filters on anIdentQId in the same way as GetBySubjectQId, and likewise never returns
        /// null.
        /// </summary>
        public IEnumerable<SubjectCoFinancing> GetByIdentQId(int anIdentQId)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                string sql = @"SELECT * FROM dbo.tvT_SubjectCoFinancing WHERE anIdentQId = @anIdentQId";
                return connection.Query<SubjectCoFinancing>(sql, new { anIdentQId = anIdentQId }).ToList();
            }
        }

        /// <summary>
        /// Every column value, including adTimeIns, adTimeChg and the user ids, comes from the
        /// passed object, and nothing is stamped by the server. The same instance is returned with
        /// anQId set to the new identity.
        /// </summary>
        public SubjectCoFinancing Insert(SubjectCoFinancing subjectCoFinancing)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                string sql = @"INSERT INTO dbo.tvT_SubjectCoFinancing 
                    (anSubjectQId, anIdentQId, anPercent, anValue, adValidFrom, adValidTo, abActive, adTimeIns, anUserIns, adTimeChg, anUserChg, acName)
                    VALUES 
                    (@anSubjectQId, @anIdentQId, @anPercent, @anValue, @adValidFrom, @adValidTo, @abActive, @adTimeIns, @anUserIns, @adTimeChg, @anUserChg, @acName);
                    SELECT CAST(SCOPE_IDENTITY() as int)";
                // Dapper binds each @name from the object's property of that name. Single expects
                // the one id row produced by the trailing SELECT CAST(SCOPE_IDENTITY() as int).
                int id = connection.Query<int>(sql, subjectCoFinancing).Single();
                subjectCoFinancing.anQId = id;
                return subjectCoFinancing;
            }
        }

        /// <summary>
        /// Overwrites every listed column for the row matching the object's anQId and leaves
        /// adTimeIns and anUserIns as stored. Returns false when no row matches.
        /// </summary>
        public bool Update(SubjectCoFinancing subjectCoFinancing)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                string sql = @"UPDATE dbo.tvT_SubjectCoFinancing 
                    SET anSubjectQId = @anSubjectQId,
                        anIdentQId = @anIdentQId,
                        anPercent = @anPercent,
                        anValue = @anValue,
                        adValidFrom = @adValidFrom,
                        adValidTo = @adValidTo,
                        abActive = @abActive,
                        adTimeChg = @adTimeChg,
                        anUserChg = @anUserChg,
                        acName = @acName
                    WHERE anQId = @anQId";
                return connection.Execute(sql, subjectCoFinancing) > 0;
            }
        }

        /// <summary>
        /// Returns true only if a row with this anQId was removed.
        /// </summary>
        public bool Delete(int anQId)
        {
            using (SqlConnection connection = base.GetOpenConnection())
            {
                string sql = @"DELETE FROM dbo.tvT_SubjectCoFinancing WHERE anQId = @anQId";
                return connection.Execute(sql, new { anQId = anQId }) > 0;
            }
        }
    }
}
