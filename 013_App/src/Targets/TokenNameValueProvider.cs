/*
 * Lists the token names that can be chosen in a facility: every token definition's name, sorted,
 * with the default token name inserted first. When no facility is given the result is null.
 */
using App.Facility;
using App.Tokens;
using App.Expressions2;
using System.Collections.Generic;

namespace Targets
{
    internal class TokenNameValueProvider(string nullValueText) : IValueSource
    {
        private string nullText = nullValueText;
        public string[] GetValuesUnder(FacilityModel facility)
        {
            if (facility == null) { return null; }

            List<string> names = [];

            foreach (TokenDefinition definition in facility.GetTokenDefinitions())
            {
                names.Add(definition.Name);
            }

            // Sorting happens before the insert, so the default name stays at index 0. A
            // definition whose name matches the default name appears a second time.
            names.Sort();
            names.Insert(0, TokenDefinition.DefaultTokenName);

            return names.ToArray();
        }
    }
}
