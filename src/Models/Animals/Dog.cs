/*
 * Extends Animal with dog-specific fields: size, hair length and unsubscribe ids, weight,
 * passport, pedigree and tattoo numbers, colour, signs, supporting documents, source and mother
 * id, plus nullable passport issue, subscribe and unsubscribe dates.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Animals
{
    public class Dog : Animal
    {
        public string acDogSizeId { get; set; }
        public double anDogWeight { get; set; }
        public string acDogPassportNum { get; set; }
        public string acDogNumberId { get; set; }
        public string acDogColour { get; set; }
        public string acDogSpecSigns { get; set; }
        public string acDogPedigreeNum { get; set; }
        public string acDogTattooNum { get; set; }
        public string acDogHairLenId { get; set; }
        public string acDogUnSubscribeId { get; set; }
        public DateTime? adDogPassIssueDate { get; set; }
        public string acDogSuppDocComplete { get; set; }
        public string acDogSuppDoc { get; set; }
        /// <summary>
        /// MaxLength is enforced only where data-annotation validation runs; the setter itself
        /// accepts any length.
        /// </summary>
        [MaxLength(1)]
        public string acDogSource { get; set; }
        [MaxLength(20)]
        public string acDogSourceMotherId { get; set; }
        public DateTime? adDogSubscribe { get; set; }
        public DateTime? adDogUnsubscribe { get; set; }
    }
}
