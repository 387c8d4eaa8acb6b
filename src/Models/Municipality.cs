/*
 * Municipality with its code and name, plus anQId.
 */
namespace VetWebApi.Models
{
    public class Municipality : BaseOfflineObject
    {
        public string acMunicipCode { get; set; }
        public string acName { get; set; }
    }
}
