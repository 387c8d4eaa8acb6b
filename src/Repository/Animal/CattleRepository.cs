/*
 * Saves and reads cattle records that are split over a base animal row and a row in
 * tVT_AnimalsCattle. InsertUpdateCattle picks insert or update from anQId, writes the base animal
 * through the inherited AnimalRepository helpers and then the cattle row, all on one connection
 * and one transaction. GetAllCattle returns cattle rows for a sync window or, when no start time
 * is given, all active ones up to the end time.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Animals;
using Dapper;


namespace VetWebApi.Repository.Animal
{
    public class CattleRepository : AnimalRepository
    {
        public CattleRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Returns true only after the commit. A failing statement throws instead, and disposing
        /// the uncommitted transaction rolls back both the animal write and the cattle write.
        /// </summary>
        public bool InsertUpdateCattle(AnimalCattle animalCattle)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                using (SqlTransaction tran = cnn.BeginTransaction())
                {
                    // A null or negative anQId marks an animal that is not stored yet, so -1 takes
                    // the insert path and 5 takes the update path.
                    if (animalCattle.animal.anQId == null || animalCattle.animal.anQId < 0)
                    {
                        InsertAnimal(animalCattle.animal, cnn, tran);

                        var insertQuery = @"insert into tVT_AnimalsCattle
										([acId]
										,[acCattleIsBullMother]          
									  )
									  VALUES
										   (@acId
										   ,@acCattleIsBullMother)";

                        cnn.Execute(insertQuery, animalCattle.cattle, tran);
                    }
                    else
                    {
                        UpdateAnimal(animalCattle.animal, cnn, tran);

                        // This is an upsert, so an existing animal that has no cattle row yet gets
                        // one inserted rather than a no-op update.
                        var insertQuery = @"
                            IF EXISTS(select acId from tVT_AnimalsCattle where acId=@acId)
                               UPDATE tVT_AnimalsCattle
                                 SET [acId] = @acId
                                    ,[acCattleIsBullMother] = @acCattleIsBullMother
                                WHERE acId=@acId
                            ELSE
                                INSERT INTO tVT_AnimalsCattle
		                            ([acId]
                                    ,[acCattleIsBullMother])          
                                VALUES
                                    (@acId
                                    ,@acCattleIsBullMother)
                            ";

                        cnn.Execute(insertQuery, animalCattle.cattle, tran);
                    }
                    tran.Commit();

                    return true;
                }
            }
        }

        internal IEnumerable<Cattle> GetAllCattle(SyncTime syncTime)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                string getQuery = @"select D.* from tVT_AnimalsCattle D
                                    where  D.adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                // When timeFromSync is null or empty by IEnumerableIsNullOrEmpty, the query
                // becomes a full load of rows changed at or before timeToSync whose animal has
                // acStatus '1'.
                if (syncTime.timeFromSync.IEnumerableIsNullOrEmpty())
                {
                    getQuery = @"select D.* from tVT_AnimalsCattle D
                                    inner join  tVT_Animals A on D.acId=A.acId
                                    where A.acStatus='1' and D.adTimeChg <= @timeToSync";
                }



                // Dapper binds @timeFromSync and @timeToSync from the properties of syncTime and
                // buffers the rows by default, so the result can still be used after the
                // connection closes.
                var allCattle = cnn.Query<Cattle>(getQuery, syncTime);
                return allCattle;
            }
        }

    }
}
