/*
 * Database descriptor holding a name, identifiers, a build number, the allowed mobile version-code
 * range, localisation, server version and a license list.
 */
using System;
using System.Collections.Generic;

namespace VetWebApi.Models
{
    public class DatabaseUser
    {
        public string name { get; set; }
        public string anBuildNo { get; set; }
        public string dbid { get; set; }
        public int anHostServerID { get; set; }
        public int minMobileVersionCode { get; set; }
        public int maxMobileVersionCode { get; set; }
        public string acLocalisation { get; set; }
        public string acServerVersion { get; set; }
        public List<License> licenseList { get; set; }

        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public DatabaseUser()
        {

        }

        /// <summary>
        /// Stores dbid as its decimal string, so 42 becomes "42". The version bounds stay 0 and
        /// licenseList stays null.
        /// </summary>
        public DatabaseUser(string name, int dbid, int anHostServerID)
        {
            this.name = name;
            this.dbid = Convert.ToString(dbid);
            this.anHostServerID = anHostServerID;
        }
    }
}
