/*
 * Three maximum values, held as strings, for insemination keys, certificate numbers and treatment
 * keys.
 */
namespace VetWebApi.Models
{
    public class InvoiceCertAndInvoiceNum
    {
        public string max_key_insemination { get; set; }
        public string max_cert_num { get; set; }
        public string max_key_treatment { get; set; }
    }
}
