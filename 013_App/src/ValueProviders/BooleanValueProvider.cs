/*
 * Offers the fixed choices "False" and "True", in that order, as a new array on each call; the
 * facility argument is never read, so null is accepted.
 */
using System.Collections.Generic;
using App.Expressions2;
using App.Facility;
using App.Storage;

namespace ValueProviders {
    internal class BooleanValueProvider : IValueSource {
        private readonly BooleanPropertyDefinition propertyDefinition;

        public BooleanValueProvider(BooleanPropertyDefinition definition) {
            propertyDefinition = definition;
        }

        public string[] GetValuesUnder(FacilityModel facility) {
            return new List<string>() {
                "False",
                "True"
            }.ToArray();
        }
    }
}
