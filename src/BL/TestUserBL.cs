/*
 * Matches a username and password against an in-memory list of test users and returns the matching
 * user's database list.
 */
using System.Collections.Generic;
using System.Linq;
using VetWebApi.Models;
using VetWebApi.Models.LoginModel;

namespace VetWebApi.BL
{
    public class TestUserBL
    {
        public string Username { get; set; }
        public string Password { get; set; }
        private TestUser found { get; set; }
        private List<TestUser> list = new List<TestUser>();

        public TestUserBL(string Username,string Password)
        {
            this.Username = Username;
            this.Password = Password;
        }

        public bool IsTestUser()
        {

           
            // Both username and password must match exactly. The match is kept in found, so
            // IsTestUser must be called before GetDatabaseList.
            found = list.Where(m => m.Username == Username).Where(m => m.Password == Password).FirstOrDefault();

            if (found!=null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the user matched by the last IsTestUser call.
        /// </summary>
        public IEnumerable<DatabaseUser> GetDatabaseList()
        {


            return found.DatabaseList;
        }
            
    }
}
