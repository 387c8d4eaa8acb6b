/*
 * Calendar data shapes. CalendarEvent is an entry with start and end times and an optional task
 * template id, and CalendarTaskTemplate is a reusable task definition. The two Link classes each
 * join a calendar id to a treatment or an animal, with insert and change stamps. An event carries
 * its animal links in linkAnimals, and CalendarFilterParams passes a date range as raw strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace VetWebApi.Models.Calendar
{
    public class CalendarTaskTemplate
    {
        public Int64 anQId { get; set; }
        public String acName { get; set; }
        public Int64 anDeptQId { get; set; }
        public Int64 anTime { get; set; }
        public Int64 anWorkFlowID { get; set; }
        public String acNote { get; set; }
        public Boolean abUrgentTask { get; set; }
    }

    public class LinkCalendarTreatment
    {
        public Int64 anCalendarQId { get; set; }
        public Int64 anTreatmentQId { get; set; }
        /// <summary>
        /// Non-nullable DateTime stamps read DateTime.MinValue when they are not supplied, never
        /// null.
        /// </summary>
        public DateTime adTimeIns { get; set; }
        public DateTime adTimeChg { get; set; }
        public int anUserIns { get; set; }
        public int anUserChg { get; set; }
    }

    public class LinkCalendarAnimal
    {
        public Int64 anCalendarQId { get; set; }
        public Int64 anAnimalQId { get; set; }
        public DateTime adTimeIns { get; set; }
        public DateTime adTimeChg { get; set; }
        public int anUserIns { get; set; }
        public int anUserChg { get; set; }
    }

    public class CalendarEvent
    {
        public Int64 anQId { get; set; }
        public DateTime adDate { get; set; }
        public DateTime adDateStart { get; set; }
        public DateTime adDateEnd { get; set; }
        public String acNote { get; set; }
        public String acStatus { get; set; }
        public String acSubject { get; set; }
        public String acTitle { get; set; }
        /// <summary>
        /// Null means no template is linked.
        /// </summary>
        public int? anTaskTemplateQId { get; set; }
            
        public IEnumerable<Models.Calendar.LinkCalendarAnimal> linkAnimals { get; set; }
    } 


    public class CalendarFilterParams
    {
        /// <summary>
        /// Both bounds are strings, so no date format is enforced here; whoever reads them must
        /// parse them.
        /// </summary>
        public String dateFrom { get; set; }
        public String dateTo { get; set; }
    }
    
}
