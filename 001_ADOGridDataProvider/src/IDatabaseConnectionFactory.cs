using System;

namespace ADOGridDataProvider
{
    /// <summary>
    /// One kind of database the provider reads from: the ADO.NET provider it uses and how its
    /// connection string is built.
    /// </summary>
    internal interface IDatabaseConnectionFactory
    {
        /// <summary>
        /// The name the user picks the database kind by.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The invariant name of the ADO.NET provider factory.
        /// </summary>
        string ProviderFactoryName { get; }

        ConnectionFactoryOptions Options { get; }

        string GetConnectionString(ConnectionInfo info);

        /// <summary>
        /// Turns a table name into the identifier used in the query; null leaves the name as written.
        /// </summary>
        Func<string, string> TableIdentifierSanitizer { get; }
    }
}
