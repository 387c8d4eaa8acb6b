/*
 * Co-financing of an item for a subject. It links anSubjectQId and anIdentQId and also repeats the
 * item's acIdent and acName. anPercent may be null but anValue may not, and either validity bound
 * may be null alongside the separate abActive flag.
 */
using System;

namespace VetWebApi.Models
{
    public class SubjectCoFinancing : BaseOfflineObject
    {
        public int anSubjectQId { get; set; }
        public int anIdentQId { get; set; }
        public decimal? anPercent { get; set; }
        public decimal anValue { get; set; }
        public DateTime? adValidFrom { get; set; }
        public DateTime? adValidTo { get; set; }
        public bool abActive { get; set; }
        public DateTime adTimeIns { get; set; }
        public int anUserIns { get; set; }
        public DateTime adTimeChg { get; set; }
        public int anUserChg { get; set; }
        public string acIdent { get; set; }
        public string acName { get; set; }
    }
}
