/*
 * Flat animal record for Dapper mapping, with the Key attribute marking acId as its identifier.
 * Unlike most models here it does not derive from BaseOfflineObject, so it has no anQId.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using Dapper;
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models
{
    public class AnimalDapper
    {
        public string acSubject { get; set; }
        [Key]
        public string acId { get; set; }
        public string ucNote { get; set; }
        public string ucName { get; set; }
        public string ucSex { get; set; }
        public string ucStatus { get; set; }
        public DateTime udBirthDate { get; set; }
        public int unTypeID { get; set; }
        public int unCategoryID { get; set; }
        public int unBreedID { get; set; }

    }
}
