using System;

namespace Dorvetec.Containers;

/// <summary>
/// Names the comparer that sorts a record column, where sorting by the shown value would be wrong
/// (an open period's end time is shown empty but sorts after every closed one).
/// The second argument, given as null by every caller, is kept as given; what it means can't be
/// told from the callers.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class ComparerAttribute : Attribute
{
    private Type _comparerType;
    private object? _argument;

    public ComparerAttribute(Type comparerType) : this( comparerType, null ) {}

    public ComparerAttribute(Type comparerType, object? argument )
    {
        _comparerType = comparerType;
        _argument = argument;
    }
}
