namespace VetWebApi.Models.Bill
{
    /*Campaign definition - definition of a set of products and services*//// this is table for combining items into one item
    public class SetProdSt : BaseOfflineObject
    {
        public string acIdent { get; set; }
        public int anNo { get; set; }
        public string acIdentChild { get; set; }
        /// <summary>
        /// The quantity here is a double, while the move models use decimal quantities.
        /// </summary>
        public double anQty { get; set; }
        public string acUM { get; set; }
        public string acNote { get; set; }
        public string acName { get; set; }
        public string acType { get; set; }
    }
}
