/*
 * Reads certificates and document-type lists from the database with Dapper, opening a fresh
 * connection from the base class for each call and disposing it before returning. The four
 * document-type queries share one pattern: a left join to the mobile-device link table keeps only
 * types with no link row in a given column. Only the certificate read is timed and logged.
 */
using Dapper;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VetWebApi.Models;
using VetWebApi.Models.Document;

namespace VetWebApi.Repository.Document
{
    public class DocumentRepository : BaseRepository
	{
		public DocumentRepository(string sqlConnectionString) : base(sqlConnectionString)
		{
		}

		/// <summary>
		/// Returns rows from group 102 with the certificate binary passed through a database
		/// function for Base64 output.
		/// </summary>
		public IEnumerable<Certificate> GetCertificate()
		{
			using (var sqlConnection = GetOpenConnection())
			{
                var cQuery = @"SELECT [dbo].[fPA_BinaryToBase64](acCertificate) as acCertificate,
                                acNote, acIssuerName, acState, acSerialNumber, anQID, acLabel
                         FROM tPA_Certificates
                         WHERE anGroupSub = 102";

                // Timing and outcome are collected here so the finally block can log them whether
                // the query succeeds or throws.
                var stopwatch = Stopwatch.StartNew();
                string exceptionMessage = null;
                bool success = false;

                try
                {
                    // ToList runs the query fully while the connection is still open inside the
                    // using block.
                    var result = sqlConnection.Query<Certificate>(cQuery).ToList();
                    success = true;
                    return result;
                }
                catch (System.Exception ex)
                {
                    exceptionMessage = ex.Message;
                    // The message is kept for the log, and the original exception still propagates
                    // to the caller.
                    throw;
                }
                finally
				{
                    stopwatch.Stop();
                    // Runs on both success and failure. It reuses the same open connection, so it
                    // must stay inside the using block.
                    DbLogger.LogToDb(sqlConnection, "GetCertificate", stopwatch.ElapsedMilliseconds, exceptionMessage, success);
                }
            }
		}

		/// <summary>
		/// Lists treatment-set types that no mobile-device link row uses as its treatment type.
		/// </summary>
		public IEnumerable<ShortDocType> GetTreatmentDocType()
		{
			using (var sqlConnection = GetOpenConnection())
			{
				var sql = @"select acDocType, acName 
								from tPA_SetDocType a
								Left join tVT_LinkMobileDevices b on a.acDocType = b.acDocTypeTreatment
								where b.acDocTypeTreatment is null
								and a.acType = 'V' and acSetOf = 'T'";

				// Dapper buffers results by default, so the rows are already read when the
				// connection is disposed on return.
				return sqlConnection.Query<ShortDocType>(sql);
			}
		}

		public IEnumerable<ShortDocType> GetInvoiceDocType()
		{
			using (var sqlConnection = GetOpenConnection())
			{
				var sql = @"select acDocType, acName 
								from tPA_SetDocType a
								Left join tVT_LinkMobileDevices b on a.acDocType = b.acDocTypeMobileInv
								where b.acDocTypeMobileInv is null
								and acSetOf = 'F'
								and a.acType = 'M'";

				return sqlConnection.Query<ShortDocType>(sql);
			}
		}

		public IEnumerable<ShortDocType> GetIssueDocType()
		{
			using (var sqlConnection = GetOpenConnection())
			{
				var sql = @"select acDocType, acName 
								from tPA_SetDocType a
								Left join tVT_LinkMobileDevices b on a.acDocType = b.acDocTypeIssue
								where b.acDocTypeIssue is null
								and acSetOf = 'F'
								and a.acType = 'I'
								and a.acIsInternalMovmnt = 'T'
								and a.acIsDoc = 'F'";

				return sqlConnection.Query<ShortDocType>(sql);
			}
		}

		/// <summary>
		/// The second join to tPA_SetDocType does not filter rows, because its condition is
		/// commented out. Any match can repeat a row, and distinct collapses those repeats.
		/// </summary>
		public IEnumerable<ShortDocType> GetCashRegDocType()
		{
			using (var sqlConnection = GetOpenConnection())
			{
				var sql = @"select distinct a.acDocType, a.acName 
								from tPA_SetDocType a
								Left join tVT_LinkMobileDevices b on a.acDocType = b.acCashDocType
								left join tPA_SetDocType c on a.acDocType = c.acDocTypeCashReg
								where b.acCashDocType is null --and c.acDocType is null
								and a.acSetOf = 'B'
								and a.acType = 'P'";

				return sqlConnection.Query<ShortDocType>(sql);
			}
		}

	}
}
