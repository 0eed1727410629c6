/*
 * Selection rule definitions, read by integer index with Count as the size, or found by rule Guid.
 */
using System;
using GalteZa.Extensions;

namespace AddInDefinitions
{
    public interface ISelectionRuleDefinitions
    {
        int Count { get; }

        ISelectionRuleDefinition this[int index] { get; }

        ISelectionRuleDefinition GetDefinitionFor(Guid pSelectionRuleGuid);
    }
}
