/*
 * Declares a repository that only passes its connection string to BaseRepository.
 */
using System.Web;
using Dapper;
using System.Data.SqlClient;
using VetWebApi.Helpers;
using VetWebApi.Models;
namespace VetWebApi.Repository
{
    public class OfflineRepository: BaseRepository
    {
        public OfflineRepository(string sqlConnection) :
            base(sqlConnection)
        {

        }
        
    }

  
}
