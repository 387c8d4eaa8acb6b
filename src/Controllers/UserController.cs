/*
 * Returns the authenticated caller's claims as Type/Value pairs; [Authorize] turns away
 * unauthenticated requests, and the cast assumes a ClaimsIdentity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web.Http;
using VetWebApi.Attributes;

namespace VetWebApi.Controllers
{
    public class UserController : BaseController
    {
        // GET api/user
        [HttpGet]
        [Route("api/user")]
        [IncludeInApiExplorer]
        [Authorize]
        public IEnumerable<object> Get()
        {
            return (User.Identity as ClaimsIdentity).Claims
                .Select(c => new { c.Type, c.Value });
        }
    }
}
