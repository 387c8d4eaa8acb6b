/*
 * Manages login tokens kept in a login table: it reads the row for a token, asks a stored
 * procedure to create a token and return its GUID, and deletes a token. Each method builds its own
 * connection from the same configured connection string. Reading and deleting rethrow failures as
 * a new Exception. Creating reports failures through the out text and returns the string "null".
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace VetWebApi.Repository
{
    public class Token:BaseRepository
    {
            /// <summary>
            /// Returns every column of the rows whose uid matches, so an unknown token gives an
            /// empty table rather than an error; the out text is set to empty before any work
            /// starts.
            /// </summary>
            public static DataTable getDataFromToken(string guid, out String exception)
            {

                using (SqlCommand cmd = new SqlCommand("select * from _mobileLogins where uid = @uid"))
                {

                    SqlConnection sqlCon = new SqlConnection();

                    exception = "";

                    try
                    {
                        cmd.Parameters.AddWithValue("@uid", guid);
                        cmd.CommandType = System.Data.CommandType.Text;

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
                        // The new message is the inner exception's full text when there is one and
                        // otherwise empty, while the caught exception is kept as the inner
                        // exception.
                        throw new Exception(source, ex);
                    }
                }
            }


            /// <summary>
            /// On success this returns the procedure's GUID in the default 36-character hyphenated
            /// form and empties the out text.
            /// </summary>
            public static String setAndGetToken(string pass, string dbName, string acUserId, string anHostId, string anDatabaseId, out String exception)
            {
                using (SqlCommand cmd = new SqlCommand("dbo._mobileLoginsAddToken"))
                {
                    SqlConnection sqlCon = new SqlConnection();

                    try
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@acDBName", dbName);
                        cmd.Parameters.AddWithValue("@acPasword", pass);
                        cmd.Parameters.AddWithValue("@acUserId", acUserId);
                        cmd.Parameters.AddWithValue("@anHostId", anHostId);
                        cmd.Parameters.AddWithValue("@anDatabaseId", anDatabaseId);
                        // The application name is fixed, so every token created here is tagged
                        // with the same app value.
                        cmd.Parameters.AddWithValue("@acApp", "VET");

                        cmd.Parameters.Add("@UNIQUEX", System.Data.SqlDbType.UniqueIdentifier).Direction = System.Data.ParameterDirection.Output;

                        sqlCon.ConnectionString = ConfigurationManager.ConnectionStrings["dbNeuromancer"].ConnectionString;
                        sqlCon.Open();
                        cmd.Connection = sqlCon;
                        cmd.ExecuteNonQuery();


                        // The output value is parsed through its string form; if the procedure
                        // leaves it NULL, DBNull gives an empty string, the Guid constructor
                        // throws a FormatException, and the catch below returns "null".
                        Guid g = new Guid(cmd.Parameters["@UNIQUEX"].Value.ToString());
                        exception = "";
                        return g.ToString();
                    }
                    catch (Exception ex)
                    {
                        // Failures are not thrown: the caller gets the literal string "null" and a
                        // message holding the exception text and stack trace.
                        exception = "Napaka pri setGetToken: " + ex.Message + ex.StackTrace + ";";

                        sqlCon.Close();
                        sqlCon.Dispose();
                        return "null";
                    }
                    finally
                    {
                        sqlCon.Close();
                        sqlCon.Dispose();
                    }

                }
            }

            /// <summary>
            /// Deletes the token row by uid and returns null on success; a uid with no row affects
            /// nothing and is not treated as an error.
            /// </summary>
            public static DataTable deleteToken(string uid, out String exception)
            {
                using (SqlCommand cmd = new SqlCommand("delete from _mobileLogins where uid = @uid"))
                {

                    SqlConnection sqlCon = new SqlConnection();

                    exception = "";

                    try
                    {
                        cmd.Parameters.AddWithValue("@uid", uid);
                        cmd.CommandType = System.Data.CommandType.Text;

                        sqlCon.ConnectionString = ConfigurationManager.ConnectionStrings["dbNeuromancer"].ConnectionString;
                        sqlCon.Open();
                        cmd.Connection = sqlCon;
                        cmd.ExecuteNonQuery();
                        sqlCon.Close();
                        sqlCon.Dispose();
                        return null;
                    }
                    catch (Exception ex)
                    {
                        String source = "";

                        if (ex.InnerException != null)
                            source = ex.InnerException.ToString();

                        sqlCon.Close();
                        sqlCon.Dispose();
                        throw new Exception(source, ex);
                    }
                }
            }

    }
}
