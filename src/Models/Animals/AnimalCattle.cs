/*
 * Pairs a shared Animal record with its Cattle-specific data.
 */
namespace VetWebApi.Models.Animals
{
    public class AnimalCattle
    {
        public Animal animal { get; set; }
        public Cattle cattle { get; set; }
    }
}
