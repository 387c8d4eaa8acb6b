/*
 * Request to create a document with a type, a subject and an optional classification id, which
 * stays null when none is given.
 */
using System;
using System.Web;

namespace VetWebApi.Models.DMS.Document
{
    public class CreateDocumentRequest
    {

        public String DocumentType { get; set; }
        public String documentSubject { get; set; }
        public int? ClassificationId { get; set; }

    }
}
