/*
 * Fiscal models for a document. MoveFiscal holds the device, numbers, codes, barcode, raw request
 * and response and any error for a required acKey of at most 13 characters, and
 * MoveFiscalisationRequest records one request and response exchange with its time and an integer
 * status.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Bill
{
    public class MoveFiscal
    {
        /// <summary>
        /// Required and MaxLength take effect only under data-annotation validation.
        /// </summary>
        [Required]
        [MaxLength(13)]
        public string acKey { get; set; }
        [MaxLength(20)]
        public string acWorkPlace { get; set; }
        public int anFiscalDevice { get; set; }
        public int anFiscalNumber { get; set; }
        public string acZIK { get; set; }
        public string acJIR { get; set; }
        [MaxLength(4)]
        public string acDocType { get; set; }
        public string acError { get; set; }
        public DateTime? adFiscalDate { get; set; }
        public string acFiscalDevice { get; set; }
        public string acBarcode { get; set; }
        public string acFiscalNumber { get; set; }
        public int anFiscVersion { get; set; }
        public int acYearInv { get; set; }
        public string acResponse { get; set; }
        public string acRequest { get; set; }
    }
    public class MoveFiscalisationRequest
    {
        public string acKey { get; set; }
        public DateTime adDateTime { get; set; }
        public string acRequest { get; set; }
        public string acResponse { get; set; }
        public string acError { get; set; }
        /// <summary>
        /// acStatus is an int, so it reads 0 when not set.
        /// </summary>
        public int acStatus { get; set; }
    }
}
