/*
 * Bundles the animal type, category and breed lists with the waiting notes, so one object carries
 * all four lists.
 */
using System.Collections.Generic;
using VetWebApi.Repository;
using VetWebApi.Repository.Animal;

namespace VetWebApi.Models
{
    public class Codebooks
    {
        public List<AnimalType> animalTypes { get; set; }
        public List<AnimalCategory> animalCategories { get; set; }
        public List<AnimalBreed> animalBreeds { get; set; }
        public List<WaiteNote> waiteNote { get; set; }
    }
}
