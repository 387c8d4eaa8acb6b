/*
 * Extends Animal with a numeric weight and passport number text.
 */
namespace VetWebApi.Models.Animals
{
    public class Cat : Animal
    {
        public double anCatWeight { get; set; }
        public string acCatPassportNum { get; set; }
    }
}
