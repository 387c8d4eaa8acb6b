/*
 * Pairs a registered user value with a serial number, both as plain strings.
 */
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.LicenseModel
{
    public class RegUser
    {
        public string acRegUser { get; set; }
        public string acSerialNo { get; set; }
    }
}
