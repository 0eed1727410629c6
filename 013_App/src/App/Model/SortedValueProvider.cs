/*
 * Offers the selection-rule names known to the model context, sorted, with the optional null
 * string placed first.
 */
using AgentStatistics;
using App.Experimentation;
using App.Expressions2;
using App.Facility;

namespace App.Model
{
    internal class SortedValueProvider : IValueSource
    {

        readonly ModelContext _generator;
        readonly string _nullString;
        public SortedValueProvider( string nullString , ModelContext generator )
        {
            _nullString = nullString;
            _generator = generator;
        }

        /// <summary>
        /// The owner is not used, so a null owner still returns the names.
        /// </summary>
        public string[  ] GetValuesUnder( FacilityModel owner )
        {
            var strings = SelectionRuleType.GetNames( _generator );
            strings.Sort();

            if ( _nullString != null )
            {
                strings.Insert( 0 , _nullString );
            }

            return strings.ToArray();
        }
    }
}
