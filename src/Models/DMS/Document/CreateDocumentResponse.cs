/*
 * Result of creating a document: its integer key, plus the workflow and task instance keys, each
 * held in a single string.
 */
using System.Web;

namespace VetWebApi.Models.DMS.Document
{
    public class CreateDocumentResponse
    {
        public int DocumentKey { get; set; }
        public string WorkflowInstanceKeys { get; set; }
        public string TaskInstanceKeys { get; set; }
    }
}
