/*
 * Marks a member with a settable Visible flag; the attribute adds no behaviour of its own.
 */
using System;

namespace BrideLin
{
    public class ColumnVisibilityAttribute : Attribute
    {
        public bool Visible { get; set; }
    }
}
