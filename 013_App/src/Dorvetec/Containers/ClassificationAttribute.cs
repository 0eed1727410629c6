using System;
using App.Bindings;

namespace Dorvetec.Containers;

/// <summary>
/// Marks a grid column with the classification of the key it holds (the key column of its own
/// table, a key into another table). Two of these match when they carry the same
/// classification, so a grid picks the column's editor through AttributeCollection.Matches.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class ClassificationAttribute : Attribute
{
    private RuleSeverity _classification;

    public ClassificationAttribute(RuleSeverity classification)
    {
        _classification = classification;
    }

    public override bool Equals(object? obj)
    {
        return obj is ClassificationAttribute other && other._classification == _classification;
    }

    public override int GetHashCode()
    {
        return _classification.GetHashCode();
    }
}
