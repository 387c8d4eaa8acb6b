/*
 * License enums plus a status holder. Each enum member has an explicit number, so reordering the
 * members keeps the integers unchanged. Value 0 is what a new field or property of that enum type
 * holds. LicenseStatusData combines a status, an expiry date and a type.
 */
using System;

namespace VetWebApi.Models.LicenseModel
{
    public class LicenseData
    {
        public enum LicenseChangeType
        {
            None = 0,
            NewLicense = 1,
            QuantityIncrease = 2,
            QuantityDecrease = 3
        }

        public enum LicenseStatus
        {
            /// <summary>
            /// Empty is 0, so an unset LicenseStatus reads as Empty and not as Valid.
            /// </summary>
            Empty = 0,
            Valid = 1,
            Invalid = 2,
            Expired = 3,
            Blocked = 4,
            Conflict = 5,
            Tampered = 6,
            OverLimit = 7
        }

        public enum LicenseType
        {
            NULL = 0,
            DEMO = 1,
            PARA = 2,
            PARC = 3,
            PARF = 4
        }

        public enum LicenseLocalization
        {
            HR = 0,
            SI = 1
        }

        public enum LicenseTypeFarmer
        {
            UNKNOWN = 0,
            PAFK = 1,
            PAFE = 2,
            PAFD = 3,
            PAFN = 4,
            PAFG = 5,
            PAFC = 6,
            PAFJ = 7,
            PAFI = 8,
            PAFB = 9,
            PAMF = 10,
            PAVC = 11,
            PAVM = 12,
            PACS = 13
        }

        /// <summary>
        /// A new instance holds Empty, DateTime.MinValue and NULL until assigned; because it is
        /// nested, code outside reaches it as LicenseData.LicenseStatusData.
        /// </summary>
        public class LicenseStatusData
        {
            public LicenseStatus LicenseStatus { get; set; }
            public DateTime ExpirationDate { get; set; }
            public LicenseType LicenseType { get; set; }
        }
    }
}
