/*
 * Pairs a shared Animal record with its Pig-specific data.
 */
namespace VetWebApi.Models.Animals
{
    public class AnimalPig
    {
        public Animal animal { get; set; }
        public Pig pig { get; set; }
    }
}
