using System;

namespace ADOGridDataProvider
{
    /// <summary>
    /// Which connection settings a database kind uses beyond server, database, user and password.
    /// </summary>
    [Flags]
    internal enum ConnectionFactoryOptions
    {
        None = 0,
        UsesPort = 1
    }
}
