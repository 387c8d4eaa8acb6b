/*
 * Reads Basic credentials from the Authorization header, checks them with LoginBL against the
 * database named by the database-id header, and on success sets a principal that carries the
 * login's connection string and database list. Malformed credentials, a rejected login or an
 * exception during login set a 401 error result. ChallengeAsync then wraps the action result in
 * ChallengeResult, which adds a Basic WWW-Authenticate header to a 401 response that lacks one.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using VetWebApi.BL;
using VetWebApi.UserBased;

namespace VetWebApi.Attributes
{
    /// <summary>
    /// Basic authentication against the vet's SQL login. The optional database-id header picks the
    /// database; without credentials the request stays anonymous, bad ones answer 401.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class IdentityBasicAuthenticationAttribute : Attribute, IAuthenticationFilter
    {
        /// <summary>
        /// Name of the header that picks the database; a request may omit it, and then null goes to
        /// LoginBL.
        /// </summary>
        public const string DatabaseIdHeader = "database-id";

        public bool AllowMultiple { get { return false; } }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var request = context.Request;
            var authorization = request.Headers.Authorization;
            // Other schemes are left untouched as well, with no principal and no error, so another
            // filter or anonymous access can handle them.
            if (authorization == null || !string.Equals(authorization.Scheme, "Basic", StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(0);
            }

            string username, password;
            if (!TryParseCredentials(authorization.Parameter, out username, out password))
            {
                // Setting ErrorResult ends the request with 401; ChallengeAsync later adds the
                // Basic challenge to that response.
                context.ErrorResult = new UnauthorizedResult(new AuthenticationHeaderValue[0], request);
                return Task.FromResult(0);
            }

            // When the header is repeated, only its first value counts.
            string databaseId = request.Headers.Contains(DatabaseIdHeader) ? request.Headers.GetValues(DatabaseIdHeader).FirstOrDefault() : null;
            try
            {
                var login = new LoginBL(username, password, databaseId);
                if (login.IsSucces)
                {
                    // No roles are given; the connection string and database list from the login
                    // travel on the principal for later code.
                    context.Principal = new MyPrincipal(new GenericIdentity(username, "Basic"), new string[0])
                    {
                        UserDetails = new MyUser { SQLConectionString = login.getConnString(null) },
                        Databases = login.ListOfDatabases
                    };
                    return Task.FromResult(0);
                }
            }
            catch (Exception ex)
            {
                // A login that throws is logged to Elmah and then answered like a rejected one,
                // with 401.
                Elmah.ErrorSignal.FromCurrentContext().Raise(ex);
            }
            context.ErrorResult = new UnauthorizedResult(new AuthenticationHeaderValue[0], request);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Runs for every request the filter covers, so any 401, including one returned by an
        /// action, gets the challenge header.
        /// </summary>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            context.Result = new ChallengeResult(context.Result);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Splits at the first colon, so "user:pa:ss" gives user "user" and password "pa:ss"; a
        /// null parameter becomes empty, decodes to an empty string and fails the colon check.
        /// </summary>
        private static bool TryParseCredentials(string parameter, out string username, out string password)
        {
            username = password = null;
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(parameter ?? ""));
                int colon = pair.IndexOf(':');
                // -1 (no colon) and 0 (empty user name) both reject the credentials.
                if (colon <= 0) { return false; }
                username = pair.Substring(0, colon);
                password = pair.Substring(colon + 1);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the Basic challenge to every 401 answer.
        /// </summary>
        private class ChallengeResult : IHttpActionResult
        {
            private readonly IHttpActionResult inner;

            public ChallengeResult(IHttpActionResult inner)
            {
                this.inner = inner;
            }

            public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
            {
                var response = await inner.ExecuteAsync(cancellationToken);
                // A challenge that other code has already set is kept as it is.
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !response.Headers.WwwAuthenticate.Any())
                {
                    response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Basic", "realm=\"VetWebApi\""));
                }
                return response;
            }
        }
    }
}
