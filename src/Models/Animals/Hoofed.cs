/*
 * Extends Animal with hoofed-animal fields: a food flag, number and pedigree ids, colour, and
 * parent ids and names.
 */
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Animals
{
    public class Hoofed : Animal
    {
        public string acHoofedMIsFood { get; set; }
        /// <summary>
        /// The MaxLength limits of 20 for ids and 50 for colour and names apply only under
        /// data-annotation validation.
        /// </summary>
        [MaxLength(20)]
        public string acHoofedMNumberId { get; set; }
        public string acHoofedMPedigreeNum { get; set; }
        [MaxLength(50)]
        public string acHoofedColor { get; set; }
        [MaxLength(20)]
        public string acHoofedMotherId { get; set; }
        [MaxLength(20)]
        public string acHoofedFatherId { get; set; }
        [MaxLength(50)]
        public string acHoofedFatherName { get; set; }
        [MaxLength(50)]
        public string acHoofedMotherName { get; set; }
    }
}
