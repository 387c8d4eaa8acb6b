/*
 * Extends Animal with a bull-mother flag stored as a string.
 */
namespace VetWebApi.Models.Animals
{
    public class Cattle : Animal
    {
        public string acCattleIsBullMother { get; set; }
    }
}
