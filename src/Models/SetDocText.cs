/*
 * Document text setting with a statement, name, description, active marker and e-document value.
 * The insert audit fields are required, while the change time and change user are nullable.
 */
using System;

namespace VetWebApi.Models
{
    public class SetDocText : BaseOfflineObject
    {
        public string acStatement { get; set; }
        public DateTime adTimeIns { get; set; }
        public int anUserIns { get; set; }
        public DateTime? adTimeChg { get; set; }
        public int? anUserChg { get; set; }
        public string acName { get; set; }
        public string acDesc { get; set; }
        public string acActive { get; set; }
        public string acEDocument { get; set; }
    }
}
