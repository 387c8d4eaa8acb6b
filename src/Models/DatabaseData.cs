/*
 * Pairs a database identifier with its display name, both set only through the constructor.
 */
namespace VetWebApi.Models
{
    public class DatabaseData
    {
        public string dbId { get; set; }
        public string dbName { get; set; }

        public DatabaseData(string dbId, string dbName)
        {
            this.dbName = dbName;
            this.dbId = dbId;
        }
    }
}
