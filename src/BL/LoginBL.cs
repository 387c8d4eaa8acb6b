/*
 * Authenticates a user by opening SQL Server connections with the user's own name and a
 * transformed password, and works out which databases the user may pick. The constructor does all
 * the work in order. It loads the database list, picks the requested database, checks the
 * credentials by opening a connection, and fills each database's minimal mobile version. Callers
 * then read IsSucces and ListOfDatabases, or call getConnString, which builds a connection string
 * from the same credentials and the selected database.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using VetWebApi.Attributes;
using VetWebApi.Helpers;
using VetWebApi.Models;
using VetWebApi.Repository;
using Elmah;
using VetWebApi.Models.LoginModel;
using System.Reflection;
using VetWebApi;

namespace VetWebApi.BL
{
    public class LoginBL
    {
        private String username;
        private String password;
        private String selectedDatabaseId;
        /// <summary>
        /// Application name sent with every connection built here: a fixed prefix plus the calling
        /// assembly's name.
        /// </summary>
        private String SQLAppName = " telbevia " + System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
        private DatabaseUser selectedDatabase;
        private bool isSuccess;
        public String connectionSQL;
        private IEnumerable<DatabaseUser> listOfDatabases;
        private TestUserBL testUser;
        /// <summary>
        /// Chooses between the registry-configured server and the hosted server;
        /// FillListOfDatabases and getConnString both branch on it.
        /// </summary>
        private bool isPrivateServer = true;

        public LoginBL(String username,String password, String selectedDatabaseId=null)
        {
            this.username = username;
            this.password = password;
            this.selectedDatabaseId = selectedDatabaseId;
            testUser = new TestUserBL(username, password);
            // The test user's database list is used only when not on a private server; otherwise a
            // repository is queried.
            if (testUser.IsTestUser() && !isPrivateServer) { FillListOfDatabasesFromTestUser(); } else { FillListOfDatabases(); }
            SetSelectedDatabase();
            // A failed or empty lookup makes login fail without the password being tried.
            if(listOfDatabases == null || listOfDatabases.IEnumerableIsNullOrEmpty())
            {
                this.isSuccess = false;
            }
            else
            {
                this.isSuccess = ValidateUsernameAndPassword();
                fillDatabasesWithMinimalVersion();
            }
            // A recognized test user succeeds whatever the checks above returned.
            if (testUser.IsTestUser())
            {
                this.isSuccess = true;
            }
        }

        /// <summary>
        /// Databases without a build number get the minimal mobile version computed for build
        /// 10000000.
        /// </summary>
        private void fillDatabasesWithMinimalVersion()
        {
            foreach (var database in listOfDatabases)
            {
                if (database.anBuildNo != null)
                {
                    database.minMobileVersionCode = VersionHelper.getMinimalMobileVersion(Convert.ToInt32(database.anBuildNo));
                }
                else
                {
                    database.minMobileVersionCode = VersionHelper.getMinimalMobileVersion(10000000);
                }
            }
        }

        /// <summary>
        /// Without a requested id, the first listed database is selected and its id stored.
        /// </summary>
        private void FillListOfDatabasesFromTestUser()
        {
            listOfDatabases = testUser.GetDatabaseList();
            if (selectedDatabaseId == null)
            {
                this.selectedDatabase = listOfDatabases.FirstOrDefault();
                this.selectedDatabaseId = listOfDatabases.FirstOrDefault().dbid;
            }
            else
            {
                this.selectedDatabase = listOfDatabases.FirstOrDefault(db => db.dbid == selectedDatabaseId);
            }
           
        }

        /// <summary>
        /// When an id was given, selectedDatabase becomes the database with that id, or null when
        /// none matches.
        /// </summary>
        private void SetSelectedDatabase()
        {
            if (listOfDatabases.IEnumerableIsNullOrEmpty()) { return; }
            if (selectedDatabaseId != null)
            {
                this.selectedDatabase = listOfDatabases.FirstOrDefault(i => i.dbid == selectedDatabaseId);
            }
        }

        private void FillListOfDatabases()
        {
            if (isPrivateServer)
            {
                FillDatabaseForLocalDatabase();
            }
            else
            {
                FillDatabaseForHostingDatabase();
            }
        }

        private void FillDatabaseForLocalDatabase()
        {
            var repo = new PrivateLoginRepository();
            // Server settings come from the registry; the user's own credentials replace the login
            // part, so opening the connection already checks them.
            SqlConnectionStringBuilder ssb = RegistryUtil.GetConnectionStringBuilderFromRegistry(true);
           
            ssb.UserID = username;
            ssb.Password = changePass(password);
            ssb.ApplicationName = SQLAppName;

            using (SqlConnection Conn = new SqlConnection(ssb.ConnectionString))
            {
                try
                {
                    Conn.Open();
                    listOfDatabases = repo.GetUsersFromDBWithLicense(username,Conn);
                }
                catch(SqlException ex)
                {
                    // SQL errors, such as a rejected login, are reported to ELMAH and leave
                    // listOfDatabases null, which the constructor treats as failure.
                    ErrorSignal.FromCurrentContext().Raise(ex);
                }
            }
        }

        private void FillDatabaseForHostingDatabase()
        {
            var repo = new LoginRepository();
            // The hosted list is read through the dbNeuromancer connection string from the
            // configuration file.
            using (SqlConnection Conn = new SqlConnection(ConfigurationManager.ConnectionStrings["dbNeuromancer"].ToString()))
            {
                try
                {
                    Conn.Open();
                    listOfDatabases = repo.GetUsersFromDBWithLicense(username, Conn);

                }
                catch(SqlException ex)
                {
                    ErrorSignal.FromCurrentContext().Raise(ex);

                }
            }
        }

        /// <summary>
        /// Returns true as soon as any listed database accepts a connection with these credentials;
        /// an empty password fails at once without connecting.
        /// </summary>
        private bool ValidateUsernameAndPassword()
        {
            if (String.IsNullOrEmpty(password)) { return false; }
            foreach (var item in listOfDatabases)
            {

           
            using (SqlConnection Conn = new SqlConnection(getConnString(item,true)))
            {
                try
                {
                        Conn.Open();
                        return true;
                    
                }
                catch (Exception e)
                {
                    // A failed connection is written to the console, and the loop moves on to the
                    // next database.
                    Console.WriteLine(Environment.StackTrace);
                    Console.WriteLine(e);
                }

            }
            }
            return false;
        }

        public bool IsSucces
        {
            get
            {
                return isSuccess;
            }
        }

        public String Password
        {
            get
            {
                return password;
            }
        }
        public String Username
        {
            get
            {
                return username;
            }
        }
        public IEnumerable<DatabaseUser> ListOfDatabases
        {
            get
            {
                return listOfDatabases;
            }
        }

      
        /// <summary>
        /// Builds a connection string from the user's credentials and SQLAppName. On a private
        /// server it starts from the registry settings and sets the catalog to the selected
        /// database. On a hosted server it takes the catalog from user when one is given, otherwise
        /// from the selected database, and asks the repository for that database's host as the data
        /// source.
        /// </summary>
        public String getConnString(DatabaseUser user,bool CheckConnection=false)
        {
           
            
            SqlConnectionStringBuilder ssb = new SqlConnectionStringBuilder();
            ssb.Password = changePass(password);
            ssb.UserID = username;
            ssb.ApplicationName = SQLAppName;
            // A test user on a hosted server skips both branches, so the string has credentials
            // but no catalog or server.
            if (!testUser.IsTestUser() || isPrivateServer)
            {
                if (isPrivateServer)
                {
                    SqlConnectionStringBuilder ssbPrivate = RegistryUtil.GetConnectionStringBuilderFromRegistry(true);
                    ssbPrivate.Password = changePass(password);
                    ssbPrivate.UserID = username;
                    ssbPrivate.ApplicationName = SQLAppName;
                    // Choosing the first database here also stores it in selectedDatabase for
                    // later calls.
                    if (selectedDatabase == null && !listOfDatabases.IEnumerableIsNullOrEmpty())
                    {
                        selectedDatabase = listOfDatabases.ElementAt(0);
                        ssbPrivate.InitialCatalog = selectedDatabase.name;
                    }
                    if (selectedDatabase != null)
                    {
                        ssbPrivate.InitialCatalog = selectedDatabase.name;
                    }
                    ssb = ssbPrivate;
                }
                else
                {
                    var repo = new LoginRepository();
                    // Host addresses are looked up through this configured connection.
                    using (SqlConnection Conn = new SqlConnection(ConfigurationManager.ConnectionStrings["dbNeuromancer"].ToString()))
                    {
                        // A given user takes precedence over the selected database, and the method
                        // returns at once.
                        if (user != null)
                        {
                            ssb.InitialCatalog = user.name;
                            ssb.DataSource = repo.getServerHostIp(user.anHostServerID, Conn);
                            ssb.ApplicationName = SQLAppName;
                            return ssb.ToString();
                        }
                        else if (selectedDatabase == null && !listOfDatabases.IEnumerableIsNullOrEmpty())
                        {
                            selectedDatabase = listOfDatabases.ElementAt(0);
                            ssb.InitialCatalog = selectedDatabase.name;
                            ssb.ApplicationName = SQLAppName;
                            ssb.DataSource = repo.getServerHostIp(selectedDatabase.anHostServerID, Conn);
                        }
                        if (selectedDatabase != null)
                        {
                            ssb.InitialCatalog = selectedDatabase.name;
                            ssb.ApplicationName = SQLAppName;
                            ssb.DataSource = repo.getServerHostIp(selectedDatabase.anHostServerID, Conn);
                        }
                    }
                    
                }
            }
            ssb.ApplicationName = SQLAppName;
            return ssb.ToString();
        }

        /// <summary>
        /// Every password passes through SecurityUtil.GetChangedPassWord, so each connection sends
        /// the same transformed value.
        /// </summary>
        private string changePass(String pass)
        {

            SecurityUtil su = new SecurityUtil();
            String newPass = su.GetChangedPassWord(pass);
            return newPass;
        }
    }
}
