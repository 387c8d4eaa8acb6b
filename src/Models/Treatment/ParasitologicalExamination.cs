/*
 * Records one parasitological examination. It holds who took, received and examined the sample and
 * when, how many cattle of each group were sampled, and, for each of twelve parasites, three
 * strings ending in S, F and Desc. anQId identifies the record, and acKey and anNo are the same
 * fields the other treatment models carry. The class only holds data and validates nothing.
 */
namespace VetWebApi.Models.Treatment
{
    using System;

    public class ParasitologicalExamination
    {
        public int anQId { get; set; }        
        public Nullable<System.DateTime> adTimeIns { get; set; }        
        /// <summary>
        /// The user ids are non-nullable while their timestamps are nullable, so a record that was
        /// never stamped reports user 0 rather than null.
        /// </summary>
        public int anUserIns { get; set; }        
        public Nullable<System.DateTime> adTimeChg { get; set; }        
        public int anUserChg { get; set; }        
        public string acTakenBy { get; set; }        
        /// <summary>
        /// The cattle counts are plain ints, so an omitted count reads as 0 and cannot be told
        /// apart from an explicit zero.
        /// </summary>
        public int anNoOfCattleUnder6m { get; set; }        
        public int anNoOfCattleOver6m { get; set; }        
        public int anNoOfSmallCattle { get; set; }        
        public string acAnimalsOther { get; set; }        
        public string acAdditionalRequirements { get; set; }        
        public string acSampleReceivedBy { get; set; }        
        /// <summary>
        /// Each parasite repeats this S, F and Desc pattern, so adding a parasite means adding all
        /// three strings.
        /// </summary>
        public string acFasiolaHepaticaS { get; set; }        
        public string acFasiolaHepaticaF { get; set; }        
        public string acFasiolaHepaticaDesc { get; set; }        
        public string acKey { get; set; }        
        public int anNo { get; set; }        
        public string acParamphistomumS { get; set; }        
        public string acParamphistomumF { get; set; }        
        public string acParamphistomumDesc { get; set; }        
        public string acDicrocoeliumDendriticumS { get; set; }        
        public string acDicrocoeliumDendriticumF { get; set; }        
        public string acDicrocoeliumDendriticumDesc { get; set; }        
        public string acMonieziaS { get; set; }        
        public string acMonieziaF { get; set; }        
        public string acMonieziaDesc { get; set; }        
        public string acStrongylidaS { get; set; }        
        public string acStrongylidaF { get; set; }        
        public string acStrongylidaDesc { get; set; }        
        public string acNematodirusS { get; set; }        
        public string acNematodirusF { get; set; }        
        public string acNematodirusDesc { get; set; }        
        public string acDictyocaulidaeS { get; set; }        
        public string acDictyocaulidaeF { get; set; }        
        public string acDictyocaulidaeDesc { get; set; }        
        public string acStrongyloidesPapillosusS { get; set; }        
        public string acStrongyloidesPapillosusF { get; set; }        
        public string acStrongyloidesPapillosusDesc { get; set; }        
        public string acNeoascarisVitulorumS { get; set; }        
        public string acNeoascarisVitulorumF { get; set; }        
        public string acNeoascarisVitulorumDesc { get; set; }        
        /// <summary>
        /// Despite its ac prefix, this field is a nullable DateTime, not a string.
        /// </summary>
        public Nullable<System.DateTime> acSampleReceivedDate { get; set; }        
        public string acTreatmentNeeded { get; set; }        
        public string acNote { get; set; }        
        public string acExamenedBy { get; set; }        
        public string acEimeriaSppS { get; set; }        
        public string acEimeriaSppF { get; set; }        
        public string acEimeriaSppDesc { get; set; }        
        public string acTrichuriSpS { get; set; }        
        public string acTrichuriSpF { get; set; }        
        public string acTrichuriSpDesc { get; set; }        
        public string acCapillariaSpS { get; set; }        
        public string acCapillariaSpF { get; set; }        
        public string acCapillariaSpDesc { get; set; }        
        /// <summary>
        /// Like the received date, this date is nullable, so either date can be missing on its own.
        /// </summary>
        public Nullable<System.DateTime> adSampleTakenDate { get; set; }
    }
}
