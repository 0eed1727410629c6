using System.ComponentModel;

namespace ADOGridDataProvider
{
    /// <summary>
    /// Where a database is and who signs in to it.
    /// </summary>
    public class ConnectionInfo
    {
        public string Server { get; set; }

        public int Port { get; set; }

        [DisplayName("Database")]
        public string DbName { get; set; }

        [DisplayName("User")]
        public string UserID { get; set; }

        [PasswordPropertyText(true)]
        public string Password { get; set; }
    }
}
