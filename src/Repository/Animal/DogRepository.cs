/*
 * Saves and reads dog data in tVT_AnimalsDogs alongside the shared tVT_Animals rows.
 * InsertUpdateDog writes the animal through the inherited InsertAnimal or UpdateAnimal, then the
 * dog row, in one transaction on one connection. Two sync readers return dog rows changed within a
 * window, and only GetAllDogs falls back to a full load when no start time is set. GetDogDetail
 * joins one animal to its optional dog row and normalises a few dog columns.
 */
using Dapper;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using VetWebApi.Models;
using VetWebApi.Models.Animals;
using System.Threading.Tasks;
using VetWebApi.Attributes;

namespace VetWebApi.Repository.Animal
{
    public class DogRepository : AnimalRepository
    {

        /// <summary>
        /// Only forwards the connection string to the base class. The connection and animal helpers
        /// used below are inherited.
        /// </summary>
        public DogRepository(string sqlConnection) : base(sqlConnection)
        {

        }


        /// <summary>
        /// Returns true only after Commit. Any exception from the animal or dog statement leaves
        /// the transaction uncommitted, and disposing it rolls the whole save back, so the method
        /// never returns false.
        /// </summary>
        public bool InsertUpdateDog(AnimalDog animalDog)
        {

            using (var conn = GetOpenConnection())
            {
                // The transaction is begun on this same connection, which must already be open
                // when GetOpenConnection returns it.
                using (var trans = conn.BeginTransaction())
                {
                    // A missing or negative anQId selects the insert path. Null makes the < 0 test
                    // false but !HasValue true, -1 makes it true, and 0 or any positive id goes to
                    // update.
                    if (animalDog.animal.anQId < 0 || !animalDog.animal.anQId.HasValue)
                    {
                        // The animal row is written before the dog row. Both go through conn and
                        // trans, so neither persists without the other.
                        InsertAnimal(animalDog.animal, conn, trans);
                        // Eighteen columns, each filled by Dapper from the animalDog.dog property
                        // with the matching name. acId here comes from the dog object, not the
                        // animal object.
                        var insDog = @"insert into tVT_AnimalsDogs
		                         ([acId]
                                 ,[anDogWeight]
                                 ,[acDogPassportNum]
                                 ,[acDogNumberId]
                                 ,[acDogColour]
                                 ,[acDogSpecSigns]
                                 ,[adDogSubscribe]
                                 ,[adDogUnsubscribe]
                                 ,[acDogPedigreeNum]
                                 ,[acDogTattooNum]
                                 ,[acDogHairLenId]
                                 ,[acDogUnSubscribeId]
                                 ,[adDogPassIssueDate]
                                 ,[acDogSuppDocComplete]
                                 ,[acDogSuppDoc]
                                 ,[acDogSizeId]
                                 ,[acDogSource]
                                 ,[acDogSourceMotherId]
                                  )
                                VALUES
                                     (@acId 
                                     ,@anDogWeight
                                     ,@acDogPassportNum
                                     ,@acDogNumberId
                                     ,@acDogColour
                                     ,@acDogSpecSigns
                                     ,@adDogSubscribe
                                     ,@adDogUnsubscribe
                                     ,@acDogPedigreeNum
                                     ,@acDogTattooNum
                                     ,@acDogHairLenId
                                     ,@acDogUnSubscribeId
                                     ,@adDogPassIssueDate
                                     ,@acDogSuppDocComplete
                                     ,@acDogSuppDoc
                                     ,@acDogSizeId
                                     ,@acDogSource
                                     ,@acDogSourceMotherId
                                     )";

                        conn.Execute(insDog, animalDog.dog, trans);

                    }
                    else
                    {
                        // An existing animal may still lack a dog row. The statement below updates
                        // the row when acId exists and inserts it otherwise. acId appears only in
                        // WHERE, so the key is never rewritten, and both branches write the same
                        // seventeen non-key columns.
                        UpdateAnimal(animalDog.animal, conn, trans);
                        var insUpdDog = @"IF EXISTS(select acId from tVT_AnimalsDogs where acId=@acId)
                                    UPDATE tVT_AnimalsDogs
                                    SET [anDogWeight] = @anDogWeight
                                    ,[acDogPassportNum] = @acDogPassportNum
                                    ,[acDogNumberId] = @acDogNumberId
                                    ,[acDogColour] = @acDogColour
                                    ,[acDogSpecSigns] = @acDogSpecSigns
                                    ,[acDogPedigreeNum] = @acDogPedigreeNum
                                    ,[adDogSubscribe] = @adDogSubscribe
                                    ,[adDogUnsubscribe] = @adDogUnsubscribe
                                    ,[acDogTattooNum] = @acDogTattooNum
                                    ,[acDogUnSubscribeId] = @acDogUnSubscribeId
                                    ,[acDogHairLenId] = @acDogHairLenId
                                    ,[acDogSizeId] = @acDogSizeId
                                    ,[adDogPassIssueDate] = @adDogPassIssueDate
                                    ,[acDogSuppDocComplete] = @acDogSuppDocComplete
                                    ,[acDogSuppDoc] = @acDogSuppDoc
                                    ,[acDogSource] = @acDogSource
                                    ,[acDogSourceMotherId] = @acDogSourceMotherId
                                     WHERE acId=@acId
                                ELSE
                                    insert into tVT_AnimalsDogs
		                             ([acId]
                                     ,[anDogWeight]
                                     ,[acDogPassportNum]
                                     ,[acDogNumberId]
                                     ,[acDogColour]
                                     ,[acDogSpecSigns]
                                     ,[adDogSubscribe]
                                     ,[adDogUnsubscribe]
                                     ,[acDogPedigreeNum]
                                     ,[acDogTattooNum]
                                     ,[acDogHairLenId]
                                     ,[acDogUnSubscribeId]
                                     ,[adDogPassIssueDate]
                                     ,[acDogSuppDocComplete]
                                     ,[acDogSuppDoc]
                                     ,[acDogSizeId]
                                     ,[acDogSource]
                                     ,[acDogSourceMotherId]
                                      )
                                    VALUES
                                         (@acId 
                                         ,@anDogWeight
                                         ,@acDogPassportNum
                                         ,@acDogNumberId
                                         ,@acDogColour
                                         ,@acDogSpecSigns
                                         ,@adDogSubscribe
                                         ,@adDogUnsubscribe
                                         ,@acDogPedigreeNum
                                         ,@acDogTattooNum
                                         ,@acDogHairLenId
                                         ,@acDogUnSubscribeId
                                         ,@adDogPassIssueDate
                                         ,@acDogSuppDocComplete
                                         ,@acDogSuppDoc
                                         ,@acDogSizeId
                                         ,@acDogSource
                                         ,@acDogSourceMotherId
                                )";

                        // Runs on the same transaction as UpdateAnimal, so an error here also
                        // undoes the animal update.
                        conn.Execute(insUpdDog, animalDog.dog, trans);

                    }

                    // Without this Commit, disposing trans at the end of the using block rolls
                    // back both writes.
                    trans.Commit();
                    return true;
                }

            }
        }

