/*
 * Holds municipalities and post cities together. The two lists relate through their shared
 * acMunicipCode field.
 */
using System.Collections.Generic;

namespace VetWebApi.Models
{
    public class MunicipalityCityPostList
    {
        public List<Municipality> municipality { get; set; }
        public List<MunicipalityCity> postCity { get; set; }
    }
}
