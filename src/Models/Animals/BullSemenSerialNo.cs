/*
 * Holds anQId, acIdent and a bull semen serial number as text.
 */
namespace VetWebApi.Models.Animals
{
    public class BullSemenSerialNo
    {
        public int anQId { get; set; }
        public string acIdent { get; set; }
        public string acBullSemSerNo { get; set; }
    }
}
