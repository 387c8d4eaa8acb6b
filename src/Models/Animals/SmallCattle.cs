/*
 * Extends Animal with a small-cattle numeric id held as text, a weight and a location.
 */
namespace VetWebApi.Models.Animals
{
    public class SmallCattle : Animal
    {
        public string acSmallCattleNumericID { get; set; }
        public double anSmallCattleWeight { get; set; }
        public string acSmallCattleLocation { get; set; }
    }
}
