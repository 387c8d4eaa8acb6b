/*
 * Joins two records through two keys of up to 13 characters, each paired with an int number, plus
 * its own anQID.
 */
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Register
{
    public class LinkMoveCashReg
    {
        public int anQID { get; set; }
        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        [MaxLength(13)]
        public string acLnkKey { get; set; }
        public int anLnkNo { get; set; }
    }
}
