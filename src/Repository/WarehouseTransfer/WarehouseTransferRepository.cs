/*
 * Moves stock items and their serial numbers between warehouses by loading them into session temp
 * tables and calling a transfer stored procedure inside one transaction. The caller's mobile data,
 * looked up by uuid, supplies the issuing and receiving warehouses, the document type, the user
 * and the department. transferIdent creates the temp tables, fills them through the insert
 * helpers, and runs the procedure. It commits only when the procedure's error text is empty, and
 * outcomes are logged through DbLogger with the elapsed time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Dapper;
using VetWebApi.Models;
using VetWebApi.Models.PeopleAndSubject;
using System.Data.SqlClient;
using System.Data;
using VetWebApi.Models.WarehouseTransfer;

namespace VetWebApi.Repository.WarehouseTransfer
{
    class WarehouseTransferRepository : BaseRepository
    {
        /// <summary>
        /// The connection string goes to the BaseRepository constructor, from which
        /// GetOpenConnection below is inherited.
        /// </summary>
        public WarehouseTransferRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        public bool transferIdent(WarehouseTransferList idents, String uuid, out string cError)
        {
            cError = "";
            string logText = null;
            bool logResult = false;

            using (SqlConnection conn = GetOpenConnection())
            {
                // The timer starts before the lookup, so logged times cover reading the mobile
                // data as well as the transaction.
                var timer = Stopwatch.StartNew();
                try
                {
                    
                    // First() throws when no row comes back for this uuid; that happens before any
                    // transaction exists and is logged by the outer catch.
                    Veterinarian veterinarian = conn.Query<Veterinarian>("select * from fVT_GEtMobileData((select dbo.fPA_UserGetCurrentUserId()),@uuid)", new { uuid = uuid }).First();
                    using (SqlTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            string query = "pVT_CreateTransferMobile";
                            bool isUnicode = getIsUnicode();
                            // The temp tables belong to this connection's session, so the
                            // procedure called on the same connection can see them; they must
                            // exist before the inserts that follow.
                            createTempTables(conn, trans, isUnicode);
                            insertIntoTempTables(idents, conn, trans);
                           
                            DynamicParameters p = new DynamicParameters();
                            p.Add("@cError", null, DbType.String, ParameterDirection.Output, 4000);
                            // The sizes 30, 30 and 4 are the declared parameter lengths, and
                            // longer input strings are cut to those lengths.
                            p.Add("@cIssuer", veterinarian.acVetWarehouseTransfer, DbType.String, ParameterDirection.Input, 30);
                            p.Add("@cReceiver", veterinarian.acMobileInvWarehouse, DbType.String, ParameterDirection.Input, 30);
                            p.Add("@cTranDocType", veterinarian.acVetDocTypeTransfer, DbType.String, ParameterDirection.Input, 4);
                            // Only the date part of local time is passed, so the document is dated
                            // at midnight of the current day.
                            p.Add("@dDate", DateTime.Now.Date, DbType.DateTime, ParameterDirection.Input, null);
                            p.Add("@anUserId", veterinarian.anUserId, DbType.Int32, ParameterDirection.Input, null);
                            p.Add("@cDept", veterinarian.acDept, DbType.String, ParameterDirection.Input, null);

                            conn.Query<TransferItem>("select * from #lVT_TransferItem", null, trans);
                            conn.Query<TransferItemSerialNo>("select * from #lVT_TransferItemSerialNo", null, trans);
                            conn.Query(query, p, trans, commandType: CommandType.StoredProcedure);

                            cError = p.Get<string>("@cError");
                            logText = cError;

                            // As in the owner procedure, a null or empty error text means success,
                            // and the return value and cError tell the caller which case applied.
                            if (String.IsNullOrEmpty(cError))
                            {
                                trans.Commit();
                                logResult = true;
                                return true;
                            }

                            trans.Rollback();
                            logResult = false;
                            return false;
                        }
                        catch (Exception ex)
                        {
                            // An exception rolls back here; an error text from the procedure is
                            // rolled back above, so the log below never runs in a pending transaction.
                            trans.Rollback();
                            cError = ex.Message;
                            logText = ex.Message;
                            logResult = false;
                            return false;
                        }
                        finally
                        {
                            timer.Stop();
                            // This runs after either return above, so each outcome inside the
                            // transaction writes one log entry; on commit the logged text is the
                            // procedure's null or empty error.
                            DbLogger.LogToDb(conn, "Transfer_Ident", timer.ElapsedMilliseconds, logText, logResult);
                        }
                    }
                }
            catch (Exception ex)
                {
                    // Reached when the mobile-data lookup or BeginTransaction fails, or when
                    // something thrown inside the transaction block escapes it, and the entry is
                    // logged with false.
                    cError = ex.Message;
                    logText = ex.Message;
                    timer.Stop();
                    DbLogger.LogToDb(conn, "Transfer_Ident", timer.ElapsedMilliseconds, logText, false);
                    return false;
                }
            }
        }




        /// <summary>
        /// When isUnicode is true the script is passed through replaceTextForUnicode before it
        /// runs. The column widths bound the data, so for example an acIdent longer than 16
        /// characters makes its insert fail.
        /// </summary>
        private bool createTempTables(SqlConnection conn, SqlTransaction trans, bool isUnicode)
        {
            string query = @"CREATE TABLE #lVT_TransferItem(
                                    [acIdent] [varchar](16) NOT NULL,
                                    [acName] [varchar](80) NOT NULL,
                                    [anQty] [float] NULL,
                                    [anValue] [float] NULL,
                                    [acUM] [varchar](3) NOT NULL)

                                    CREATE TABLE #lVT_TransferItemSerialNo(
                                    [acIdent] [varchar](16) NOT NULL,
                                    [anQty] [float] NULL,
                                    [acSerialno] [varchar](125) NOT NULL,
                                    [adDateDue] [datetime] NULL)";


            if (isUnicode)
            {
                query = replaceTextForUnicode(query);
            }

            conn.Query(query, null, trans);

            return true;
        }



        /// <summary>
        /// Inserts each item and then its serial numbers in list order; an item with an empty
        /// serial list adds only the item row.
        /// </summary>
        private void insertIntoTempTables(WarehouseTransferList transfer, SqlConnection conn, SqlTransaction trans)
        {

            for (int i = 0; i < transfer.idents.Count(); i++)
            {
                WarehouseTransferWrapper transferWrapper = transfer.idents.ElementAt(i);

                insertIntoTempTransferItem(transferWrapper.transferItem, conn, trans);

                for (int j = 0; j < transferWrapper.transferItemSerialNo.Count(); j++)
                {
                    TransferItemSerialNo serialNo = transferWrapper.transferItemSerialNo.ElementAt(j);
                    insertIntoTempTransferItemSerialNo(serialNo, conn, trans);
                }
            }

        }

        private void insertIntoTempTransferItem(TransferItem transferItem, SqlConnection conn, SqlTransaction trans)
        {
            // SELECT TOP(1) with no FROM yields one row of parameter values, so each call inserts
            // one row, with Dapper binding the parameters from TransferItem properties of the same
            // names.
            string query = @"INSERT INTO [#lVT_TransferItem]
                                                            ([acIdent]
                                                            ,[acName]
                                                            ,[anQty]
                                                            ,[anValue]
                                                            ,[acUM]
							                                )
                                                     SELECT TOP(1)
							                                 @acIdent
							                                ,@acName
							                                ,@anQty
							                                ,@anValue 
							                                ,@acUM
							                                ";
            conn.Execute(query, transferItem, trans);
        }

        private void insertIntoTempTransferItemSerialNo(TransferItemSerialNo transferItemSerialNo, SqlConnection conn, SqlTransaction trans)
        {
            // Uses the same one-row pattern, taking acIdent, anQty, acSerialNo and adDateDue from
            // the object by name; a serial number longer than 125 characters makes the insert
            // fail.
            string query = @"INSERT INTO [#lVT_TransferItemSerialNo]
                                                            ([acIdent]
                                                            ,[anQty]
                                                            ,[acSerialNo]
                                                            ,[adDateDue]
							                                )
                                                     SELECT TOP(1)
							                                 @acIdent
							                                ,@anQty
							                                ,@acSerialNo
							                                ,@adDateDue
							                                ";
            conn.Execute(query, transferItemSerialNo, trans);
        }


    }
}
