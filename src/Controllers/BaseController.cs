/*
 * Shared base for the API controllers: it resolves a session token, fills ReturnClass response
 * envelopes with whole or paged results, and reads per-request connection details. Validate either
 * echoes the supplied uid or rebuilds a token from stored credentials. CreateResults and
 * CreateResult write into a caller-owned ReturnClass passed by ref. The connection string comes
 * from the current thread principal when it is a MyPrincipal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Repository;
using VetWebApi.UserBased;

namespace VetWebApi.Controllers
{
    public class BaseController : ApiController
    {
        protected UserConnectionData sessionClassNew;

        /// <summary>
        /// Returns the uid unchanged when a session user exists; otherwise looks up the stored row
        /// for the uid, decrypts its password and asks Token for a fresh token. Returns an empty
        /// string for an empty uid or on any exception.
        /// </summary>
        public string Validate(string uid)
        {
            string token = "";
            try
            {
                if (SessionClass.Current == null || SessionClass.Current.UserId == null)
                {
                    if (!String.IsNullOrEmpty(uid))
                    {
                        string error = "";
                        DataTable tokenData = Token.getDataFromToken(uid, out error);
                        // Only the first returned row is used. An empty table makes Rows[0] throw,
                        // which the catch below absorbs, so the result stays empty.
                        var newToken = Token.setAndGetToken(Crypto.Decrypt(Convert.ToString(tokenData.Rows[0]["acPasword"])), tokenData.Rows[0]["acDBName"].ToString(), tokenData.Rows[0]["acUserId"].ToString(), tokenData.Rows[0]["anHostId"].ToString(), tokenData.Rows[0]["anDatabaseId"].ToString(), out error);
                        token = newToken;
                        // The log records only whether a token was produced, plus any error text
                        // from setAndGetToken.
                        Log.InsertLog("newToken:" + (String.IsNullOrEmpty(newToken) ? "" : "[hidden]") + "; exc=" + error);
                    }
                }
                else
                {
                    token = uid;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return token;
        }

        /// <summary>
        /// Pages only when both page and results are given; page is 1-based. totalResults always
        /// holds the full count, so clients can size their paging.
        /// </summary>
        public void CreateResults(dynamic list, System.Type typ, ref ReturnClass rc, int? page = null, int? results = null,string timeToSync = null)
        {
            rc.totalResults = list.Count;
            rc.syncDateTime = timeToSync; 
            if (page != null && results != null)
            {
               
                // Example: page=2, results=10, 25 items gives pageIndex 1. Skip 10 and take 10
                // return 10 items, so resultsPage=10 and page=2.
                var pageIndex = (int)page - 1;
                
                int pageSize = (int)results;
                rc.results = ((IEnumerable<object>)list).Skip(pageIndex * pageSize).Take(pageSize);
                rc.resultsPage = ((IEnumerable<object>)rc.results).Count();
                rc.page = Convert.ToInt32(page);
                rc.nextPage = rc.page;
                // Probes the following page. With 25 items and page 2, skip 20 leaves 5, so
                // nextPage becomes 3. On page 3, skip 30 leaves none, so nextPage stays 3 and
                // signals the last page.
                if ((((IEnumerable<object>)list).Skip((pageIndex + 1) * pageSize).Take(pageSize).Count() > 0))
                {
                    rc.nextPage = rc.page+1;
                }
            }
            else
            {
                rc.resultsPage = list.Count;
                rc.results = list;
            }
        }
        /// <summary>
        /// Single-object variant: always reports one result and sets no totals or paging fields.
        /// </summary>
        public void CreateResult(dynamic result, System.Type typ, ref ReturnClass rc,string timeToSync = null )
        {
            rc.resultsPage = 1;
            rc.results = result;
            rc.syncDateTime = timeToSync;
        }

        protected UserConnectionData GetUserConnectionDataAndToken()
        {
            UserConnectionData sc = new UserConnectionData();
            // Falls back to an empty UserConnectionData when the action has no "SessionClass"
            // argument, so callers never receive null.
            if (this.ActionContext.ActionArguments.ContainsKey("SessionClass"))
            {
                sc = (UserConnectionData)(this.ActionContext.ActionArguments["SessionClass"]);

                return sc;


            }
            return sc;
        }

        protected NotFoundWithObjectActionResult NotFound(string message)
        {
            return new NotFoundWithObjectActionResult(message, this.Request);
        }

        protected string GetSqlConnectionStringFromUser()
        {

            // Yields an empty string when the current principal is not a MyPrincipal.
            MyPrincipal principal = System.Threading.Thread.CurrentPrincipal as MyPrincipal;
            if (principal != null)
            {
                return principal.UserDetails.SQLConectionString;
            }
            return String.Empty;
        }


    }
}
