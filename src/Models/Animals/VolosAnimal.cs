/*
 * Animal record with nullable numeric ids (anmMid, GMID, GMIDFrom, GMIDTo), nullable dates for
 * birth, import, arrival and departure, and text fields for state, sex, breed and departure
 * reason.
 */
using System;

namespace VetWebApi.Models.Animals
{
    /// <summary>
    /// Special model for PawWeb
    /// </summary>
    public class VolosAnimal
    {
        public long? anmMid { get; set; }
        public string state { get; set; }
        public string idAnimal { get; set; }
        public long? GMID { get; set; }
        public DateTime? DBirth { get; set; }
        public string sex { get; set; }
        public string breed { get; set; }
        public string stateImport { get; set; }
        public DateTime? DImport { get; set; }
        public long? GMIDFrom { get; set; }
        public DateTime? DArrival { get; set; }
        public long? GMIDTo { get; set; }
        public DateTime? DDeparture { get; set; }
        public string reasonDeparture { get; set; }
        /// <summary>
        /// Category and orientation are nested objects, and anOrientationQId is a separate nullable
        /// int.
        /// </summary>
        public AnimalCategory animalCategory { get; set; }
        public AnimalTypeOrientation animalOrientation { get; set; }
        public string acIsSelected { get; set; }
        public int? anOrientationQId { get; set; }
    }
}
