/*
 * Holds one user's database connection details: user, database and host identifiers, password,
 * GUID, a database-selected flag, and DatabaseData entries.
 */
namespace VetWebApi.Models
{
    using System.Collections.Generic;

    public class UserConnectionData
    {
        public string UserId { get; set; }

        public string DBName { get; set; }

        public string Password { get; set; }

        public string DBId { get; set; }

        public string HostId { get; set; }

        public string GUID { get; set; }

        public bool DatabaseSelected { get; set; }

        public List<DatabaseData> Databases { get; set; }
    }
}
