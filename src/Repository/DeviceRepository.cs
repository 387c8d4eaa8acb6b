/*
 * Writes and checks device registrations in tVT_LinkMobileDevices through Dapper, with each call
 * on its own connection.
 */
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using VetWebApi.Models.Registration;

namespace VetWebApi.Repository
{
    /// <summary>
    /// The vet's mobile devices in tVT_LinkMobileDevices, one row per device id. A device is
    /// active until a user deactivates it (anUserDeac set).
    /// </summary>
    public class DeviceRepository : BaseRepository
    {
        public DeviceRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        /// <summary>
        /// Upserts by acDeviceID in one batch. An existing row has every field overwritten,
        /// anUserDeac included, so registering again with a null anUserDeac makes the device active
        /// again. On both paths anUserIns gets the current database user from
        /// fPA_UserGetCurrentUserId.
        /// </summary>
        public bool registerDevice(RegistrationData register, out string error)
        {
            error = "";
            try
            {
                using (SqlConnection connection = GetOpenConnection())
                {
                    string sql = @"IF EXISTS (SELECT 1 FROM tVT_LinkMobileDevices WHERE acDeviceID = @acDeviceID)
                                       UPDATE tVT_LinkMobileDevices SET acDeviceName = @acDeviceName, acDocTypeMobileInv = @acDocTypeMobileInv,
                                              acDocTypeIssue = @acDocTypeIssue, acDocTypeTreatment = @acDocTypeTreatment, acCashDocType = @acCashDocType,
                                              acIdCode = @acIdCode, anUserDeac = @anUserDeac, anUserIns = dbo.fPA_UserGetCurrentUserId()
                                        WHERE acDeviceID = @acDeviceID
                                   ELSE
                                       INSERT INTO tVT_LinkMobileDevices (acDeviceID, acDeviceName, acDocTypeMobileInv, acDocTypeIssue, acDocTypeTreatment, acCashDocType, acIdCode, anUserDeac, anUserIns)
                                       VALUES (@acDeviceID, @acDeviceName, @acDocTypeMobileInv, @acDocTypeIssue, @acDocTypeTreatment, @acCashDocType, @acIdCode, @anUserDeac, dbo.fPA_UserGetCurrentUserId())";
                    // Dapper binds each @name to the property of register with the same name.
                    connection.Execute(sql, register);
                    return true;
                }
            }
            catch (SqlException ex)
            {
                // Only a SqlException becomes false with its message; any other exception reaches
                // the caller.
                error = ex.Message;
                return false;
            }
        }

        public bool isDeviceActive(string uuid)
        {
            using (SqlConnection connection = GetOpenConnection())
            {
                // COUNT(*) always returns one row, so First() cannot throw; an unknown uuid and a
                // deactivated device both give 0 and so false.
                return connection.Query<int>("SELECT COUNT(*) FROM tVT_LinkMobileDevices WHERE acDeviceID = @uuid AND anUserDeac IS NULL", new { uuid }).First() > 0;
            }
        }
    }
}
