/*
 * Adds nothing to BaseRepository; its empty constructor leaves SqlConnectionString unset.
 */
using VetWebApi.Models.DMS;
using System.Data.SqlClient;
using Dapper;

namespace VetWebApi.Repository
{
    public class Herd : BaseRepository
    {
        public Herd()
        {

        }
    }
}
