/*
 * Provides the travel steering type names from a stored context as a sorted value list, with an
 * optional null entry placed first.
 */
using System.Collections.Generic;
using AgentStatistics;
using App.Experimentation;
using App.Expressions2;
using App.Facility;

namespace Targets
{
    internal class ValueListProvider : IValueSource
    {
        private readonly string _nullValue;
        private readonly ModelContext _context;

        public ValueListProvider(string nullValue, ModelContext context)
        {
            _nullValue = nullValue;
            _context = context;
        }

        public string[] GetValuesUnder(FacilityModel model)
        {
            // The model argument is not used. For example, names B and A with a null entry of
            // "(none)" give "(none)", "A", "B".
            List<string> l = TravelSteeringType.GetNames(_context);
            l.Sort();
            if (_nullValue != null)
            {
                l.Insert(0, _nullValue);
            }

            return l.ToArray();
        }
    }
}
