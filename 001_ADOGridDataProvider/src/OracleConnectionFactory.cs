/*
 * Builds an Oracle connection string from ConnectionInfo. User and password become builder keys.
 * Server, port and database name are escaped and put into a TCP connect descriptor, which becomes
 * the Data Source value.
 */
using System;
using System.Data.Common;
using System.Text;

namespace ADOGridDataProvider
{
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
            string descriptor = "(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SID={2})))";

            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder["User Id"] = info.UserID;
            builder["Password"] = info.Password;
            // Escaping happens before formatting, so a host such as db(1) ends up as db\(1\) and
            // cannot open or close a descriptor clause.
            builder["Data Source"] = String.Format(descriptor, EscapeDescriptorValue(info.Server),
                EscapeDescriptorValue(Convert.ToString(info.Port)), EscapeDescriptorValue(info.DbName));
            return builder.ConnectionString;
        }

        private static string EscapeDescriptorValue(string value)
        {
            // A null value passes through, and String.Format then inserts it as empty text.
            if (value == null)
                return value;
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                // Only these descriptor metacharacters get a leading backslash. Any other
                // character is copied as it is.
                if (c == '(' || c == ')' || c == '=' || c == '\\' || c == '"' || c == '\'')
                    sb.Append('\\');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returning null supplies no sanitizer for table identifiers.
        /// </summary>
        public Func<string, string> TableIdentifierSanitizer
        {
            get { return null; }
        }
    }
}
