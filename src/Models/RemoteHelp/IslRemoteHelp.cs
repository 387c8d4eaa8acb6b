/*
 * Remote help shapes: a session keyed by a user id string, a survey of integer scores with a
 * free-text suggestion, and a supporter code.
 */
using System.Net.Mail;

namespace VetWebApi.Models.RemoteHelp
{
    public class IslSession
    {
        public string anuserid { get; set; }
    }
    public class ISLSurvey
    {
        public int INT_ID { get; set; }
        public int SATISFACTION { get; set; }
        public int PROFESIONALISM { get; set; }
        public int SOLVED { get; set; }
        public string SUGGESTION { get; set; }
    }


    public class SupporterID
    {
        public string islUsrCode { get; set; }
    }

}
