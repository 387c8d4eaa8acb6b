/*
 * Result that pairs an item ident with its computed price as a double.
 */
namespace VetWebApi.Models
{
    public class IdentCalculatedPrice
    {
        public string acIdent { get; set; }
        public double anCalculatedPrice { get; set; }
    }
}
