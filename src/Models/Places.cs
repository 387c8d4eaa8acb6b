/*
 * Place identified by region, municipality and place codes, with a name and anQId.
 */
namespace VetWebApi.Models
{
    public class Places : BaseOfflineObject
    {
        public string acRegionCode { get; set; }
        public string acMunicipCode { get; set; }
        public string acPlaceCode { get; set; }
        public string acName { get; set; }
    }
}
