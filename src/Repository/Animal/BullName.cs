/*
 * Plain data holder for five string properties about a bull, such as its name, breed and semen
 * serial number, on top of what BaseOfflineObject adds.
 */
using System.Data.SqlClient;
using System.Web;
using VetWebApi.Attributes;
using VetWebApi.Models;
using VetWebApi.Models.Animals;
using Dapper;
using System.Net.Http;
using Newtonsoft.Json;

namespace VetWebApi.Repository.Animal
{
    public class BullName : BaseOfflineObject
    {
        public string acName { get; set; }
        public string acIdent { get; set; }
        public string acBullID { get; set; }
        public string acBullSemSerNo { get; set; }
        public string acBullBreed { get; set; }
    }
}
