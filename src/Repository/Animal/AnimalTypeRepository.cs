/*
 * Repository class that adds no members to BaseRepository.
 */
using VetWebApi.Models;

namespace VetWebApi.Repository.Animal
{
    public class AnimalTypeRepository : BaseRepository
    {
       
    }
}
