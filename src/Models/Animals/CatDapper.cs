/*
 * Dapper mapping for table tVT_AnimalsCats, keyed by acId; its weight column is unCatWeight,
 * unlike Cat's anCatWeight.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VetWebApi.Models.Animals
{
    [Table("tVT_AnimalsCats")]
    public class CatDapper
    {
        [Key]
        public string acId { get; set; }
        public double unCatWeight { get; set; }
        public string acCatPassportNum { get; set; }
    }
}
