/*
 * Diagnosis entry with an identifier, a name and a note, plus the inherited anQId.
 */
using VetWebApi.Repository;

namespace VetWebApi.Models
{
    public class Diagnose : BaseOfflineObject
    {
        public int anID { get; set; }
        public string acName { get; set; }
        public string acNote { get; set; }
    }
}
