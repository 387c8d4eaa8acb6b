/*
 * Writes one text entry, prefixed with "FA: ", into a host log table and returns whatever rows the
 * command produces as a DataTable.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace VetWebApi.Repository
{
    public class Log:BaseRepository
    {
        public static DataTable InsertLog(string text)
        {

            // GETDATE() stamps the row with the database server's clock, not this process's clock.
            SqlCommand cmd = new SqlCommand("INSERT INTO [Hermes].[dbo].[_HOST_Log]\r\n           ([adDate]\r\n           ,[acCommand])\r\n            VALUES\r\n           (GETDATE()\r\n           ,@text)");
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.Parameters.AddWithValue("@text", "FA: "+text);

            DataTable table = new DataTable();
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["dbNeuromancer"].ConnectionString);
            try
            {

                conn.Open();
                cmd.Connection = conn;
                // The INSERT has no OUTPUT clause, so the loaded table is expected to come back
                // empty.
                table.Load(cmd.ExecuteReader());

               
            }
            catch (Exception ex)
            {

                if (cmd != null)
                    cmd.Dispose();
                if (conn != null)
                    conn.Close();
                // The rethrown ApplicationException carries only the inner exception's message
                // when there is one, otherwise the outer message, and the original exception is
                // not attached.
                throw new System.ApplicationException(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (conn != null)
                    conn.Close();
            }

            return table;


        }
    }
}
