/*
 * Exposes one pair of endpoints per animal kind (hoofed, pig, small cattle, cat, cattle, dog), and
 * each controller is backed by its own repository built from the caller's SQL connection string.
 * The offline POST stamps the incoming SyncTime with the database's current time. It then asks the
 * repository for that kind's records and packs them, together with that time, into a ReturnClass
 * through BaseController.CreateResults. The PUT passes the posted model to the repository's
 * insert-or-update call and reports the boolean it returns. Every action catches any exception
 * into the envelope's error text and still answers with Ok, so failures show up in the body rather
 * than in the HTTP status.
 */
using Description = System.Web.Http.Description;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Animals;
using VetWebApi.Repository.Animal;

namespace VetWebApi.Controllers.Animal
{
    /// <summary>
    /// Offline sync and save for hoofed animals. The five controllers below repeat this shape with
    /// their own repository and model types, so a change to the pattern has to be made in each one.
    /// </summary>
    public class HoofedController : BaseController
    {
        /// <summary>
        /// Collects everything since last update, usefull for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<Hoofed>))]
        [IncludeInApiExplorer]
        [Route("api/animals/hoofed/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            // The envelope returned in every case. Success and error are set on it directly, and
            // on the read path CreateResults fills it.
            var returnObj = new ReturnClass();

            try
            {
                // A new repository is built per request, bound to the connection string derived
                // from the current user, so each call reaches that user's database.
                var repo = new HoofedRepository(GetSqlConnectionStringFromUser());
                // The client's timeToSync is overwritten with the database clock before the query,
                // so the value handed to CreateResults below comes from the server side. If the
                // body is missing, syncTime is null, this line throws NullReferenceException, and
                // the catch turns it into an error response.
                syncTime.timeToSync = repo.getDBTimeString();
                // The repository receives the SyncTime with the fresh database time already
                // written into it.
                var myHoofed = repo.GetAllHoofed(syncTime);
                // The runtime type of the list tells CreateResults what it is packing. The two
                // nulls are passed as null, and the database time goes in last.
                CreateResults(myHoofed, myHoofed.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the exception type and stack trace do not
                // reach the caller.
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            // Ok is returned even after a failure, so clients must read success and error from the
            // body.
            return Ok(returnObj);
        }


        /// <summary>
        /// Bound to HTTP PUT even though the method is named Post. The route has no id segment, so
        /// everything the repository needs comes from the posted body.
        /// </summary>
        [HttpPut]
        [Description.ResponseType(typeof(AnimalHoofed))]
        [IncludeInApiExplorer]
        [Route("api/animals/hoofed")]
        public async Task<IHttpActionResult> Post([FromBody] AnimalHoofed animalHoofed)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repository = new HoofedRepository(GetSqlConnectionStringFromUser());
                // A false result becomes success=false with no error text. An exception, by
                // contrast, fills error with its message.
                bool success = repository.InsertUpdateHoofed(animalHoofed);

                returnObj.success = success;
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }
            return Ok(returnObj);
        }
    }

    /// <summary>
    /// The same offline/save pair for pigs, using PigRepository.
    /// </summary>
    public class PigController : BaseController
    {
        /// <summary>
        /// Collects everything since last update, usefull for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<Pig>))]
        [IncludeInApiExplorer]
        [Route("api/animals/pig/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repo = new PigRepository(GetSqlConnectionStringFromUser());
                // The database time is taken before GetAllPigs runs, as in the hoofed controller.
                syncTime.timeToSync = repo.getDBTimeString();
                var myPig = repo.GetAllPigs(syncTime);
                CreateResults(myPig, myPig.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        /// <summary>
        /// PUT on api/animals/pig. The body binds to AnimalPig and is passed to InsertUpdatePig.
        /// </summary>
        [HttpPut]
        [Description.ResponseType(typeof(AnimalSmallCattle))]
        [IncludeInApiExplorer]
        [Route("api/animals/pig")]
        public async Task<IHttpActionResult> Post([FromBody] AnimalPig pig)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repository = new PigRepository(GetSqlConnectionStringFromUser());
                // Same rule as the other saves: false becomes success=false with an empty error,
                // and an exception becomes its message.
                bool success = repository.InsertUpdatePig(pig);

                returnObj.success = success;
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }
            return Ok(returnObj);
        }
    }

