/*
 * Bundles animals with one insurance record; TreatmentAnimal here resolves to the Models.Treatment
 * type, which has nested records.
 */
namespace VetWebApi.Models.Treatment
{
    using System.Collections.Generic;

    public class CopyTreatmentWrapper
    {
        public IEnumerable<TreatmentAnimal> treatmentAnimal { get; set; }
        public Insurance treatmentInsurance { get; set; }
    }
}
