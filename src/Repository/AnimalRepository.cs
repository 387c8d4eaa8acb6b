using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Animals;

namespace VetWebApi.Repository
{
    /// <summary>
    /// The base animal rows in tVT_Animals (keyed by anQId, joined to the species tables by acId),
    /// the deleted-animals log, the speciality and orientation codebooks, and the base of the six
    /// species repositories. Inside this namespace "Animal" is the namespace of those repositories,
    /// so the model is written Models.Animal.
    /// </summary>
    public class AnimalRepository : BaseRepository
    {
        public AnimalRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Animals changed inside the sync window; with no start time only active ones (acStatus '1').
        /// </summary>
        public async Task<IEnumerable<Models.Animal>> GetAllAnimalsOffline(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var query = @"select anQId, anOrientationQId, acSubject, acId, acNote, acName, acSex, acStatus, adBirthDate, anTypeID, anCategoryID, anBreedID,
                                anDataFormType, anAnimalSpeciality1, anAnimalSpeciality2, anAnimalSpeciality3, acIsGroup, acGmid, anGroupNoOfAnimals,
                                acFatherID, acFatherName, acFatherBreed, adFatherBirthDate, acFatherRepNum
                              from tVT_Animals where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                if (syncTime.timeFromSync.IEnumerableIsNullOrEmpty())
                {
                    query += " and acStatus='1'";
                }
                // A null start time reads as the empty one, which SQL Server takes as its first date.
                return await conn.QueryAsync<Models.Animal>(query, new { timeFromSync = syncTime.timeFromSync ?? "", syncTime.timeToSync });
            }
        }

