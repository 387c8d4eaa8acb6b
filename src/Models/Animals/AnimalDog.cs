/*
 * Pairs a shared Animal record with its Dog-specific data.
 */
namespace VetWebApi.Models.Animals
{
    public class AnimalDog
    {
        public Animal animal { get; set; }
        public Dog dog { get; set; }
    }
}
