/*
 * Holds the data of one animal and of its catalogued type, as plain property bags with no
 * behaviour. Animal caps several text fields with MaxLength, which takes effect when
 * DataAnnotations validation runs. Every numeric and date field on Animal is nullable, so an
 * absent value stays null instead of becoming 0. AnimalType derives from BaseOfflineObject and
 * keeps its active flag as an int rather than a bool.
 */
namespace VetWebApi.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
 
    public class Animal
    {
        public Nullable<int> anQId { get; set; }
        public Nullable<int> anOrientationQId { get; set; }

        [MaxLength(30)]
        public string acSubject { get; set; }
        [MaxLength(20)]
        public string acId { get; set; }
        public string acNote { get; set; }
        [MaxLength(100)]
        public string acName { get; set; }
        /// <summary>
        /// Sex and status each fit in a single character under this limit.
        /// </summary>
        [MaxLength(1)]
        public string acSex { get; set; }
        [MaxLength(1)]
        public string acStatus { get; set; }
        public Nullable<System.DateTime> adBirthDate { get; set; }

        public Nullable<int> anTypeID { get; set; }
        public Nullable<int> anCategoryID { get; set; }
        public Nullable<int> anBreedID { get; set; }
        public Nullable<int> anDataFormType { get; set; }
        public Nullable<int> anAnimalSpeciality1 { get; set; }
        public Nullable<int> anAnimalSpeciality2 { get; set; }
        public Nullable<int> anAnimalSpeciality3 { get; set; }
        public string acIsGroup { get; set; }
        public string acGmid { get; set; }
        public Nullable<int> anGroupNoOfAnimals { get; set; }
        public string acFatherID { get; set; }
        public string acFatherName { get; set; }
        public string acFatherBreed { get; set; }
        public Nullable<System.DateTime> adFatherBirthDate { get; set; }
        public string acFatherRepNum { get; set; }
    }

    public class AnimalType : BaseOfflineObject
    {
        public int anTypeID { get; set; }
        public string acName { get; set; }
        public int abIsActive { get; set; }
    }
}
