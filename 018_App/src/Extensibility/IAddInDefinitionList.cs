/*
 * Read-only list of experimentation add-in definitions, reached either by integer position through
 * one indexer or by add-in Guid through the other.
 */
using System;
using GalteZa.Extensions;

namespace Extensibility
{
    internal interface IAddInDefinitionList
    {
        int Count { get; }
        IExperimentationAddInDefinition this[int index]
        {
            get;
        }
        IExperimentationAddInDefinition this[Guid pAddInGuid]
        {
            get;
        }
    }
}
