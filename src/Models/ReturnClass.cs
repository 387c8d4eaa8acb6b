/*
 * Wraps an API response: a success flag and error text, paging counters, an untyped results
 * payload, and post, guid, version and sync strings. The constructor starts every response as
 * successful on page 1, with an empty guid.
 */
namespace VetWebApi.Models
{
    using System;

    public class ReturnClass
    {
        public bool success { get; set; }
        public string error { get; set; }
        public int totalResults { get; set; }
        public int page { get; set; }
        public int nextPage { get; set; }
        public int resultsPage { get; set; }
        public int timeZoneOffset { get; set; }
        public object results { get; set; }
        public string postId { get; set; }
        public string guid { get; set; }
        public string version { get; set; }
        public string syncDateTime { get; set; }

        public ReturnClass()
        {
            success = true;
            error = null;
            postId = null;
            page = 1;
            guid = "";
            nextPage = 1;
            // The offset is taken for the current instant, so daylight saving applies, and only
            // its whole-hours part is kept: at UTC+05:30 the value is 5, and at UTC-03:30 it is
            // -3.
            var currentTimeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            timeZoneOffset = currentTimeZoneOffset.Hours;
            results = null;
        }
    }
}
