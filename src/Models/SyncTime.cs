/*
 * Sync window bounds and a document type, all strings, passed to repository queries as parameters.
 */
namespace VetWebApi.Models
{
    public class SyncTime
    {
        public string timeFromSync { get; set; }
        public string timeToSync { get; set; }
        public string docType { get; set; }
    }
}
