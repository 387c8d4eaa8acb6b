/*
 * Animal category keyed by its type and category identifiers, with a name, a practice type and
 * integer-valued settings, plus anQId.
 */
using VetWebApi.Repository;

namespace VetWebApi.Models
{
    public class AnimalCategory : BaseOfflineObject
    {
        public int anTypeID { get; set; }
        public int anCategoryID { get; set; }
        public string acName { get; set; }
        public int abShowWaitingPeriod { get; set; }
        public int anDataFormType { get; set; }
        public string acPracticeType { get; set; }
    }
}
