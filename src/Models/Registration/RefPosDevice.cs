/*
 * Device and registration shapes. RefPosDevice is a device row and RefPosDeviceType pairs a type
 * code with a name. RegistrationData ties a device id and name to four document types and an id
 * code.
 */
using System.ComponentModel.DataAnnotations;
namespace VetWebApi.Models.Registration
{
    public class RefPosDevice
    {
        public int device_id { get; set; }
        public int device_uid { get; set; }
        public int device_number { get; set; }
        /// <summary>
        /// is_activated and is_master_device are strings while is_enabled is an int, so each flag
        /// has to be read in its own format.
        /// </summary>
        public string is_activated { get; set; }
        public string is_master_device { get; set; }
        public int is_enabled { get; set; }
    }

    public class RefPosDeviceType
    {
        public int DeviceTypeId { get; set; }
        public int DeviceTypeCode { get; set; }
        public string DeviceTypeName { get; set; }
    }

    public class RegistrationData
    {

        public string acDeviceID { get; set; }
        public string acDeviceName { get; set; }
        public string acDocTypeMobileInv { get; set; }
        public string acDocTypeIssue { get; set; }
        public string acDocTypeTreatment { get; set; }
        public string acCashDocType { get; set; }
        public string acIdCode { get; set; }
        /// <summary>
        /// Nullable, so it stays null when it is not set.
        /// </summary>
        public int? anUserDeac { get; set; }
    }
}
