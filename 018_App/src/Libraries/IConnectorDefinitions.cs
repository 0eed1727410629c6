/*
 * Connector definitions, read by integer index or found by file connector Guid.
 */
using System;

namespace Libraries
{
    public interface IConnectorDefinitions
    {
        int Count { get; }

        IConnectorDefinition this[int index] { get; }

        IConnectorDefinition GetFileConnectorFor(Guid pFileConnectorId);
    }
}
