/*
 * Links a row addressed by acKey, anNo and anSubNo, the fields that also address a
 * TreatmentAnimalBilling, to a row addressed by acLnkKey and anLnkNo.
 */
namespace VetWebApi.Models.Treatment
{
    using System.ComponentModel.DataAnnotations;

    public class LinkTreatmentAnimalBillingMoveItem
    {
        public int anQID { get; set; }
        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        public int anSubNo { get; set; }
        [MaxLength(13)]
        public string acLnkKey { get; set; }
        public int anLnkNo { get; set; }
    }
}
