/*
 * Builds a claims principal for a username, with one identity that carries a fixed authentication
 * type and a single string-valued SqlConnectionString claim.
 */
using System.Security.Claims;
using System.Security.Principal;

namespace VetWebApi.Security
{
    public class CustomClaim : ClaimsPrincipal
    {

        public CustomClaim(string username)
        {
            var identity = new ClaimsIdentity(new GenericIdentity(username, "DORTATIX Custom Authentication"));
            var objClaim = new Claim("SqlConnectionString", "sdadsadadasdsadads", "http://www.w3.org/2001/XMLSchema#string");
            identity.AddClaim(objClaim);
            AddIdentity(identity);
        }
    }
}
