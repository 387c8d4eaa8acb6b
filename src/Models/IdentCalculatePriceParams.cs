/*
 * Input for a price calculation: an item ident, a float quantity and vetUuid.
 */
namespace VetWebApi.Models
{
    public class IdentCalculatePriceParams
    {
        public string acIdent { get; set; }
        public float anQty { get; set; }
        public string vetUuid { get; set; }    }
}
