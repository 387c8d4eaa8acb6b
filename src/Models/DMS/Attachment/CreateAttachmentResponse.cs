/*
 * Result of creating an attachment: an integer id and a string GUID for the package and again for
 * the attachment.
 */
using System.Web;

namespace VetWebApi.Models.DMS.Attachment
{
    public class CreateAttachmentResponse
    {
        public int PackageId { get; set; }
        public string PackageGuid { get; set; }
        public int AttachmentId { get; set; }
        public string AttachmentGuid { get; set; }

    }
}
