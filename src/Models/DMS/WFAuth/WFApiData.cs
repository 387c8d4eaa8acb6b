/*
 * Login values for a workflow API: a domain, a user name, two password strings and a boolean flag;
 * the class only holds them and does no encoding.
 */
using System;
using System.Web;

namespace VetWebApi.Models.DMS.WFAuth
{
    public class WFApiData
    {
        public String Domain { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String PlainPassword { get; set; }
        public Boolean isPawWeb { get; set; }
    }
}
