/*
 * Attribute carrying a list of value strings given to its constructor and exposed through a
 * getter-only property.
 */
using System;

namespace BrideLin
{
    public class ValueSelectionAttribute : Attribute
    {
        public ValueSelectionAttribute(string[] valueSelections)
        {
            ValueSelections = valueSelections;
        }

        public string[] ValueSelections { get; }
    }
}
