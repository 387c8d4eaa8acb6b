/*
 * Two number ranges, each given by From and To bounds, for a data form type, with an optional
 * anQId.
 */
namespace VetWebApi.Models
{
    public class InseminationGoNumbers
    {
        public int? anQId { get; set; }
        public int anVetInsemGONumFrom { get; set; }
        public int anVetInsemGONumTo { get; set; }
        public int anVetRptInsemGONumFrom { get; set; }
        public int anVetRptInsemGONumTo { get; set; }
        public int anDataFromType { get; set; }
    }
}
