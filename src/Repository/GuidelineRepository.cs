/*
 * Returns guideline rows whose change time lies inside a sync window. It has no timing or database
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dapper;
using VetWebApi.Models;
using System.Data.SqlClient;
namespace VetWebApi.Repository
{
    public class GuidelineRepository : BaseRepository
    {
        public GuidelineRepository(string sqlconnection): base(sqlconnection)
        {
        }
        [Obsolete]
        public IEnumerable<Guideline> GetAllGuidelinesOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                  string query = @"SELECT anQId, anID, acName, acNote FROM tVT_Guidelines where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                  // The anonymous object copies only the two bounds. Any exception reaches the
                  // caller without being logged.
                  return conn.Query<Guideline>(query, new {timeFromSync = syncTime.timeFromSync, timeToSync = syncTime.timeToSync}).ToList();
            }
        }

    }
}