    /// <summary>
    /// The offline/save pair for small cattle, backed by SmallCattleRepository.
    /// </summary>
    public class SmallCattleController : BaseController
    {
        /// <summary>
        /// Collects everything since last update, usefull for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<SmallCattle>))]
        [IncludeInApiExplorer]
        [Route("api/animals/smallcattle/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repo = new SmallCattleRepository(GetSqlConnectionStringFromUser());
                // Replaces the client's sync time with the database time before GetAllSmallCattle
                // reads with it.
                syncTime.timeToSync = repo.getDBTimeString();
                var mySmallCattle = repo.GetAllSmallCattle(syncTime);
                CreateResults(mySmallCattle, mySmallCattle.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        [HttpPut]
        [Description.ResponseType(typeof(AnimalSmallCattle))]
        [IncludeInApiExplorer]
        [Route("api/animals/smallcattle")]
        public async Task<IHttpActionResult> Post([FromBody] AnimalSmallCattle smallCattle)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repository = new SmallCattleRepository(GetSqlConnectionStringFromUser());
                bool success = repository.InsertUpdateSmallCattle(smallCattle);

                returnObj.success = success;
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }
            return Ok(returnObj);
        }
    }

    /// <summary>
    /// The offline/save pair for cats, backed by CatRepository.
    /// </summary>
    public class CatsController : BaseController
    {
        /// <summary>
        /// Collects everything since last update, usefull for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<Cat>))]
        [IncludeInApiExplorer]
        [Route("api/animals/cats/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repo = new CatRepository(GetSqlConnectionStringFromUser());
                // As in the other controllers, a null body fails here and is reported through the
                // catch.
                syncTime.timeToSync = repo.getDBTimeString();
                var myAllCats = repo.GetAllCats(syncTime);
                CreateResults(myAllCats, myAllCats.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        [HttpPut]
        [Description.ResponseType(typeof(AnimalCat))]
        [IncludeInApiExplorer]
        [Route("api/animals/cats")]
        public async Task<IHttpActionResult> Post([FromBody] AnimalCat animalCat)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repository = new CatRepository(GetSqlConnectionStringFromUser());
                bool success = repository.InsertUpdateCat(animalCat);

                returnObj.success = success;
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }
            return Ok(returnObj);
        }
    }

    /// <summary>
    /// The offline/save pair for cattle, backed by CattleRepository.
    /// </summary>
    public class CattleController : BaseController
    {
        /// <summary>
        /// Collects everything since last update, usefull for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<Cattle>))]
        [IncludeInApiExplorer]
        [Route("api/animals/cattle/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repo = new CattleRepository(GetSqlConnectionStringFromUser());
                // The database time is written into syncTime first, so GetAllCattle and
                // CreateResults both see the same value.
                syncTime.timeToSync = repo.getDBTimeString();
                var myCattle = repo.GetAllCattle(syncTime);
                CreateResults(myCattle, myCattle.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        [HttpPut]
        [Description.ResponseType(typeof(AnimalCattle))]
        [IncludeInApiExplorer]
        [Route("api/animals/cattle")]
        public async Task<IHttpActionResult> Post([FromBody] AnimalCattle cattle)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repository = new CattleRepository(GetSqlConnectionStringFromUser());
                bool success = repository.InsertUpdateCattle(cattle);

                returnObj.success = success;
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }
            return Ok(returnObj);
        }
    }

    /// <summary>
    /// The offline/save pair for dogs, backed by DogRepository.
    /// </summary>
    public class DogsController : BaseController
    {
        /// <summary>
        /// Collects everything since last update, usefull for offline data
        /// </summary>
        [HttpPost]
        [Description.ResponseType(typeof(List<Dog>))]
        [IncludeInApiExplorer]
        [Route("api/animals/dogs/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody] SyncTime syncTime)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repo = new DogRepository(GetSqlConnectionStringFromUser());
                // The database time is stamped before GetAllDogs runs; a missing body fails here
                // into the catch.
                syncTime.timeToSync = repo.getDBTimeString();
                var myAllDogs = repo.GetAllDogs(syncTime);
                CreateResults(myAllDogs, myAllDogs.GetType(), ref returnObj, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }

            return Ok(returnObj);
        }

        [HttpPut]
        [Description.ResponseType(typeof(AnimalDog))]
        [IncludeInApiExplorer]
        [Route("api/animals/dogs")]
        public async Task<IHttpActionResult> Post([FromBody] AnimalDog animalDog)
        {
            var returnObj = new ReturnClass();

            try
            {
                var repository = new DogRepository(GetSqlConnectionStringFromUser());
                bool success = repository.InsertUpdateDog(animalDog);

                returnObj.success = success;
            }
            catch (Exception ex)
            {
                returnObj.error = ex.Message;
                returnObj.success = false;
            }
            // Whatever InsertUpdateDog returned, the HTTP status is 200.
            return Ok(returnObj);
        }
    }
}
