/*
 * Saves and reads cat data. InsertUpdateCat writes the shared animal row through the inherited
 * InsertAnimal or UpdateAnimal, then the cat row in tVT_AnimalsCats, all within one transaction on
 * one connection. GetAllCats returns cat rows for a sync window and falls back to a full load of
 * active animals when no start time is given.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using VetWebApi.Models.Animals;
using VetWebApi.Models;
using VetWebApi.Repository;
using VetWebApi.Attributes;

namespace VetWebApi.Repository.Animal
{
    public class CatRepository : AnimalRepository
    {
        public CatRepository(string sqlConnection) : base(sqlConnection)
        {
            
        }

        /// <summary>
        /// Chooses insert or update from anQId and then commits. A failing statement throws before
        /// Commit, so disposing the transaction rolls back both the animal write and the cat write.
        /// The method never returns false.
        /// </summary>
        public bool InsertUpdateCat(AnimalCat animalCat)
        {
            using (var conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {

                    // A missing or negative anQId means a new animal. For example, -3 inserts;
                    // null fails the < 0 test (the lifted comparison is false) but hits !HasValue
                    // and inserts; 0 or 7 updates.
                    if (animalCat.animal.anQId < 0 || !animalCat.animal.anQId.HasValue)
                    {

                        // The helper receives conn and trans, so the animal write joins the same
                        // transaction as the cat write.
                        InsertAnimal(animalCat.animal, conn, trans);


                        var insCat = @"INSERT INTO tVT_AnimalsCats 
		                                ([acId]
                                        ,[anCatWeight]
                                        ,[acCatPassportNum]
                                      )
                                  VALUES
                                       (@acId
                                       ,@anCatWeight
                                       ,@acCatPassportNum)";

                        // Dapper fills @acId, @anCatWeight and @acCatPassportNum from the
                        // same-named properties of animalCat.cat, not from the animal object.
                        conn.Execute(insCat, animalCat.cat, trans);


                    }
                    else
                    {
                        // An existing animal may have no cat row yet, so the statement updates it
                        // when present and inserts it otherwise.
                        UpdateAnimal(animalCat.animal, conn, trans);
                        var updCat = @"
                            IF EXISTS(select acId from tVT_AnimalsCats where acId=@acId)
                               UPDATE tVT_AnimalsCats
                                 SET [acId] = @acId
                                    ,[anCatWeight] = @anCatWeight
                                    ,[acCatPassportNum] = @acCatPassportNum
                                WHERE acId=@acId
                            ELSE
                                INSERT INTO tVT_AnimalsCats
                                    ([acId]
                                    ,[anCatWeight]
                                    ,[acCatPassportNum])
                                VALUES
                                    (@acId
                                    ,@anCatWeight
                                    ,@acCatPassportNum)";

                        conn.Execute(updCat, animalCat.cat, trans);

                    }

                    trans.Commit();

                }
            }
            return true;
        }

        internal IEnumerable<Cat> GetAllCats(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                // BETWEEN includes both bounds, so a row changed exactly at timeFromSync or at
                // timeToSync is returned. This query has no status filter.
                var query = @"select C.acId, C.anCatWeight, C.acCatPassportNum, C.anQId from tVT_AnimalsCats C
                                inner join tVT_Animals A on C.acId=A.acId
                                where C.adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                // With no start time, the query takes every cat whose animal has status '1' and
                // was changed at or before timeToSync.
                if (syncTime.timeFromSync.IEnumerableIsNullOrEmpty())
                {
                    query = @"select C.acId, C.anCatWeight, C.acCatPassportNum, C.anQId from tVT_AnimalsCats C
                                inner join tVT_Animals A on C.acId=A.acId
                                where A.acStatus='1' and C.adTimeChg <= @timeToSync";
                }
                // Dapper buffers by default, so the rows are read before the connection is
                // disposed.
                return conn.Query<Cat>(query, syncTime);
            }
        }
    }
}
