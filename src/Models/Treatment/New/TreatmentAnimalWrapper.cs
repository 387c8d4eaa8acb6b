/*
 * Per-animal treatment data. TreatmentAnimalWrapper holds one animal's treatment row and all of
 * its related lists. TreatmentAnimalBillingWrapper pairs one billing row with its own serial
 * numbers.
 */
using System.Collections.Generic;

namespace VetWebApi.Models.Treatment.New
{
    public class TreatmentAnimalBillingWrapper
    {
        public TreatmentAnimalBilling billing { get; set; }
        public IEnumerable<TreatmentAnimalBillingSerialNo> serialNoByAnNo { get; set; }
    }
    public class TreatmentAnimalWrapper
    {
        public TreatmentAnimal treatmentAnimalRoom { get; set; }
        public IEnumerable<TreatmentAnimalRptInsemination> inseminationRpt { get; set; }
        public IEnumerable<TreatmentAnimalInsemination> insemination { get; set; }
        public IEnumerable<TreatmentAnimalState> animalState { get; set; }
        public IEnumerable<TreatmentAnimalVaccination> vaccination { get; set; }
        public IEnumerable<TreatmentAnimalBillingWrapper> billing { get; set; }
        /// <summary>
        /// Serial numbers appear both here and inside each billing wrapper; the lists are filled
        /// separately, and nothing in this class keeps them in step.
        /// </summary>
        public IEnumerable<TreatmentAnimalBillingSerialNo> serialNo { get; set; }
        public IEnumerable<Insurance> insurance { get; set; }
        public IEnumerable<ParasitologicalExamination> parasitologicalExamination { get; set; }


    }
}
