/*
 * Request to add an attachment, carrying a file name and its content as a string, tied to an
 * existing document by DocumentKey.
 */
using System.Web;

namespace VetWebApi.Models.DMS.Attachment
{
    public class CreateAttachmentRequest
    {
        public int DocumentKey { get; set; }
        public string attachmentFileName { get; set; }
        public string FileAttached { get; set; }
    }
}