        /// <summary>
        /// Animals deleted inside the sync window, as logged in tVT_AnimalsDeleted.
        /// </summary>
        public async Task<IEnumerable<Models.Animal>> GetDeletedAnimals(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var query = @"select anQId, acId, acSubject, acName from tVT_AnimalsDeleted
                              where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                return await conn.QueryAsync<Models.Animal>(query, new { syncTime.timeFromSync, syncTime.timeToSync });
            }
        }

        /// <summary>
        /// The anQId of each animal deleted inside the sync window.
        /// </summary>
        public async Task<IEnumerable<int>> GetDeletedAnimalsOffline(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var query = @"select anQId from tVT_AnimalsDeleted where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                return await conn.QueryAsync<int>(query, new { syncTime.timeFromSync, syncTime.timeToSync });
            }
        }

        public async Task<IEnumerable<AnimalSpeciality>> GetAllAnimalSpecialityOffline(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var query = @"select anQId, acSpecialityName, abIsActive from tVT_AnimalSpeciality
                              where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                return await conn.QueryAsync<AnimalSpeciality>(query, new { syncTime.timeFromSync, syncTime.timeToSync });
            }
        }

        public async Task<IEnumerable<AnimalTypeOrientation>> GetAllAnimalTypeOrientatinOffline(SyncTime syncTime)
        {
            using (var conn = GetOpenConnection())
            {
                var query = @"select anQId, anDataFormType, acOrientationKey, acOrientation, abIsActive, anUserIns, anUserChg, adTimeIns, adTimeChg
                              from tVT_AnimalTypeOrientation where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                return await conn.QueryAsync<AnimalTypeOrientation>(query, new { syncTime.timeFromSync, syncTime.timeToSync });
            }
        }

        /// <summary>
        /// A new animal id: the given prefix followed by one more than the highest number that
        /// follows it in the ids already stored (1 when there is none).
        /// </summary>
        public string GetacIdForInsert(string acId)
        {
            using (var conn = GetOpenConnection())
            {
                var taken = conn.Query<string>("select acId from tVT_Animals where acId like @prefix", new { prefix = acId + "%" });
                int number, last = 0;
                foreach (var id in taken)
                {
                    if (int.TryParse(id.Substring(acId.Length), out number) && number > last) { last = number; }
                }
                return acId + (last + 1);
            }
        }

        /// <summary>
        /// Saves an animal without a species row: a null or negative anQId inserts it, any other
        /// value updates the row with that anQId. Returns true after the commit.
        /// </summary>
        public bool InsertAnimalOther(Models.Animal animal)
        {
            using (var conn = GetOpenConnection())
            {
                using (var trans = conn.BeginTransaction())
                {
                    if (animal.anQId == null || animal.anQId < 0)
                    {
                        InsertAnimal(animal, conn, trans);
                    }
                    else
                    {
                        UpdateAnimal(animal, conn, trans);
                    }
                    trans.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts or updates (by acId = idAnimal) the animals received from the registry for the
        /// owner acSubject at the holding acGmid, all in one transaction. With onlySelected set,
        /// only animals whose acIsSelected is "T" are saved. A failure rolls everything back and
        /// returns false with the error in msg.
        /// </summary>
        public bool InsertUpdateVolosAnimal(IEnumerable<VolosAnimal> animals, string acSubject, string acGmid, out string msg, bool onlySelected)
        {
            msg = "";
            var query = @"IF EXISTS(select acId from tVT_Animals where acId=@acId)
                              UPDATE tVT_Animals
                                SET acSubject = @acSubject, acGmid = @acGmid, adBirthDate = @adBirthDate, acSex = @acSex,
                                    anTypeID = @anTypeID, anCategoryID = @anCategoryID, anDataFormType = @anDataFormType,
                                    anOrientationQId = @anOrientationQId, adTimeChg = getdate()
                              WHERE acId=@acId
                          ELSE
                              INSERT INTO tVT_Animals (acId, acSubject, acGmid, acStatus, adBirthDate, acSex, anTypeID, anCategoryID, anDataFormType, anOrientationQId)
                              VALUES (@acId, @acSubject, @acGmid, '1', @adBirthDate, @acSex, @anTypeID, @anCategoryID, @anDataFormType, @anOrientationQId)";
            try
            {
                using (var conn = GetOpenConnection())
                {
                    using (var trans = conn.BeginTransaction())
                    {
                        foreach (var a in animals.Where(x => !onlySelected || x.acIsSelected == "T"))
                        {
                            conn.Execute(query, new
                            {
                                acId = a.idAnimal,
                                acSubject,
                                acGmid,
                                adBirthDate = a.DBirth,
                                acSex = a.sex,
                                anTypeID = a.animalCategory?.anTypeID,
                                anCategoryID = a.animalCategory?.anCategoryID,
                                anDataFormType = a.animalCategory?.anDataFormType,
                                anOrientationQId = a.anOrientationQId ?? a.animalOrientation?.anQId
                            }, trans);
                        }
                        trans.Commit();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts the base animal row inside the caller's transaction; the species row that
        /// follows refers to it through acId.
        /// </summary>
        protected void InsertAnimal(Models.Animal animal, SqlConnection conn, SqlTransaction trans)
        {
            var query = @"INSERT INTO tVT_Animals
                            (acSubject, acId, acNote, acName, acSex, acStatus, adBirthDate, anTypeID, anCategoryID, anBreedID, anOrientationQId,
                             anDataFormType, anAnimalSpeciality1, anAnimalSpeciality2, anAnimalSpeciality3, acIsGroup, acGmid, anGroupNoOfAnimals,
                             acFatherID, acFatherName, acFatherBreed, adFatherBirthDate, acFatherRepNum)
                          VALUES
                            (@acSubject, @acId, @acNote, @acName, @acSex, @acStatus, @adBirthDate, @anTypeID, @anCategoryID, @anBreedID, @anOrientationQId,
                             @anDataFormType, @anAnimalSpeciality1, @anAnimalSpeciality2, @anAnimalSpeciality3, @acIsGroup, @acGmid, @anGroupNoOfAnimals,
                             @acFatherID, @acFatherName, @acFatherBreed, @adFatherBirthDate, @acFatherRepNum)";
            conn.Execute(query, animal, trans);
        }

        /// <summary>
        /// Updates the base animal row with the animal's anQId inside the caller's transaction.
        /// </summary>
        protected void UpdateAnimal(Models.Animal animal, SqlConnection conn, SqlTransaction trans)
        {
            var query = @"UPDATE tVT_Animals
                            SET acSubject = @acSubject, acId = @acId, acNote = @acNote, acName = @acName, acSex = @acSex, acStatus = @acStatus,
                                adBirthDate = @adBirthDate, anTypeID = @anTypeID, anCategoryID = @anCategoryID, anBreedID = @anBreedID,
                                anOrientationQId = @anOrientationQId, anDataFormType = @anDataFormType, anAnimalSpeciality1 = @anAnimalSpeciality1,
                                anAnimalSpeciality2 = @anAnimalSpeciality2, anAnimalSpeciality3 = @anAnimalSpeciality3, acIsGroup = @acIsGroup,
                                acGmid = @acGmid, anGroupNoOfAnimals = @anGroupNoOfAnimals, acFatherID = @acFatherID, acFatherName = @acFatherName,
                                acFatherBreed = @acFatherBreed, adFatherBirthDate = @adFatherBirthDate, acFatherRepNum = @acFatherRepNum,
                                adTimeChg = getdate()
                          WHERE anQId = @anQId";
            conn.Execute(query, animal, trans);
        }
    }
}
