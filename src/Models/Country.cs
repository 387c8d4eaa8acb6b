/*
 * Country with its currency, identified by anQId.
 */
namespace VetWebApi.Models
{
    public class Country : BaseOfflineObject
    {
        public int anQId { get; set; }
        public string acCountry { get; set; }
        public string acCurrency { get; set; }
    }
}
