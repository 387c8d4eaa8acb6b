/*
 * Post code and name of a city, tied to a municipality through acMunicipCode.
 */
namespace VetWebApi.Models
{
    public class MunicipalityCity : BaseOfflineObject
    {
        public string acPost { get; set; }
        public string acName { get; set; }
        public string acMunicipCode { get; set; }
    }
}
