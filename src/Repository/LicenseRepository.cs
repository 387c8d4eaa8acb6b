/*
 * Reads licence codes and the registered-user record from the system parameter tables.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using VetWebApi.Models;
using VetWebApi.Models.LicenseModel;

namespace VetWebApi.Repository
{
    public class LicenseRepository : BaseRepository
    {
        public LicenseRepository(string sqlConnection) : base(sqlConnection)
        {

        }

        public IEnumerable<License> GetLicenses()
        {
            using (var conn = GetOpenConnection())
            {
                const string query = @"select acCode
                                         from tPA_SysParamInst";

                // There is no filter, so every acCode row in tPA_SysParamInst comes back, possibly
                // none.
                return conn.Query<License>(query);
            }
        }

        public RegUser GetRegUser()
        {
            using (var conn = GetOpenConnection())
            {
                const string query = @"select acSerialNo, acRegUser
                                              from tPA_SysParamSys";

                // FirstOrDefault returns null when tPA_SysParamSys is empty and ignores every row
                // after the first. The @ prefix is only a verbatim identifier, so @regUser and
                // regUser are the same variable.
                var @regUser = conn.Query<RegUser>(query).FirstOrDefault();
                return regUser;
            }
        }
    }
}
