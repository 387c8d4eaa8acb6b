/*
 * Declares the animal breed model, keyed by type, category and breed ids, and a repository class
 * that adds no members to BaseRepository.
 */
using VetWebApi.Models;

namespace VetWebApi.Repository.Animal
{
    public class AnimalBreed : BaseOfflineObject
    {
        public int anTypeID { get; set; }
        public int anCategoryID { get; set; }
        public int anBreedID { get; set; }
        public string acName { get; set; }
    }

    public class AnimalBreedRepository : BaseRepository
    {
       
    }
}
