using System;

namespace ADOGridDataProvider
{
    /// <summary>
    /// Connection factory for PostgreSQL through the Npgsql provider.
    /// </summary>
    internal class PostgreSQLConnectionFactory : IDatabaseConnectionFactory
    {        

        public string Name
        {
            get { return "PostgreSQL"; }
        }

        public string ProviderFactoryName
        {
            get { return "Npgsql"; }
        }

        public ConnectionFactoryOptions Options
        {
            get { return ConnectionFactoryOptions.UsesPort; }
        }

        public string GetConnectionString(ConnectionInfo info)
        {
            // Values are inserted as is, so a semicolon in the password would split the string.
            string connString = "Host={0};Port={1};Database={2};Username={3};Password={4};";

            return String.Format(connString, info.Server, info.Port, info.DbName, info.UserID, info.Password);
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
