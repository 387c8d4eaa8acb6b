/*
 * A minimal document type that pairs a type code with its display name.
 */
using System;
using System.Web;

namespace VetWebApi.Models.Document
{
    public class ShortDocType
    {
        public String acDocType { get; set; }
        public String acName { get; set; }
    }
}
