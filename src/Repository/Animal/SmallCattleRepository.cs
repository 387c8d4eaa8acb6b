/*
 * Saves and reads small-cattle records, each made of a base animal row and a
 * tVT_AnimalsSmallCattle row holding location and weight. InsertUpdateSmallCattle writes both rows
 * on one connection inside one transaction, choosing insert or upsert from anQId and using the
 * inherited AnimalRepository helpers for the base row. GetAllSmallCattle returns joined detail
 * rows for a sync window or, without a start time, all active ones changed up to the end time.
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
    public class SmallCattleRepository : AnimalRepository
    {
        public SmallCattleRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Returns true only once both writes are committed. An exception from any statement leaves
        /// the transaction uncommitted, and its disposal rolls back the animal write and the detail
        /// write together.
        /// </summary>
        public bool InsertUpdateSmallCattle(AnimalSmallCattle animalSmallCattle)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                using (SqlTransaction tran = cnn.BeginTransaction())
                {
                    // A null anQId or one below zero means a new animal, so InsertAnimal runs
                    // first and then the small cattle row is inserted.
                    if (animalSmallCattle.animal.anQId == null || animalSmallCattle.animal.anQId < 0)
                    {
                        InsertAnimal(animalSmallCattle.animal, cnn, tran);

                        var insertQuery = @"insert into tVT_AnimalsSmallCattle
										([acId]
										,[acSmallCattleLocation]          
										,[anSmallCattleWeight]          
									  )
									  VALUES
										   (@acId
										   ,@acSmallCattleLocation
										   ,@anSmallCattleWeight)";

                        cnn.Execute(insertQuery, animalSmallCattle.smallCattle, tran);
                    }
                    else
                    {
                        UpdateAnimal(animalSmallCattle.animal, cnn, tran);

                        // This upsert on acId updates the existing small cattle row or inserts one
                        // if the animal never had it.
                        var insertQuery = @"
                            IF EXISTS(select acId from tVT_AnimalsSmallCattle where acId=@acId)
                               UPDATE tVT_AnimalsSmallCattle
                                 SET [acId] = @acId
                                    ,[acSmallCattleLocation] = @acSmallCattleLocation
                                    ,[anSmallCattleWeight] = @anSmallCattleWeight
                                WHERE acId=@acId
                            ELSE
                                INSERT INTO tVT_AnimalsSmallCattle
		                            ([acId]
                                    ,[acSmallCattleLocation]         
                                    ,[anSmallCattleWeight])          
                                VALUES
                                    (@acId
                                    ,@acSmallCattleLocation
                                    ,@anSmallCattleWeight)
                            ";

                        cnn.Execute(insertQuery, animalSmallCattle.smallCattle, tran);
                    }
                    tran.Commit();

                    return true;
                }
            }
        }

        internal IEnumerable<SmallCattle> GetAllSmallCattle(SyncTime syncTime)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                string getQuery = @"select D.* from tVT_AnimalsSmallCattle D
                                    inner join  tVT_Animals A on D.acId=A.acId
                                    where  D.adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                // When timeFromSync is null or empty, the time window is replaced by a full load
                // of rows whose animal has acStatus '1'.
                if (syncTime.timeFromSync.IEnumerableIsNullOrEmpty())
                {
                    getQuery = @"select D.* from tVT_AnimalsSmallCattle D
                                    inner join  tVT_Animals A on D.acId=A.acId
                                    where A.acStatus='1' and D.adTimeChg <= @timeToSync";
                }



                // Dapper fills @timeFromSync and @timeToSync from syncTime and buffers the results
                // by default, which keeps them readable after the connection closes.
                var allSmallCattle = cnn.Query<SmallCattle>(getQuery, syncTime);
                return allSmallCattle;
            }
        }

    }
}
