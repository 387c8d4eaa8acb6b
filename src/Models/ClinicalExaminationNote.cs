/*
 * Clinical examination note with a name, a note, an active flag and insert/change audit stamps.
 * The audit fields are non-nullable, so unset ones read as 0 and DateTime.MinValue.
 */
using System;
using VetWebApi.Repository;


namespace VetWebApi.Models
{
    public class ClinicalExaminationNote : BaseOfflineObject
    {
        

        public int anID { get; set; }
        public string acName { get; set; }
        public string acNote { get; set; }
        public bool abIsActive { get; set; }
        public DateTime adTimeIns { get; set; }
        public int anUserIns { get; set; }
        public DateTime adTimeChg { get; set; }
        public int anUserChg { get; set; }

    }
}
