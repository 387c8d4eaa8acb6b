/*
 * Certificate entry with a label, content, note, issuer, state and serial number, keyed by anQID.
 * It does not derive from BaseOfflineObject.
 */
namespace VetWebApi.Models
{
    public class Certificate
    {
        public int anQID { get; set; }
        public string acLabel { get; set; }
        public string acCertificate { get; set; }
        public string acNote { get; set; }
        public string acIssuerName { get; set; }
        public string acState { get; set; }
        public string acSerialNumber { get; set; }
    }
}
