/*
 * Handles device identity, registration and activity checks. GetDevice echoes the authenticated
 * user name without touching the database. RegisterDevice and IsActive each build a
 * DeviceRepository on GetSqlConnectionStringFromUser and copy its outcome directly into
 * ReturnClass instead of using CreateResult. Exceptions are caught and returned as 200 with
 * success false.
 */
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Models.PeopleAndSubject;
using VetWebApi.Repository;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Registration;
using System;
using Dapper;
using System.Data.SqlClient;
using System.Web.Security;

namespace VetWebApi.Controllers.Registration
{
    [ApiExplorerSettings(IgnoreApi = false)]
    public class DeviceController : BaseController
    {
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/deviceInfo")]
        public async Task<IHttpActionResult> GetDevice()
        {
            var result = new ReturnClass();
            // results holds only the identity name string; success and error are not assigned
            // here.
            result.results = User.Identity.Name;
            return Ok(result);
        }

        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/device/register")]
        public async Task<IHttpActionResult> RegisterDevice([FromBody] RegistrationData register)
        {
            var result = new ReturnClass();
            try
            {
                string error = "";
                var rep = new DeviceRepository(GetSqlConnectionStringFromUser());
                // registerDevice reports failure by returning false and filling error, and both
                // are passed on as they are.
                bool deviceRegistered = rep.registerDevice(register,out error);

                result.success = deviceRegistered;
                result.error = error;
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;                
            }

            return Ok(result);
        }


        [HttpPost]
        [ResponseType(typeof(ReturnClass))]
        [IncludeInApiExplorer]
        [Route("api/device/{uuid}/active")]
        public async Task<IHttpActionResult> IsActive(string uuid)
        {
            var result = new ReturnClass();
            try
            {
                string error = "";
                var rep = new DeviceRepository(GetSqlConnectionStringFromUser());
                bool deviceActive = rep.isDeviceActive(uuid);

                result.results = new { deviceActive };
                // success mirrors the flag, so an inactive device gives success false with an
                // empty error. A thrown exception, by contrast, carries its message.
                result.success = deviceActive;
                result.error = error;
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            }

            return Ok(result);
        }
    }
}
