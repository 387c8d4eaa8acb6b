/*
 * Describes a license: its demo flag, quantities, expiry date and descriptive text.
 */
namespace VetWebApi.Models
{
    using System;
    using System.Runtime.Serialization;

    public class License
    {
        public bool isDemo { get; set; }

        /// <summary>
        /// Both code fields carry IgnoreDataMember, so serializers that honour that attribute leave
        /// them out of the output, while server code can still read them.
        /// </summary>
        [IgnoreDataMember]
        public string acCode { get; set; }

        [IgnoreDataMember]
        public string acDecryptedCode { get; set; }

        public int quantity { get; set; }
        public DateTime expirationDate { get; set; }
        public string licenseStatus { get; set; }
        public string licenseType { get; set; }
        public string licenseName { get; set; }
        public string licenseDescription { get; set; }
        public int currentQuantity { get; set; }
    }
}
