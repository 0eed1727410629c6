using System;

namespace Dorvetec.Containers;

/// <summary>
/// On a property shown as a grid column: the cell shows the value as text through the property's
/// type descriptor.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
[System.Reflection.Obfuscation( Exclude=true )]
internal class UseTypeDescriptorForStringDisplayAttribute : Attribute
{
}
