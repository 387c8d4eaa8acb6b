/*
 * Item-set type row holding an id, a set-of-item code, a type and a name.
 */
namespace VetWebApi.Models.Bill
{
    public class SetItemType
    {
        public int anQId { get; set; }
        public string acSetOfItem { get; set; }
        public string acType { get; set; }
        public string acName { get; set; }
    }
}
