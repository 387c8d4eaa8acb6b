/*
 * Reads user and database access data from host tables. It returns a user's language and currency,
 * and the databases the user may reach along with the acFF, acFV, acFH and acFM flags for each.
 * Each method opens its own connection from the configured connection string. Most fill a
 * DataTable through GetData, while getDBUsers maps rows to DatabaseUser with Dapper. On failure
 * the methods throw a new Exception whose message is the inner exception's text, or empty when
 * there is none.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using VetWebApi.Models;
using Dapper;

namespace VetWebApi.Repository
{
    public class User :BaseRepository
    {
        public static DataTable GetUserSettings(string acUserID)
        {
            // The partner row comes from the Kode database and must share the serial number of the
            // user's host database. TOP 1 without ORDER BY returns one arbitrary row when several
            // match, and no match gives an empty table.
            using (SqlCommand cmd = new SqlCommand(@"select top 1 a.Jezik,s.acCurrency
from _Host_Db_Users u 
join _Host_Users h on u.acUserId=h.acUserId
join _Host_Databases d on u.DatabaseId=d.ID
join tHE_SetSubjContact t on h.anuserid=t.anUserID
join tHE_SetSubj s on s.acSubject= t.acSubject
join Kode.dbo.AvtorizPartner a on a.TelbeViaSubjekt=t.acSubject
where u.acUserId=@acUserId
and d.acSerialNo=a.SerialNo"))
            {
                SqlConnection sqlCon = new SqlConnection();

                try
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    
                    cmd.Parameters.AddWithValue("@acUserId", acUserID);

                    sqlCon.ConnectionString = ConfigurationManager.ConnectionStrings["dbNeuromancer"].ConnectionString;
                    sqlCon.Open();
                    cmd.Connection = sqlCon;
                    DataTable dt = GetData(cmd);
                    sqlCon.Close();
                    sqlCon.Dispose();
                    return dt;
                }
                catch (Exception ex)
                {
                    String source = "";

                    if (ex.InnerException != null)
                        source = ex.InnerException.ToString();

                    sqlCon.Close();
                    sqlCon.Dispose();
                    // Only the inner exception's text becomes the message and the caught exception
                    // is not attached, so its stack trace does not reach callers.
                    throw new Exception(source);
                }
            }
        }

        /// <summary>
        /// A database is listed only when at least one of acFF, acFV, acFH, acFM or acFO is 'T' for
        /// the user, though acFO itself is not selected.
        /// </summary>
        public static DataTable getUser(string username, out String exception)
        {
            using (SqlCommand cmd = new SqlCommand(@"SELECT acFF,acFV,acFH,acFM,DatabaseId as dbid,acDatabase as name,d.anHostServerID
  FROM [Hermes].[dbo].[_Host_Db_Users] u join [Hermes].[dbo]._Host_Databases d on u.DatabaseId=d.ID
  where acUserId=@username and (acFF='T' or acFV='T' or acFH='T' or acFM='T' or acFO='T')"))
            {
                SqlConnection sqlCon = new SqlConnection();

                try
                {
                    cmd.Parameters.AddWithValue("@username", username);
                    cmd.CommandType = System.Data.CommandType.Text;

                    sqlCon.ConnectionString = ConfigurationManager.ConnectionStrings["dbNeuromancer"].ConnectionString;
                    sqlCon.Open();
                    cmd.Connection = sqlCon;
                    DataTable dt = GetData(cmd);
                    exception = "";
                    return dt;
                }
                catch (Exception ex)
                {
                    exception = "Napaka pri loginu: " + ex.Message + ex.StackTrace + ";";

                    String source = "";

                    if (ex.InnerException != null)
                        source = ex.InnerException.ToString();

                    sqlCon.Close();
                    sqlCon.Dispose();
                    throw new Exception(source);
                }
                finally
                {
                    sqlCon.Close();
                    sqlCon.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs the same query as getUser, but Dapper maps columns to DatabaseUser members by name,
        /// so the aliases dbid and name decide which members receive DatabaseId and acDatabase.
        /// </summary>
        public static IEnumerable<DatabaseUser> getDBUsers(string username, out String exception)
        {
            exception = "";
            String query = @"SELECT acFF,acFV,acFH,acFM,DatabaseId as dbid,acDatabase as name,d.anHostServerID
  FROM [Hermes].[dbo].[_Host_Db_Users] u join [Hermes].[dbo]._Host_Databases d on u.DatabaseId=d.ID
  where acUserId=@username and (acFF='T' or acFV='T' or acFH='T' or acFM='T' or acFO='T')";

            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["dbNeuromancer"].ConnectionString))
            {
                
                try
                {
                    conn.Open();
                    IEnumerable<DatabaseUser> dbs = conn.Query<DatabaseUser>(query, new { username = username });
                    // Dapper's Query buffers results by default, so the rows are already read into
                    // a list before the using block disposes the connection.
                    return dbs;
                }
                catch (Exception ex)
                {
                    exception = "Napaka pri loginu: " + ex.Message +ex.StackTrace + ";";

                    String source = "";

                    if (ex.InnerException != null)
                        source = ex.InnerException.ToString();

                    throw new Exception(source);
                }
            }
        }

        /// <summary>
        /// Returns the access flags for one database only when the given user is linked to it; an
        /// id the user has no link to gives an empty table.
        /// </summary>
        public static DataTable getDatabase(string dbid,string username, out String exception)
        {
            using (SqlCommand cmd = new SqlCommand(@"SELECT acFF,acFV,acFH,acFM,id,acdatabase,anHostServerID
             FROM [Hermes].[dbo].[_Host_Db_Users] u join [Hermes].[dbo]._Host_Databases d on u.DatabaseId=d.ID
              where id=@dbid and acUserId=@username"))
            {
                SqlConnection sqlCon = new SqlConnection();

                try
                {
                    cmd.Parameters.AddWithValue("@dbid", dbid);
                    cmd.Parameters.AddWithValue("@username", username);
                    cmd.CommandType = System.Data.CommandType.Text;


                    sqlCon.ConnectionString = ConfigurationManager.ConnectionStrings["dbNeuromancer"].ConnectionString;
                    sqlCon.Open();
                    cmd.Connection = sqlCon;
                    DataTable dt = GetData(cmd);
                    exception = "";
                    return dt;
                }
                catch (Exception ex)
                {
                    exception = "Error at loginu: " + ex.Message + ex.StackTrace + ";";


                    String source = "";

                    if (ex.InnerException != null)
                        source = ex.InnerException.ToString();

                    sqlCon.Close();
                    sqlCon.Dispose();
                    throw new Exception(source);
                }
                finally
                {
                    sqlCon.Close();
                    sqlCon.Dispose();
                }
            }
        }
    }
}
