/*
 * Gives the tests the vet's login and the two database names from environment variables with
 * fallbacks, and runs SQL directly against a named database. Each Execute or Query call opens its
 * own connection from the SQL_SA connection string with only the catalog replaced, runs one Dapper
 * call and disposes the connection, so no connection or transaction is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace VetWebApi.Tests
{
    /// <summary>
    /// Seeds and reads rows through the SQL Server stand-in, as its sysadmin login.
    /// </summary>
    public static class Db
    {
        public static readonly string User = Environment.GetEnvironmentVariable("VET_USER") ?? "vet";
        public static readonly string Password = Environment.GetEnvironmentVariable("VET_PASSWORD") ?? "vet";
        public static readonly string Erp = Environment.GetEnvironmentVariable("VET_DATABASE") ?? "VetErp";
        public static readonly string Erp2 = Environment.GetEnvironmentVariable("VET_DATABASE2") ?? "VetErp2";
        /// <summary>
        /// There is no fallback here, so the connection string comes only from the environment.
        /// </summary>
        private static readonly string Sa = Environment.GetEnvironmentVariable("SQL_SA");

        public static int Execute(string database, string sql, object param = null)
        {
            using (var connection = Open(database)) { return connection.Execute(sql, param); }
        }

        public static List<T> Query<T>(string database, string sql, object param = null)
        {
            // ToList reads all the rows before the using block disposes the connection.
            using (var connection = Open(database)) { return connection.Query<T>(sql, param).ToList(); }
        }

        public static string DbId(string database)
        {
            // sysdatabases.dbid is a smallint, hence short, and it is answered as text.
            return Query<short>("master", "select dbid from sys.sysdatabases where name = @database", new { database }).Single().ToString();
        }

        private static SqlConnection Open(string database)
        {
            var connection = new SqlConnection(new SqlConnectionStringBuilder(Sa) { InitialCatalog = database }.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
