/*
 * Writes remote-support data: a satisfaction survey row, and the start of a support session
 * through a stored procedure. Both methods build their own connection from the dbNeuromancer
 * connection string instead of the one passed to the constructor. Each opens a transaction and
 * commits only when no exception was caught; otherwise the transaction is disposed uncommitted,
 * which rolls it back. Survey failures come back as false with an error string, while session
 * failures are rethrown as a new exception that carries that string.
 */
using Dapper;
using System;
using System.Configuration;
using System.Linq;
using VetWebApi.Models.RemoteHelp;
using System.Data.SqlClient;
using VetWebApi.Repository.Animal;
using System.Data;

namespace VetWebApi.Repository.RemoteHelp
{
    public class RemoteSupportRepository : BaseRepository
    {
        public RemoteSupportRepository(string sqlConnection) : base(sqlConnection) { }

        /// <summary>
        /// Returns true after the insert is committed. If the insert throws, it returns false with
        /// acError set to "error " plus the exception message and "; ". acError starts empty, so
        /// the commit check depends only on the catch.
        /// </summary>
        public bool setIslSurvey(ISLSurvey survey, out string acError)
        {
            acError = "";
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["dbNeuromancer"].ToString()))
            {
                connection.Open();
                using (SqlTransaction trans = connection.BeginTransaction())
                {
                    try
                    {
                        // AddWithValue infers each parameter's SQL type from the .NET value of the
                        // matching survey property.
                        using (SqlCommand cmd = new SqlCommand("INSERT INTO[weblogins].[dbo].[ISL_SURVEY]" +
                                          "([INT_ID],[SATISFACTION],[PROFESIONALISM],[SOLVED],[SUGGESTION])" +
                                          "VALUES" +
                                          "(@INT_ID,@SATISFACTION,@PROFESIONALISM,@SOLVED,@SUGGESTION)"))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.Connection = connection;
                            // The command must be enlisted in the transaction, because a command
                            // on a connection with an open transaction fails if its Transaction
                            // property is not set.
                            cmd.Transaction = trans;
                            cmd.Parameters.AddWithValue("@INT_ID", survey.INT_ID);
                            cmd.Parameters.AddWithValue("@SATISFACTION", survey.SATISFACTION);
                            cmd.Parameters.AddWithValue("@PROFESIONALISM", survey.PROFESIONALISM);
                            cmd.Parameters.AddWithValue("@SOLVED", survey.SOLVED);
                            cmd.Parameters.AddWithValue("@SUGGESTION", survey.SUGGESTION);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        acError = "error " + ex.Message + "; ";
                    }
                    // A non-empty acError here means the insert failed; leaving the using block
                    // without Commit rolls the transaction back on dispose.
                    if (string.IsNullOrEmpty(acError))
                    {
                        trans.Commit();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when acUserId is unknown; when the stored procedure fails, its error is
        /// thrown with the message kept in acError.
        /// </summary>
        public IslSession getIslSession(string decription, string acUserId)
        {
            string acError = "";
            IslSession islSession = new IslSession();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["dbNeuromancer"].ToString()))
            {
                connection.Open();
                using (SqlTransaction trans = connection.BeginTransaction())
                {
                    // The lookup passes the transaction for the same reason as the command below:
                    // the connection has an open transaction.
                    var user_id = connection.Query<string>(@"Select anuserid from _host_users where acuserid=@acUserId", new { acUserId = acUserId }
                       , transaction: trans).FirstOrDefault();
                    if (!string.IsNullOrEmpty(user_id))
                    {
                        var sql = "[weblogins].[dbo].[ISL_StartSession]";
                        DynamicParameters parameters = new DynamicParameters();
                        try
                        {
                            parameters.Add("iUser_id", user_id);
                            parameters.Add("cDescription", decription);
                            // iInt_id is declared as an Int64 output parameter and holds no value
                            // until the procedure has run.
                            parameters.Add("iInt_id", null, System.Data.DbType.Int64, System.Data.ParameterDirection.Output, 1024);
                            connection.Query(sql, param: parameters, transaction: trans, commandType: System.Data.CommandType.StoredProcedure);
                        }
                        catch (Exception ex)
                        {
                            acError = "error " + ex.Message + "; ";
                        }
                        if (string.IsNullOrEmpty(acError))
                        {
                            trans.Commit();
                            // The output value is read after the commit, as the Int64 it is declared.
                            islSession.anuserid = parameters.Get<long>("iInt_id").ToString();
                            return islSession;
                        }
                        // This path skips Commit, so disposing the transaction rolls back whatever
                        // the procedure did.
                        throw new Exception(acError);
                    }
                }
            }
            return null;
        }
    }
}
