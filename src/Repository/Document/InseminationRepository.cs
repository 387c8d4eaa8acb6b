/*
 * Reads insemination reference data for device sync. It returns bull names, pig names and bull
 * semen serial numbers changed within a sync window, plus the numbers already used by a clerk's
 * mobile device. Each method opens its own connection through the base class, runs one Dapper
 * query and returns the mapped rows. No state is kept between calls.
 */
using Dapper;
using System.Collections.Generic;
using System.Data.SqlClient;
using VetWebApi.Models.Treatment;
using VetWebApi.Repository.Animal;
using VetWebApi.Models.Animals;

namespace VetWebApi.Repository.Document
{
    public class InseminationRepository : BaseRepository
    {
        public InseminationRepository(string sqlConnectionString) : base(sqlConnectionString)
        {
        }


        /// <summary>
        /// BETWEEN includes both bounds, so a row changed exactly at timeToSync comes back here and
        /// again in a later sync that starts at that instant. Dapper buffers rows by default, so
        /// the list is filled before the using block disposes the connection.
        /// </summary>
        public IEnumerable<BullName> GetAllInsemBulls(VetWebApi.Models.SyncTime syncTime)
        {

            using (SqlConnection connection = GetOpenConnection())
            {
                string sql = @"select * from [dbo].[vVT_BullName]
                                where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                var bulls = connection.Query<BullName>(sql, new { syncTime.timeFromSync, syncTime.timeToSync });
                return bulls;
            }
        }

        /// <summary>
        /// Rows from the pig view are mapped into BullName, so the view's column names must match
        /// that type's property names.
        /// </summary>
        public IEnumerable<BullName> GetAllInsemPigs(VetWebApi.Models.SyncTime syncTime)
        {

            using (SqlConnection connection = GetOpenConnection())
            {
                string sql = @"select * from [dbo].[vVT_PigName]
                                where adTimeChg BETWEEN @timeFromSync AND @timeToSync";
                var pigs = connection.Query<BullName>(sql, new { syncTime.timeFromSync, syncTime.timeToSync });
                return pigs;
            }
        }

        public IEnumerable<InseminationUsedNumbers> GetUsedNumbers(int anClerk)
        {

            using (SqlConnection connection = GetOpenConnection())
            {
                // The device id comes from a scalar subquery. With no link row for the clerk it is
                // NULL, and with more than one row SQL Server raises an error.
                string sql = "SELECT * FROM dbo.fVT_GEtMobileInsemGOs(@anClerk, (select acDeviceID from tvt_linkmobiledevices where anUserIns = @anClerk))";
                var usednumbers = connection.Query<InseminationUsedNumbers>(sql, new { anClerk });
                return usednumbers;
            }
        }

        internal IEnumerable<BullSemenSerialNo> GetAllInsemBullsSemen(VetWebApi.Models.SyncTime syncTime)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                // Rows are sorted by acIdent descending, then by acBullSemSerNo descending within
                // each acIdent.
                string sql = @"SELECT
		                                [acIdent],
		                                [acBullSemSerNo],
		                                [anQId]
	                                FROM dbo.tVT_BullSemenSerialno 
	                                WHERE adTimeChg BETWEEN @timeFromSync AND @timeToSync
	                                ORDER BY acIdent DESC,acBullSemSerNo DESC";
                var bulls = connection.Query<VetWebApi.Models.Animals.BullSemenSerialNo>(sql, new { syncTime.timeFromSync, syncTime.timeToSync });
                return bulls;
            }
        }
    }
}
