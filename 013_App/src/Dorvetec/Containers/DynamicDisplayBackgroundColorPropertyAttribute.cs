using System;

namespace Dorvetec.Containers;

/// <summary>
/// On a property shown as a grid column: names the property of the same row whose value (a
/// DynamicDisplayBackgroundColorInfo) gives the column's cell background; the names end in "Color".
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class DynamicDisplayBackgroundColorPropertyAttribute : Attribute
{
    public DynamicDisplayBackgroundColorPropertyAttribute(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}
