/*
 * Looks up the databases linked to a user name and the IP address of a host server. The caller
 * supplies the connection and an optional transaction.
 */
using Dapper;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using VetWebApi.Helpers;
using VetWebApi.Models;

namespace VetWebApi.Repository
{
    public class LoginRepository: BaseRepository
    {
        public LoginRepository(): base()
        {

        }

        /// <summary>
        /// This method neither opens nor disposes the connection. The LEFT JOIN keeps users with no
        /// matching host server, and their acHostIP comes back null.
        /// </summary>
        public IEnumerable<DatabaseUser> GetUsersFromDBWithLicense(string username, SqlConnection conn, SqlTransaction trans = null)
        {
                var query = @"  SELECT acFM,acVET,anDatabaseId as dbid,acDatabase as name,anBuildNo,h.acHostIP,anHostServerID from _Vet_Users left join _Host_Server h on anHostServerID=h.ID
										where acUserId=@username";
 
                // The anonymous property username fills @username. When trans is null, the query
                // runs outside a transaction.
                var users = conn.Query<DatabaseUser>(query, new { @username = username }, trans).ToList();
                return users;
        }

        public string getServerHostIp(int hostId, SqlConnection conn, SqlTransaction trans = null)
        {
            // The ID is passed as a parameter, so hostId is never concatenated into the SQL text.
            var query = @"select acHostIP from [dbo]._Host_server where ID=@hostId";

            // First throws when no host has this ID.
            var hostIp = conn.Query<string>(query, new { @hostId = hostId }, trans).First();
            return hostIp;
        }

    }
}
