/*
 * Pairs a shared Animal record with its SmallCattle-specific data.
 */
namespace VetWebApi.Models.Animals
{
    public class AnimalSmallCattle
    {
        public Animal animal { get; set; }
        public SmallCattle smallCattle { get; set; }
    }
}
