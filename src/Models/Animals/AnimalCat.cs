/*
 * Pairs a shared Animal record with its Cat-specific data.
 */
namespace VetWebApi.Models.Animals
{
    public class AnimalCat
    {
        public Animal animal { get; set; }
        public Cat cat { get; set; }
    }
}
