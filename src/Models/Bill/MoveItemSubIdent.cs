/*
 * Sub-ident quantity for a document line, keyed by acKey and anNo, with ident and pack.
 */
using System.ComponentModel.DataAnnotations;

namespace VetWebApi.Models.Bill
{
    public class MoveItemSubIdent
    {
        [MaxLength(13)]
        public string acKey { get; set; }
        public int anNo { get; set; }
        public string acIdent { get; set; }
        public int anPack { get; set; }
        public decimal anQty { get; set; }
    }
}
