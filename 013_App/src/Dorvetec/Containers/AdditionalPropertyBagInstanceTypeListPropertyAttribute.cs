using System;

namespace Dorvetec.Containers;

/// <summary>
/// Marks a property of an object instance (description, color, process name, …) that is listed
/// among the instance's own properties next to the properties of its property bag.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class AdditionalPropertyBagInstanceTypeListPropertyAttribute : Attribute
{
    public AdditionalPropertyBagInstanceTypeListPropertyAttribute()
    {
        
    }
}
