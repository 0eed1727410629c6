/*
 * Marks the assembly with a version string through a custom attribute, and declares a product
 * complexity enum with two levels, Basic and Advanced.
 */
using System;
using System.Runtime.CompilerServices;

[assembly: A.AssemblyInfoAttribute("Version=16.255.34527.0")]
namespace Dorvetec
{
    public enum ProductComplexityLevel
    {
        Basic = 0,
        Advanced = 1,
    }
}
namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
