/*
 * Reads rows of the tVT_TreatmentAnimalParasitExam table whose change time lies in a sync window
 * and maps each row to ParasitologicalExamination with Dapper, over a connection that the base
 * class opens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using VetWebApi.Models;
using VetWebApi.Models.Treatment;
using VetWebApi.Repository;
using System.Data.SqlClient;
using Dapper;


namespace VetWebApi.Repository.Invoice
{
    public class ParasitologicalExaminationRepository : BaseRepository
    {
        public ParasitologicalExaminationRepository(string sqlConnection)
            : base(sqlConnection)
        {
        }


           public IEnumerable<ParasitologicalExamination> GetAllParasitologicalExaminationOffline(SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // BETWEEN includes both ends, so a row changed exactly at timeToSync also matches
                // a later window that starts at that same time.
                string sQuery = @"select * from tVT_TreatmentAnimalParasitExam tape
                                  where tape.adTimeChg BETWEEN @timeFromSync AND @timeToSync";

           
                // Dapper maps columns to properties by name. ToList fills the list before the
                // using block disposes the connection.
                return conn.Query<ParasitologicalExamination>(sQuery, new
                {
                    timeFromSync = syncTime.timeFromSync,
                    timeToSync = syncTime.timeToSync
                }).ToList();
            }
        }


    }
}
