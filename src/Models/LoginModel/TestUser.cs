/*
 * Carries a user name, a password and the databases tied to that user.
 */
using System.Collections.Generic;
namespace VetWebApi.Models.LoginModel
{
    public class TestUser
    {
        public string Username { get; set; }
        public string Password { get; set; }

        public IEnumerable<DatabaseUser> DatabaseList { get; set; }

        /// <summary>
        /// This is the only constructor, so the class cannot be created without arguments; the list
        /// reference is stored as passed, not copied.
        /// </summary>
        public TestUser(string username, string password, IEnumerable<DatabaseUser> databaseList)
        {
            this.Username = username;
            this.Password = password;
            this.DatabaseList = databaseList;
        }
    }
}
