/*
 * Writes a batch of report-log entries inside one transaction, so the batch is committed all
 * together or not at all. The database assigns the user column through its own function, not from
 * the entry.
 */
using Dapper;
using System.Collections.Generic;
using System.Data.SqlClient;
using VetWebApi.Models.GDPR;


namespace VetWebApi.Repository.Invoice
{
    public class GDPRRepository : BaseRepository
    {

        public GDPRRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        internal bool Insert(IEnumerable<GDPRLog> logList, out string cError)
        {
            // The out value is set before any work. If an insert throws, the exception propagates
            // and the caller never reads this value.
            cError = "";
            string query = @"INSERT INTO [dbo].[tPA_ReportLog]
                                     ([adTime]
                                     ,[anUserId]
                                     ,[acParameters]
                                     ,[acType]
                                     ,[acObjectName]
                                     ,[acQIds]
                                     ,[acHostName])
                               VALUES
                                     (@adTime
                                     ,dbo.fPA_UserGetCurrentUserId()
                                     ,@acParameters
                                     ,@acType
                                     ,@acObjectName
                                     ,@acQIds
                                     ,@acHostName)";

            using (SqlConnection sqlConnection = GetOpenConnection())
            using (var transaction = sqlConnection.BeginTransaction())
            {
                // An empty list inserts nothing, commits an empty transaction and still returns
                // true.
                foreach (var item in logList)
                {
                    // The transaction must be passed to each Execute. SqlClient rejects commands
                    // on a connection that has a pending local transaction unless they are
                    // enlisted in it.
                    sqlConnection.Execute(query, new
                    {
                        adTime = item.adTime,
                        acParameters = item.acParameters,
                        acType = item.acType,
                        acObjectName = item.acObjectName,
                        acQIds = item.acQIds,
                        acHostName = item.acHostName,
                    }, transaction);

                }

                // Reached only after every insert succeeds. If an exception skips it, disposing
                // the transaction rolls back the earlier inserts.
                transaction.Commit();
                return true;
            }
        }
    }
}
