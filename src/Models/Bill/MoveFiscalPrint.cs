/*
 * Print record for a fiscal document: id, optional time, user id and the required acKey of up to
 * 13 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Bill
{
    public class MoveFiscalPrint
    {
        public int anQId { get; set; }
        public DateTime? adTime { get; set; }
        public int anUserId { get; set; }
        [Required]
        [MaxLength(13)]
        public string acKey { get; set; }
    }
}
