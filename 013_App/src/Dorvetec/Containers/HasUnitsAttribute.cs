/*
 * Defines a marker attribute that carries no data and takes no arguments.
 */
namespace Dorvetec.Containers
{
    using System;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    internal class HasUnitsAttribute : Attribute
    {
        // Methods
        public HasUnitsAttribute()
        {
        }
    }
}
