/*
 * Saves and reads pig records, each made of a base animal row and a tVT_AnimalsPigs row holding
 * weight and location. InsertUpdatePig writes both rows in one transaction on one connection,
 * inserting or upserting depending on anQId. GetAllPigs returns pig rows joined to their animal
 * for a sync window or, when no start time is given, all active pigs changed up to the end time.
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
    public class PigRepository : AnimalRepository
    {
        public PigRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Returns true only after the commit. If any statement throws, the transaction is disposed
        /// uncommitted and all writes for this pig roll back.
        /// </summary>
        public bool InsertUpdatePig(AnimalPig animalPig)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                using (SqlTransaction tran = cnn.BeginTransaction())
                {
                    // A null or negative anQId, such as -1, selects the insert path, and any zero
                    // or positive value selects the update path.
                    if (animalPig.animal.anQId == null || animalPig.animal.anQId < 0)
                    {
                        InsertAnimal(animalPig.animal, cnn, tran);

                        var insertQuery = @"insert into tVT_AnimalsPigs
										([acId]
										,[anPigWeight]          
										,[anPigLocation]          
									  )
									  VALUES
										   (@acId
										   ,@anPigWeight
										   ,@anPigLocation)";

                        cnn.Execute(insertQuery, animalPig.pig, tran);
                    }
                    else
                    {
                        UpdateAnimal(animalPig.animal, cnn, tran);

                        // Updates the pig row for acId if it exists and inserts it otherwise, so
                        // an animal stored without pig details gets them here.
                        var insertQuery = @"
                            IF EXISTS(select acId from tVT_AnimalsPigs where acId=@acId)
                               UPDATE tVT_AnimalsPigs
                                 SET [acId] = @acId
                                    ,[anPigWeight] = @anPigWeight
                                    ,[anPigLocation] = @anPigLocation
                                WHERE acId=@acId
                            ELSE
                                INSERT INTO tVT_AnimalsPigs
		                            ([acId]
                                    ,[anPigWeight]         
                                    ,[anPigLocation])          
                                VALUES
                                    (@acId
                                    ,@anPigWeight
                                    ,@anPigLocation)
                            ";

                        cnn.Execute(insertQuery, animalPig.pig, tran);
                    }
                    tran.Commit();

                    return true;
                }
            }
        }

        internal IEnumerable<Pig> GetAllPigs(SyncTime syncTime)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                string getQuery = @"select D.* from tVT_AnimalsPigs D
                                    inner join  tVT_Animals A on D.acId=A.acId
                                    where  D.adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                // A null or empty timeFromSync switches to a full load limited to animals with
                // acStatus '1' and changes up to timeToSync.
                if (syncTime.timeFromSync.IEnumerableIsNullOrEmpty())
                {
                    getQuery = @"select D.* from tVT_AnimalsPigs D
                                    inner join  tVT_Animals A on D.acId=A.acId
                                    where A.acStatus='1' and D.adTimeChg <= @timeToSync";
                }



                // Dapper binds the @ parameters from syncTime and buffers the rows by default, so
                // returning them after the connection is disposed works.
                var allPigs = cnn.Query<Pig>(getQuery, syncTime);
                return allPigs;
            }
        }
    }
}
