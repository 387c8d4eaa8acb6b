/*
 * Creates an animal owner through a stored procedure inside a transaction. The transaction is
 * committed only when the procedure's output error text comes back null or empty. A timing row is
 * then written to a log table on the same connection. The owner's fields are passed one to one as
 * named procedure parameters, and the error text is handed back to the caller through the out
 * parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using VetWebApi.Models;
using VetWebApi.Models.PeopleAndSubject;
using Dapper;

namespace VetWebApi.Repository
{
    public partial class OwnerRepository : BaseRepository
    {
        internal bool InsertOwner(Owner o, out string cError)
        {
            using (SqlConnection conn = GetOpenConnection())
            using (SqlTransaction trans = conn.BeginTransaction())
            {
                string query = "pVT_CreateAnimalOwner";

                // A null code is replaced by an empty string before binding, so the procedure
                // receives '' rather than a database NULL for this parameter.
                if (o.acCode == null)
                    o.acCode = "";

                DynamicParameters p = new DynamicParameters(new
                {
                    @p_anID = o.anQId,
                    @p_acSubject = o.acSubject,
                    @p_cName = o.acName,
                    @p_cSurname = o.acSurname,
                    @p_cCountry = o.acCountry,
                    @p_cCurrency = o.acCurrency,
                    @p_cPost = o.acPost,
                    @p_cMunicipCode = o.acMunicipCode,
                    @p_dBDay = o.adBDay,
                    @p_cIdentityNo = o.acIdentityNo,
                    @p_cRSBAInDistriktBuyer = o.acRSBAInDistriktBuyer,
                    @p_cFax = o.acFax,
                    @p_lbMailOptIn = o.abMailOptIn,
                    @p_cGMID = o.acGMID,
                    @p_cPhone = o.acPhone,
                    @p_cEmail = o.acEmail,
                    @p_cVATCodePrefix = o.acVATCodePrefix,
                    @p_cCode = o.acCode,
                    @p_cRegNo = o.acRegNo,
                    @p_cWayOfSale = o.acWayOfSale,
                    @p_cPIN = o.acPIN,
                    @p_cPINCodePrefix = o.acPINCodePrefix,
                    @p_cActive = o.acActive,
                    @p_lbPhone1OptIn = o.abPhone1OptIn,
                    @p_lbPhone2OptIn = o.abPhone2OptIn,
                    @p_mNote = o.acNote,
                    @p_cAddress = o.acAddress,
                    @p_cNaturalPerson = o.acNaturalPerson,
                    @p_cPlaceCode = o.acPlaceCode
                });

                // The procedure reports failure through this output parameter; 4000 is its
                // declared size, so a longer message is cut to that length.
                p.Add("@p_cError", null, DbType.String, ParameterDirection.Output, 4000);

                // Only the procedure call is timed, and the elapsed milliseconds are logged as
                // text such as "125ms".
                var timer = Stopwatch.StartNew();
                conn.Query(query, p, trans, commandType: CommandType.StoredProcedure);
                timer.Stop();
                long ms = timer.ElapsedMilliseconds;


                cError = p.Get<string>("@p_cError");

                // Null and "" both count as success; any other text, even a single space, counts
                // as failure.
                var result = String.IsNullOrEmpty(cError);

                // On failure the transaction is rolled back, so the log row below is kept.
                if (result)
                    trans.Commit();
                else
                    trans.Rollback();

                var logQuery = @"
                            INSERT INTO tVT_Log (adFieldDA, acFieldSA, acFieldSB, acFieldSC, acFieldSD)
                            VALUES (@adFieldDA, @acFieldSA, @acFieldSB, @acFieldSC, @acFieldSD)";

                // The transaction has already completed here, so this insert runs against a
                // finished transaction and is kept on its own.
                conn.Execute(logQuery, new
                {
                    adFieldDA = DateTime.Now,
                    acFieldSA = "InsertOwner",
                    acFieldSB = string.Format("{0}ms", ms),
                    acFieldSC = cError,
                    acFieldSD = result.ToString()
                }, trans);

                // The returned flag is the same value that was logged, and it is true exactly when
                // cError is null or empty.
                return result;
            }
        }
    }
}
