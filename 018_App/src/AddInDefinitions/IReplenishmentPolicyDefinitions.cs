/*
 * Countable collection of replenishment policy definitions, read by integer index or looked up by
 * policy Guid.
 */
using System;
using GalteZa.Extensions;

namespace AddInDefinitions
{
    internal interface IReplenishmentPolicyDefinitions
    {
        int Count { get; }
        IReplenishmentPolicyDefinition this[int index]
        {
            get;
        }
        IReplenishmentPolicyDefinition GetDefinitionFor(Guid pPolicyGuid);
    }
}
