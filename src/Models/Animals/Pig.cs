/*
 * Extends Animal with a weight and a location held as a string.
 */
namespace VetWebApi.Models.Animals
{
    public class Pig : Animal
    {
        public double anPigWeight { get; set; }
        public string anPigLocation { get; set; }
    }
}
