using System;

namespace Dorvetec.Containers;

/// <summary>
/// On a bool property shown as a grid column: true gives the column a check box in its header,
/// false a plain check editor. The grid asks with Attributes.Matches, so two instances match when
/// their values are equal.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class EnableCheckboxInColumnHeaderAttribute : Attribute
{
    private bool _enabled;

    public EnableCheckboxInColumnHeaderAttribute(bool enabled)
    {
        _enabled = enabled;
    }

    public override bool Match(object obj)
    {
        return obj is EnableCheckboxInColumnHeaderAttribute other && other._enabled == _enabled;
    }
}
