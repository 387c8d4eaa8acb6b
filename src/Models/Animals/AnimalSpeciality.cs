/*
 * Speciality name with an integer active flag, extending BaseOfflineObject.
 */
namespace VetWebApi.Models.Animals
{
    public class AnimalSpeciality : BaseOfflineObject
    {
        public string acSpecialityName { get; set; }
        public int abIsActive { get; set; }
    }
}
