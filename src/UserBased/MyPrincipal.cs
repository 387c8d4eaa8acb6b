/*
 * Extends GenericPrincipal with two settable slots, user details holding a SQL connection string
 * and a collection of database entries. Both stay null until whoever creates the principal assigns
 * them.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Web.Http.ModelBinding;
using VetWebApi.Helpers;
using VetWebApi.Models;
using VetWebApi.Repository;
using Newtonsoft.Json;
using System.Net.Http;
using System.Data.SqlClient;
using Dapper;

namespace VetWebApi.UserBased
{
    public class MyPrincipal : GenericPrincipal
    {
        public MyPrincipal(IIdentity identity, string[] roles) : base(identity, roles)
        {

        }
        public MyUser UserDetails { get; set; }
        public IEnumerable<DatabaseUser> Databases { get; set; }
    }

    public class MyUser
    {
        public string SQLConectionString { get; set; }
    }
}
