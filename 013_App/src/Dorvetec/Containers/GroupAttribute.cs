using System;

namespace Dorvetec.Containers;

/// <summary>
/// On a property shown as a grid column: the column's rows are grouped, so the grid sorts it with
/// its custom sort instead of by value.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class GroupAttribute : Attribute
{
    public GroupAttribute()
    {
        
    }
}
