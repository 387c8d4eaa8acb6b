/*
 * Reads owner GMID rows changed inside a sync window and inserts new ones. Each method opens and
 * disposes its own connection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using VetWebApi.Models;
using System.Data.SqlClient;
using VetWebApi.Models.PeopleAndSubject;

namespace VetWebApi.Repository
{
    public class OwnerGmidRepository:BaseRepository
    {
        public OwnerGmidRepository(string sqlConnection) : base(sqlConnection) { }

        /// <summary>
        /// The result is returned after the connection is disposed. This works because Dapper
        /// buffers rows by default.
        /// </summary>
        public IEnumerable<OwnerGmid> GetAllOwnersGmidOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // SELECT * maps every column onto OwnerGmid. Dapper ignores any column that has no
                // matching property.
                string query = @"select * from tVT_AnimalOwnerGmid
                                WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                var OwnerGmids = conn.Query<OwnerGmid>(query, new { timeFromSync = syncTime.timeFromSync, timeToSync = syncTime.timeToSync });

                return OwnerGmids;
            }
        }

        /// <summary>
        /// Returns true when the insert affects at least one row. SQL errors are not caught and
        /// reach the caller.
        /// </summary>
        internal bool InsertOwnerGmid(OwnerGmid gmid)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // A null acPost becomes an empty string before the insert. This change is made on
                // the caller's own object, so the caller still sees it after the call returns.
                if (gmid.acPost==null)
                {
                    gmid.acPost = "";
                }
                // Every @ name must match an OwnerGmid property for Dapper to bind it.
                string query = @"INSERT INTO [dbo].[tVT_AnimalOwnerGmid]
                                                            ([acSubject]
                                                            ,[acGmid]
                                                            ,[acAddress]
                                                            ,[acPost]
                                                            ,[acContact]
                                                            ,[acActive]
                                                            ,[acNote])
                                                    VALUES
                                                            (@acSubject,
                                                            @acGmid,
                                                            @acAddress, 
                                                            @acPost, 
                                                            @acContact, 
                                                            @acActive, 
                                                            @acNote)";
                // Execute returns the number of affected rows, so a normal single-row insert gives
                // 1 and the method returns true.
                if (conn.Execute(query, gmid) > 0)
                {
                    return true;
                }
            }

            // This line is reached only when Execute reports zero affected rows.
            return false;
        }

    }
}
