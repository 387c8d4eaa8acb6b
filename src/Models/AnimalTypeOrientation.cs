/*
 * Orientation entry for a data-form type, with audit fields. Every integer is nullable, while both
 * timestamps are plain DateTime and read as DateTime.MinValue when unset.
 */
using System;

namespace VetWebApi.Models
{
    public class AnimalTypeOrientation
    {
        public int? anDataFormType { get; set; }
        public string acOrientationKey { get; set; }
        public string acOrientation { get; set; }
        public int? abIsActive { get; set; }
        public int? anQId { get; set; }
        public int? anUserIns { get; set; }
        public int? anUserChg { get; set; }
        public DateTime adTimeIns { get; set; }
        public DateTime adTimeChg { get; set; }
    }
}
