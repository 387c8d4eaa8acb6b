/*
 * Waiting note entry with an identifier, a name, a note and an integer active flag, plus anQId.
 */
namespace VetWebApi.Models
{
    public class WaiteNote
    {
        public int anQId { get; set; }
        public int anID { get; set; }
        public string acName { get; set; }
        public string acNote { get; set; }
        public int abIsActive { get; set; }
    }
}
