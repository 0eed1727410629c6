/*
 * Formats a Host/Port/Database/Username/Password connection string from ConnectionInfo. Only the
 * last three values are wrapped in double quotes; host and port are inserted unquoted.
 */
using System;

namespace ADOGridDataProvider
{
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
            // Database, user name and password are quoted, so a semicolon in the password stays part of the value.
            string connString = "Host={0};Port={1};Database={2};Username={3};Password={4};";

            return String.Format(connString, info.Server, info.Port, QuoteValue(info.DbName), QuoteValue(info.UserID), QuoteValue(info.Password));
        }

        private static string QuoteValue(string value)
        {
            // A null value stays null and formats as empty, giving for example Password=;.
            if (value == null)
                return value;
            // Embedded double quotes are doubled, so pa"ss becomes "pa""ss".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Null here means no table identifier sanitizer is supplied.
        /// </summary>
        public Func<string, string> TableIdentifierSanitizer
        {
            get { return null; }
        }
    }
}
