/*
 * Lists the databases the current login can open and resolves a host server's IP. It uses
 * connections and transactions supplied by the caller and does not derive from BaseRepository.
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
    public class PrivateLoginRepository
    {
        public PrivateLoginRepository()
        {

        }

        public IEnumerable<DatabaseUser> GetUsersFromDBWithLicense(string username, SqlConnection conn, SqlTransaction trans = null)
        {
            // HAS_DBACCESS keeps only the databases the login can open, the NOT IN list drops the
            // system and report databases, and OBJECT_ID keeps only the databases that contain a
            // dbo.tPA_SysParamSys user table.
            var query = @"SELECT name,dbid
FROM sys.sysdatabases 
WHERE HAS_DBACCESS(name) = 1 and [name] NOT IN ('master', 'tempdb', 'model', 'msdb','reportserver','reportservertempdb')  
AND OBJECT_ID(QUOTENAME(name) + '.[dbo].[tPA_SysParamSys]', 'U') IS NOT NULL ";

            var users = conn.Query<DatabaseUser>(query, new { @username = username }, trans).ToList();
            return users;
        }

        public string getServerHostIp(int hostId, SqlConnection conn, SqlTransaction trans = null)
        {
            // The fixed database prefix makes this read the same host table whatever database the
            // connection is currently using.
            var query = @"select acHostIP from [Hermes].[dbo]._Host_server 
                            where ID=@hostId";

            // First throws when no host row has this ID, and uses only the first row if several
            // match.
            var hostIp = conn.Query<string>(query, new { @hostId = hostId }, trans).First();
            return hostIp;
        }

    }
}
