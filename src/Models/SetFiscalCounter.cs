/*
 * Fiscal counter per year and type, with an optional starting number. It uses the same pattern as
 * SetDocText: required insert audit fields and nullable change fields.
 */
using System;

namespace VetWebApi.Models
{
    public class SetFiscalCounter : BaseOfflineObject
    {
        public int anQId { get; set; }
        public int anYear { get; set; }
        public int anType { get; set; }
        public int? anStartFrom { get; set; }
        public DateTime adTimeIns { get; set; }
        public int anUserIns { get; set; }
        public DateTime? adTimeChg { get; set; }
        public int? anUserChg { get; set; }
        
    }
}
