/*
 * One log entry whose fields are all strings except adTime, which is nullable, so an entry may
 * have no time.
 */
using System;

namespace VetWebApi.Models.GDPR
{
    public class GDPRLog
    {
        public string acParameters { get; set; }
        public DateTime? adTime { get; set; }
        public string acObjectName { get; set; }
        public string acType { get; set; }
        public string acQIds { get; set; }
        public string acHostName { get; set; }
    }

}
