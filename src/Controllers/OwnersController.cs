/*
 * Groups the owner, veterinarian, place, debt and insemination endpoints. Most actions build an
 * OwnerRepository from GetSqlConnectionStringFromUser and make one repository call. They then wrap
 * the value with CreateResult for a single object or CreateResults for a collection;
 * IsDeviceActive uses DeviceRepository instead. The actions share no state, because each one
 * constructs its own repository. Every action catches all exceptions and still answers 200, with
 * the message in error and false in success, so callers must read success rather than the HTTP
 * status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Repository;
using VetWebApi.Attributes;
using VetWebApi.Models.PeopleAndSubject;
using VetWebApi.Models;
using System;

namespace VetWebApi.Controllers
{
    public class OwnersController : BaseController
    {
        [HttpPost]
        [ResponseType(typeof(List<Owner>))]
        [IncludeInApiExplorer]
        [Route("api/owner/offline")]
        public async Task<IHttpActionResult> GetOffline([FromBody]SyncTime syncTime, int page = 1, int pageSize = 100)
        {
            var result = new ReturnClass();
            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                // The client's timeToSync is discarded: the database's current time is written
                // into it before GetAllOwnersOffline runs, and the same value is passed to
                // CreateResults.
                syncTime.timeToSync = repo.getDBTimeString();
                var owners = repo.GetAllOwnersOffline(syncTime);
                CreateResults(owners, owners.GetType(), ref result, null, null, syncTime.timeToSync);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };
            return Ok(result);
        }

        [HttpPost]
        [ResponseType(typeof(List<CostDriver>))]
        [IncludeInApiExplorer]
        [Route("api/costdrv/offline")]
        public async Task<IHttpActionResult> GetCostDriverOffline()
        {
            var result = new ReturnClass();
            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                // No sync time is involved here: GetAllCostDriversOffline takes no arguments, and
                // CreateResults below gets no timestamp.
                var data = repo.GetAllCostDriversOffline();
                CreateResults(data, data.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };
            return Ok(result);
        }

        [HttpGet]
        [ResponseType(typeof(List<Veterinarian>))]
        [IncludeInApiExplorer]
        [Route("api/getAll/vet")]
        public async Task<IHttpActionResult> GetAllVeterinarian()
        {
            var result = new ReturnClass();
            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                var veterinarians = repo.getAllVeterinarian();
                // getAllVeterinarian takes no filter, and its collection goes out through
                // CreateResults.
                CreateResults(veterinarians, veterinarians.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }

        [System.Obsolete("Not in use any more")]
        [ResponseType(typeof(Veterinarian))]
        [IncludeInApiExplorer]
        [Route("api/vet")]
        public async Task<IHttpActionResult> GetVet()
        {
            var result = new ReturnClass();
            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                var Vet = repo.getVet();
                CreateResult(Vet, Vet.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }

        [ResponseType(typeof(Veterinarian))]
        [IncludeInApiExplorer]
        [Route("api/vet/{uuid}")]
        public async Task<IHttpActionResult> GetVetWithDevice(string uuid)
        {
            var result = new ReturnClass();

            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                // The uuid comes from the route. If getVetWithDevice returns null, reading
                // acEmailBody throws, and the catch reports the message with success false.
                Veterinarian vet = repo.getVetWithDevice(uuid);

                var acEmailBody = vet.acEmailBody;
                if (acEmailBody != null)
                {
                    // acEmailBody is treated as RTF and replaced in place by RtfPipe's HTML
                    // conversion before CreateResult wraps the object. A null body stays null and
                    // skips the conversion.
                    vet.acEmailBody = RtfPipe.Rtf.ToHtml(acEmailBody);
                }


                CreateResult(vet, vet.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }
        [ResponseType(typeof(InseminationGoNumbers))]
        [IncludeInApiExplorer]
        [Route("api/vet/insemination/gonumbers/{anUserId}")]
        public async Task<IHttpActionResult> GetInseminationGoForUser(string anUserId)
        {
            ReturnClass result = new ReturnClass();

            try
            {
                OwnerRepository repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                // anUserId is taken from the route segment and passed to the repository unchanged.
                var numbers = repo.getInseminationGO(anUserId);
                CreateResult(numbers, numbers.GetType(), ref result);

            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }
        [ResponseType(typeof(int))]
        [IncludeInApiExplorer]
        [Route("api/vet/insemination/nextrptnumber")]
        public async Task<IHttpActionResult> GetNextRptInseminationNo(DateTime date, string animalId)
        {
            ReturnClass result = new ReturnClass();

            try
            {
                OwnerRepository repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                var numbers = repo.getNextRptInseminaitonNo(date, animalId);
                CreateResults(numbers, numbers.GetType(), ref result);

            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }

        [ResponseType(typeof(Veterinarian))]
        [IncludeInApiExplorer]
        [Route("api/device/active/{uuid}")]
        public async Task<IHttpActionResult> IsDeviceActive(string uuid)
        {
            var result = new ReturnClass();

            try
            {
                var repo = new DeviceRepository(GetSqlConnectionStringFromUser());
                bool deviceActive = repo.isDeviceActive(uuid);
                // The flag is wrapped in an anonymous object so the serialised result has a named
                // deviceActive property. Unlike DeviceController.IsActive, this action does not
                // set success from the flag; that is left to CreateResult.
                CreateResult(new { deviceActive }, deviceActive.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }




        [HttpPut]
        [ResponseType(typeof(Owner))]
        [IncludeInApiExplorer]
        [Route("api/owner/")]
        public async Task<IHttpActionResult> Post([FromBody] Owner owner)
        {
            var result = new ReturnClass();
            var error = "";
            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                // success comes straight from InsertOwner. error comes from its out parameter,
                // which replaces the empty default even when the insert succeeds.
                result.success = repo.InsertOwner(owner, out error);
                result.error = error;
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }

        [HttpGet]
        [ResponseType(typeof(Places))]
        [IncludeInApiExplorer]
        [Route("api/owner/places")]
        public async Task<IHttpActionResult> getPlaces()
        {
            var result = new ReturnClass();
            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                var places = repo.getPlaces();
                CreateResults(places, places.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }

        [HttpGet]
        [ResponseType(typeof(DebtCheck))]
        [IncludeInApiExplorer]
        [Route("api/owner/debtcheck/{acSubject}")]
        public async Task<IHttpActionResult> CheckOwnerDebt(string acSubject)
        {
            var result = new ReturnClass();
            try
            {
                var repo = new OwnerRepository(GetSqlConnectionStringFromUser());
                // acSubject comes from the route, and the debt result is returned as a single
                // object through CreateResult.
                var debt = repo.checkOwnerDebt(acSubject);
                CreateResult(debt, debt.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            };

            return Ok(result);
        }
    }
}
