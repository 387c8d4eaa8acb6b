/*
 * Stores remote-support survey answers and looks up session identifiers. SetIslSurvey and
 * GetISLSessionUserID go through RemoteSupportRepository on GetSqlConnectionStringFromUser,
 * passing the survey, or the description together with the caller's identity name.
 * GetISLSessionSupporterID instead opens its own connection from a named configuration entry and
 * queries the log table directly with Dapper inside a transaction. Every action returns 200 and
 * signals failure only through success and error.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using VetWebApi.Models.PeopleAndSubject;
using VetWebApi.Repository.RemoteHelp;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.RemoteHelp;
using System;
using Dapper;
using System.Data.SqlClient;
using System.Configuration;
using System.Web.Security;

namespace VetWebApi.Controllers.RemoteHelp
{
    public class RemoteSupportController : BaseController
    {
       
        [HttpPut]
        [ResponseType(typeof(ISLSurvey))]
        [IncludeInApiExplorer]
        [Route("api/remotesupport/survey")]
        public async Task<IHttpActionResult> SetIslSurvey([FromBody] ISLSurvey survey)
        {
            var result = new ReturnClass();
            try
            {
                var error = "";
                var rep = new RemoteSupportRepository(GetSqlConnectionStringFromUser());
                // isSaved and the out error from setIslSurvey become success and error unchanged.
                bool isSaved = rep.setIslSurvey(survey, out error);

                result.success = isSaved;
                result.error = error;
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            }
            return Ok(result);
        }

        [HttpGet]
        [ResponseType(typeof(IslSession))]
        [IncludeInApiExplorer]
        [Route("api/remotesupport/userid")]
        public async Task<IHttpActionResult> GetISLSessionUserID(string cDescription)
        {
            var result = new ReturnClass();
            // The identity name is read before the try block and handed to getIslSession along
            // with cDescription, which is bound from the query string.
            string user = User.Identity.Name;
            try
            {
                var rep = new RemoteSupportRepository(GetSqlConnectionStringFromUser());
                var islSession = rep.getIslSession(cDescription, user);


                // If getIslSession returns null, GetType throws, and the catch turns that into
                // success false.
                CreateResult(islSession, islSession.GetType(), ref result);
            }
            catch (Exception ex)
            {
                result.error = ex.Message;
                result.success = false;
            }
            return Ok(result);
        }

        [HttpGet]
        [ResponseType(typeof(SupporterID))]
        [IncludeInApiExplorer]
        [Route("api/remotesupport/supporterid")]
        public async Task<IHttpActionResult> GetISLSessionSupporterID(string userID)
        {
            var result = new ReturnClass();
            try
            {
                // This opens a connection from the configuration entry instead of
                // GetSqlConnectionStringFromUser. Both using blocks close the transaction and the
                // connection even when the query throws.
                using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["dbNeuromancer"].ToString()))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        // The query is parameterised on @userID and the caller's authenticated name, so
                        // only a session of the logged-in user's host user (_host_users) is found.
                        string strSql = "SELECT ISL_USR_CODE as islUsrCode FROM [weblogins].[dbo].[ISL_LOG] where INT_ID=@userID and USER_ID=(Select anuserid from _host_users where acuserid=@acUserId)";

                        // Dapper maps ISL_USR_CODE to islUsrCode through the alias, and
                        // FirstOrDefault keeps only the first row. When no row matches, the null
                        // result makes GetType below throw, so the caller gets success false.
                        var supporterID = connection.Query<SupporterID>(strSql, new { userID = userID, acUserId = User.Identity.Name }, transaction).FirstOrDefault();
                        // The commit happens only after the read succeeds; on an exception, the
                        // using block disposes the transaction uncommitted.
                        transaction.Commit();
                        CreateResult(supporterID, supporterID.GetType(), ref result);


                    }


                }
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
