/*
 * Picks a simulation run by trying three sources in order and returning the first non-null
 * context: the object run space, then the instruction's parent object run space, then the
 * instruction itself when it is a token run space.
 */
namespace App.ModelHelper;

using App.Elements;
using AggregateInstructions;
using App.Facility;
using App.Tokens;
using App.Bindings;
using System.Diagnostics.CodeAnalysis;
using AutoCompleteProviders;
using AddInRegistry;

internal static class VariateStreamResolver
    {
    /// <summary>
    /// given the possible items, determine the active simulation run for a given piece of code with objectRunSpace and instruction.
    /// </summary>
    [return: NotNullIfNotNull(nameof(objectRunSpace))]
    public static SimulationRun ResolveStreamSet(ObjectRunSpace objectRunSpace, IRunSpaceContext instruction)
        {
        if (objectRunSpace != null && ((ElementRunSpace)objectRunSpace).GetRunSpaceContext() != null)
            {
            return ((ElementRunSpace)objectRunSpace).GetRunSpaceContext();
            }
        // Reached when objectRunSpace is null or has no context, so the instruction's parent
        // supplies the fallback.
        if (instruction != null && instruction.ParentObjectRunSpace != null && ((ElementRunSpace)instruction.ParentObjectRunSpace).GetRunSpaceContext() != null)
            {
            return ((ElementRunSpace)instruction.ParentObjectRunSpace).GetRunSpaceContext();
            }
        if (instruction is TokenRunSpace token)
        {
            return ((ElementRunSpace)token).GetRunSpaceContext();
        }
        // Null when no source yields a run, including when both arguments are null.
        return null;
        }
    }
