/*
 * Keeps per-user login and database-selection data in ASP.NET session state. Current is the entry
 * point: it fetches the instance for the active session or lazily creates one.
 */
namespace VetWebApi.Models
{
    using System.Collections.Generic;
    using System.Web;

    public class SessionClass
    {
        #region Domain Variables: UserId, DBName, Password

        public string UserId { get; set; }
        public string DBName { get; set; }
        public string Password { get; set; }
        public string DBId { get; set; }
        public string HostId { get; set; }
        public bool DatabaseSelected { get; set; }
        public List<DatabaseData> Databases { get; set; }
        #endregion

        #region Constructor

        public SessionClass()
        {
            // Starting with an empty list lets callers add databases without a null check.
            Databases = new List<DatabaseData>();
        }

        #endregion

        #region Static Original instance Goes to the context and returns or creates new original instance

        ///<summary>
        /// Gets SessionClass original instance.
        ///</summary>
        public static SessionClass Current
        {
            get
            {
                // This needs a request with session state enabled, and the object under this key
                // must be a SessionClass, or the cast throws.
                var session = (SessionClass)HttpContext.Current.Session["__SessionClass__"];

                if (session == null)
                {
                    // On first access the new instance is stored back, so later calls in the same
                    // session get this same object.
                    session = new SessionClass();
                    HttpContext.Current.Session["__SessionClass__"] = session;
                }

                return session;
            }
        }
        #endregion


        public ReturnClass ResultClass { get; set; }
    }
}
