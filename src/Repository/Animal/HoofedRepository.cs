/*
 * Saves and reads hoofed-animal records, each kept as a base animal row plus a row in
 * tVT_AnimalsHoofed holding colour, numbering, pedigree and parent fields. InsertUpdateHoofed
 * writes both rows on one connection inside one transaction, inserting or updating depending on
 * anQId. GetAllHoofed returns detail rows for a sync window or, without a start time, all active
 * ones changed up to the end time. The base-row writes go through InsertAnimal and UpdateAnimal
 * inherited from AnimalRepository, and they receive the same connection and transaction so that
 * every write commits or rolls back together.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Animals;
using Dapper;
using Newtonsoft.Json;

namespace VetWebApi.Repository.Animal
{
    public class HoofedRepository : AnimalRepository
    {
        public HoofedRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        public bool InsertUpdateHoofed(AnimalHoofed animalHoofed)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                using (SqlTransaction tran = cnn.BeginTransaction())
                {
                    // A null or negative anQId means the animal has no stored record yet, so null
                    // inserts and 12 updates.
                    if (animalHoofed.animal.anQId == null || animalHoofed.animal.anQId < 0)
                    {
                        InsertAnimal(animalHoofed.animal, cnn, tran);

                        // Dapper reads every @ parameter from the matching property of
                        // animalHoofed.hoofed, so renaming a property there breaks this statement.
                        var insertQuery = @"insert into tVT_AnimalsHoofed
									([acId]
									,[acHoofedColor]
									,[acHoofedMIsFood]
									,[acHoofedMNumberId]
									,[acHoofedMPedigreeNum]
									,[acHoofedMotherId]
									,[acHoofedFatherId]
									,[acHoofedFatherName]
									,[acHoofedMotherName]
								  )
							  VALUES
								   (@acId
								   ,@acHoofedColor
								   ,@acHoofedMIsFood
								   ,@acHoofedMNumberId
								   ,@acHoofedMPedigreeNum
								   ,@acHoofedMotherId 
								   ,@acHoofedFatherId
								   ,@acHoofedFatherName
								   ,@acHoofedMotherName 
								)";
						cnn.Execute(insertQuery, animalHoofed.hoofed, tran);
                        // Each branch commits on its own. If an Execute throws, the transaction is
                        // disposed without a commit, and the inherited animal write is rolled back
                        // as well.
                        tran.Commit();
                    }
                    else
                    {
                        UpdateAnimal(animalHoofed.animal, cnn, tran);

                        // This upsert is keyed on acId: it updates the hoofed row when one is
                        // present and otherwise inserts it, so an animal saved earlier without
                        // hoofed details gains them here. The $ prefix has no placeholders, so the
                        // text is used exactly as written.
                        var updateQuery = $@"
                                IF EXISTS(select acId from tVT_AnimalsHoofed where acId=@acId)
                                    UPDATE tVT_AnimalsHoofed
                                     SET [acHoofedMIsFood] = @acHoofedMIsFood
                                        ,[acId] = @acId
                                        ,[acHoofedColor] = @acHoofedColor
                                        ,[acHoofedMNumberId] = @acHoofedMNumberId
                                        ,[acHoofedMPedigreeNum] = @acHoofedMPedigreeNum
                                        ,[acHoofedMotherId] = @acHoofedMotherId 
                                        ,[acHoofedFatherId] = @acHoofedFatherId 
                                        ,[acHoofedFatherName] = @acHoofedFatherName
                                        ,[acHoofedMotherName] = @acHoofedMotherName 
                                    WHERE acId=@acId
                                ELSE
                                    INSERT INTO tVT_AnimalsHoofed
		                                ([acId]
                                        ,[acHoofedColor]
                                        ,[acHoofedMIsFood]
                                        ,[acHoofedMNumberId]
                                        ,[acHoofedMPedigreeNum]
                                        ,[acHoofedMotherId]
                                        ,[acHoofedFatherId]
                                        ,[acHoofedFatherName]
                                        ,[acHoofedMotherName]
                                        )
                                    VALUES
                                        (@acId
                                        ,@acHoofedColor
                                        ,@acHoofedMIsFood
                                        ,@acHoofedMNumberId
                                        ,@acHoofedMPedigreeNum
                                        ,@acHoofedMotherId 
                                        ,@acHoofedFatherId
                                        ,@acHoofedFatherName
                                        ,@acHoofedMotherName 
                                        )";
                        cnn.Execute(updateQuery, animalHoofed.hoofed, tran);
                        tran.Commit();
                    }
                }
            }

            // Reached only when both statements and the commit succeed, because failures surface
            // as exceptions and never as false.
            return true;
        }

        internal IEnumerable<Hoofed> GetAllHoofed(SyncTime syncTime)
        {
            using (SqlConnection cnn = GetOpenConnection())
            {
                // The inner join drops hoofed rows whose acId has no animal row, and BETWEEN
                // includes both ends of the window.
                string getQuery = @"select H.* from tVT_AnimalsHoofed H
                                 inner join  tVT_Animals A on H.acId=A.acId
                                 where H.adTimeChg BETWEEN @timeFromSync AND @timeToSync";

                // Without a start time the window has no lower bound: it returns rows changed at
                // or before timeToSync whose animal has acStatus 1.
                if (syncTime.timeFromSync.IEnumerableIsNullOrEmpty())
                {
                    getQuery = @"select H.* from tVT_AnimalsHoofed H
                                 inner join  tVT_Animals A on H.acId=A.acId
                                 where A.acStatus=1 and H.adTimeChg <= @timeToSync";
                }


                var allHoofed = cnn.Query<Hoofed>(getQuery, syncTime);
                return allHoofed;
            }
        }
    }
}
