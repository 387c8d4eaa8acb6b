/*
 * Pairs a shared Animal record with its Hoofed-specific data.
 */
namespace VetWebApi.Models.Animals
{
    public class AnimalHoofed
    {
        public Animal animal { get; set; }
        public Hoofed hoofed { get; set; }
    }
}
