/*
 * Links an animal acId to a certificate number and a date, all held as strings.
 */
namespace VetWebApi.Models
{
    public class AnimalInseminationNumbers
    {
        public string acId { get; set; }
        public string unInsemCertNum { get; set; }
        public string adDate { get; set; }
    }
}
