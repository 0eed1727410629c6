using System;
using System.Collections.Generic;
using Dorvetec;
using App.Expressions2;
using App.Elements;
using App.Facility;
using AutoCompleteProviders;
using App.Model;

namespace ValueProviders
{
    /// <summary>
    /// Builds the choices for a day pattern property: the null entry, then the model's day patterns
    /// sorted by name, then the other day pattern properties sorted by name.
    /// </summary>
    class DayPatternValueProvider : IValueSource
    {
        string nullValue;
        DayPatternPropertyDefinition property;

        public DayPatternValueProvider(DayPatternPropertyDefinition property, string nullValue)
        {
            this.property = property;
            this.nullValue = nullValue;
        }

        public string[] GetValuesUnder(FacilityModel ml)
        {
            // No model means no list at all, not an empty one.
            if (ml == null)
                return null;

            List<string> result = new List<string>();

            // Show all of the day patterns
            foreach (DayPattern2 dayPatternObj in ml.GetEnvironment().GetDayPatterns())
                result.Add(dayPatternObj.Name);

            return ChoicesOf(ml, result, typeof(DayPatternPropertyDefinition), property, nullValue);
        }

        /// <summary>
        /// The choices of a property that names one of the model's items: the null entry, then the
        /// items' names sorted, then the other properties of the given type sorted by name.
        /// </summary>
        internal static string[] ChoicesOf(FacilityModel ml, List<string> result, Type propertyType, PropertyDefinition property, string nullValue)
        {
            result.Sort();

            // Show the other properties of that type
            List<string> userDayPatterns = new List<string>(ml.GetElementNames(
                delegate(PropertyDefinition node)
                {
                    // Exact type match, so subclasses are left out; the property that owns this
                    // provider is excluded so it cannot refer to itself.
                    return node.GetType() == propertyType && (!((object)node == (object)property));
                }));
            userDayPatterns.Sort();
            result.AddRange(userDayPatterns);

            // Inserted after sorting so it always stays first.
            if (nullValue != null)
                result.Insert(0, nullValue);

            return result.ToArray();
        }
    }
}
