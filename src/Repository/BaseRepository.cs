/*
 * Shared base for repositories that runs Dapper queries over SQL Server connections opened from a
 * stored connection string, and sets up an HTTP client for API calls. Each query method opens its
 * own connection through GetOpenConnection and disposes it before returning. Stored-procedure
 * callers get a parameter bag with acStatus and acError outputs added. Every instance holds its
 * own HttpClient over one static handler, and SetAuthentication replaces that client's
 * authorization header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Dapper;
using System.Data.SqlClient;
using VetWebApi.Models;
using VetWebApi.Models.DMS.WFAuth;

namespace VetWebApi.Repository
{
    public class BaseRepository
    {
        #region ApiSettings

        #region SqlSettings
        /// <summary>
        /// GetOpenConnection reads this on every database call. The parameterless constructor
        /// leaves it null, so a subclass using that constructor must set it before querying.
        /// </summary>
        protected String SqlConnectionString { get; set; }
        #endregion SqlSettings

        protected string _paasApiUrl = "http://paas-server.example:8091/api/v1";
        #endregion ApiSettings

        public BaseRepository()
        {
        }

        public string getDBTimeString()
        {
            // The time comes from the database server's clock, not the web server's, and is
            // formatted in 24-hour time to the millisecond.
            return getDBTime().ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public DateTime getDBTime()
        {
            using (var cnn = GetOpenConnection())
            {
                string sql = "select getDate()";
                return cnn.Query<DateTime>(sql).First();
            }
        }

        public bool getIsUnicode()
        {
            using (var cnn = GetOpenConnection())
            {
                // The query yields 1 only when column acSerialNo of dbo.tpa_sysparamsys has one of
                // the two listed type ids. ISNULL turns a missing table or column into 0.
                string sql = "SELECT ISNULL((SELECT CASE WHEN system_type_id IN (231,239) THEN 1 ELSE 0 END FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[tpa_sysparamsys]','U') AND name = N'acSerialNo'), 0) AS isUnicode";
                return cnn.Query<bool>(sql).First();
            }
        }

        public string replaceTextForUnicode(string text)
        {
            // These are prefix replacements, so " varchar(50)" becomes " nvarchar(50)". The
            // replaced text has no space or bracket directly before "char", so the later lines
            // leave it alone.
            text = text.Replace(" varchar", " nvarchar");
            text = text.Replace(" char", " nchar");
            text = text.Replace("[varchar", "[nvarchar");
            text = text.Replace("[char", "[nchar");
            return text;
        }

        public BaseRepository(String sqlConnection)
        {
            SqlConnectionString = sqlConnection;
        }

        protected SqlConnection GetOpenConnection()
        {
            // The caller owns the returned open connection and must dispose it, as each method
            // here does with using.
            var cnn = new SqlConnection(SqlConnectionString);
            cnn.Open();
            return cnn;
        }

        /// <summary>
        /// The rows of a select (with no WHERE of its own) changed inside the sync window.
        /// </summary>
        protected List<T> GetChanged<T>(string select, SyncTime syncTime)
        {
            using (SqlConnection conn = GetOpenConnection())
            {
                // The select must not already contain a WHERE. syncTime's timeFromSync and
                // timeToSync properties bind by name, and BETWEEN includes both ends.
                return conn.Query<T>(select + " WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync", syncTime).ToList();
            }
        }

        protected internal DynamicParameters SetBasicOutputParametersForSqlProcedure(object o=null)
        {
            // Properties of o become input parameters. acStatus (size 1) and acError (size 1024)
            // are output parameters, which can be read from the returned bag after the procedure
            // runs.
            var p = new DynamicParameters(o);
            p.Add("acStatus", null, System.Data.DbType.String, ParameterDirection.Output, 1);
            p.Add("acError", null, System.Data.DbType.String, ParameterDirection.Output, 1024);

            return p;
        }

        public static DataTable GetData(SqlCommand cmd)
        {
            // Without a connection this returns null; otherwise only the first result set is
            // returned.
            if (cmd.Connection != null)
            {
                using (var ds = new DataSet())
                {
                    using (var da = new SqlDataAdapter())
                    {
                        da.SelectCommand = cmd;
                        da.Fill(ds);
                        return ds.Tables[0];
                    }
                }
            }
            return null;
        }

        public IEnumerable<T> GenericSelect<T>(String selectStatment, object o = null)
        {
            using (var cnn = GetOpenConnection())
            {
                SetBasicOutputParametersForSqlProcedure(selectStatment);

                return cnn.Query<T>(selectStatment, o, null, true, null, null);
            }
        }

        #region APISetting

        protected void setApiUrl(string apiUrl)
        {
            _paasApiUrl = apiUrl;
        }

        protected static HttpClientHandler _handler = new HttpClientHandler();
        /// <summary>
        /// disposeHandler is false, so disposing one instance's client leaves the static handler
        /// usable by the other instances.
        /// </summary>
        protected HttpClient _client = new HttpClient(_handler, false);

        protected void SetAuthentication(WFApiData auth)
        {
            SetAuthentication(auth, false);
        }
        protected void SetAuthentication(WFApiData auth, bool bPaas)
        {
            // Each repository instance has its own client over one shared handler, so these headers
            // apply only to this instance's calls.
            _client.DefaultRequestHeaders.Clear();
            if (bPaas)
            {
                // The header value is "Basic " plus Base64 of the UTF-8 "username:password". The
                // bPaas path sends PlainPassword and the other path sends Password.
                _client.DefaultRequestHeaders.Add("Authorization",
            "Basic " + Convert.ToBase64String(
            System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}",
                auth.Username, auth.PlainPassword))));
            }
            else
            {
                _client.DefaultRequestHeaders.Add("Authorization",
                "Basic " + Convert.ToBase64String(
                System.Text.Encoding.UTF8.GetBytes(string.Format("{0}:{1}",
                    auth.Username, auth.Password))));
            }
        }

        #endregion

    }
}
