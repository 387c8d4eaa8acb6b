/*
 * A flat treatment animal holding only identity, name and billing type; the Models.Treatment class
 * of the same name adds nested records.
 */
namespace VetWebApi.Models.Treatment.New
{
    using System.ComponentModel.DataAnnotations;

    public class TreatmentAnimal
    {
        public int anQID { get; set; }

        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        [MaxLength(20)]
        public string acAnimalID { get; set; }
        public string acName { get; set; }
        public string acBillingType { get; set; }
    }
}