        /// <summary>
        /// Returns dog rows whose change time falls inside the sync window.
        /// </summary>
        public IEnumerable<Dog> GetAllDogsOffline(SyncTime syncTime)
        {
            // There is no fallback for a missing start time, and no join to tVT_Animals. A NULL
            // timeFromSync makes BETWEEN unknown in SQL, so no rows come back.
            using (var conn = GetOpenConnection())
            {
                var query = @"select D.* from tVT_AnimalsDogs D where D.adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                // Dapper's default buffering reads the rows before the connection is disposed.
                return conn.Query<Dog>(query, syncTime);
            }
        }
        

        public IEnumerable<Dog> GetAllDogs(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                // BETWEEN includes both bounds. This incremental query reads the dog table alone,
                // so it returns window rows whatever the animal's status, and even with no animal
                // row.
                var query = @"select D.* from tVT_AnimalsDogs D
                                    where D.adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                // When timeFromSync is null or empty, the query becomes a full load: dogs whose
                // animal has acStatus 1 and whose row changed at or before timeToSync.
                if (syncTime.timeFromSync.IEnumerableIsNullOrEmpty())
                {
                    query = @"select D.* from tVT_AnimalsDogs D
                                    inner join tVT_Animals A on D.acId=A.acId
                                    where A.acStatus=1 and D.adTimeChg <= @timeToSync";
                }
                return conn.Query<Dog>(query, syncTime);
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when no animal has this acId. Because of the
        /// left join, an animal without a dog row still yields a row.
        /// </summary>
        public async Task<Dog> GetDogDetail(string acId)
        {
            using (var conn = GetOpenConnection())
            {
                // For an animal with no dog row, anDogWeight comes back as 0 from isnull. The CASE
                // expressions turn '' into '0' but leave NULL as NULL, because NULL never equals
                // ''. A value of only spaces also counts as '' under SQL Server's padded
                // comparison. RTRIM drops trailing spaces from acDogSpecSigns.
                var query = @"select case D.acDogUnSubscribeId when '' then '0' else D.acDogUnSubscribeId end as acDogUnSubscribeId, A.acSubject, A.acNote, A.acId,acName,acSex, adBirthDate, acStatus, anTypeID, anCategoryID, anBreedID, D.acDogColour,D.acDogNumberId,isnull(D.anDogWeight,0) as anDogWeight, 
                               D.acDogPassportNum, RTRIM(D.acDogSpecSigns) as acDogSpecSigns,D.acDogSourceMotherId, D.acDogSource, D.adDogSubscribe, D.adDogUnsubscribe, D.acDogPedigreeNum, D.acDogTattooNum, D.acDogSizeId, D.acDogHairLenId, D.adDogPassIssueDate, case  D.acDogSuppDocComplete when '' then '0' else D.acDogSuppDocComplete end as  acDogSuppDocComplete, D.acDogSuppDoc
                               from tVT_Animals A
                               left join  tVT_AnimalsDogs D on D.acId=A.acId
                               where A.acId=@acId";


                // Dapper maps the combined animal and dog columns onto Dog by name, and ToList
                // reads the rows before the connection closes.
                var result = conn.Query<Dog>(query, new { acId = acId }).ToList();
                // With several matching rows, only one is returned, and since the query has no
                // ORDER BY, which row that is has no guaranteed order.
                return result.FirstOrDefault();
            }
        }


    }
}
