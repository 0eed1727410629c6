/*
 * Travel steering behavior definitions, read by integer index with Count as the size, or found by
 * behavior Guid.
 */
using System;
using GalteZa.Extensions;

namespace AddInDefinitions
{
    public interface ITravelSteeringDefinitions
    {
        int Count { get; }

        ITravelSteeringBehaviorDefinition this[int index] { get; }

        ITravelSteeringBehaviorDefinition GetDefinitionFor(Guid pBehaviorGuid);
    }
}
