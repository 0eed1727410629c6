using System;

namespace ADOGridDataProvider
{
    /// <summary>
    /// Builds an Oracle connection string that names the server by a full TCP descriptor, so no
    /// external alias lookup is needed.
    /// </summary>
    internal class OracleConnectionFactory : IDatabaseConnectionFactory
    {        

        public string Name
        {
            get { return "Oracle"; }
        }

        public string ProviderFactoryName
        {
            get { return "System.Data.OracleClient"; }
        }

        public ConnectionFactoryOptions Options
        {
            get { return ConnectionFactoryOptions.UsesPort; }
        }

        public string GetConnectionString(ConnectionInfo info)
        {
            string connString = "User Id={0};Password={1};Data Source=" +
            "(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={2})(PORT={3}))(CONNECT_DATA=(SID={4})));";            

            return String.Format(connString, info.UserID, info.Password, info.Server, info.Port, info.DbName);
        }

        /// <summary>
        /// Null means table names pass through unchanged.
        /// </summary>
        public Func<string, string> TableIdentifierSanitizer
        {
            get { return null; }
        }
    }
}
