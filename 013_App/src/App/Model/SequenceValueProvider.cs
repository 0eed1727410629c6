/*
 * Builds the choices for a sequence property. These are the sorted names of the owner's tables
 * that have a key property, then the owner's sequence-property names, sorted separately, with the
 * optional null string first.
 */
using App.Expressions2;
using App.Facility;
using App.Tables;
using System.Collections.Generic;

namespace App.Model
{
    internal class SequenceValueProvider : IValueSource
    {
        private readonly string _nullString;

        public SequenceValueProvider( string nullString )
        {
            _nullString = nullString;
        }

        public string[  ] GetValuesUnder( FacilityModel owner )
        {
            if ( owner == null )
            {
                return null;
            }

            var names = new List<string>();

            foreach ( Table2 entry in owner.GetTables() )
            {
                // A key property index of -1 means the table has none, so the table is left out.
                if ( entry.GetScopeContext().GetKeyPropertyIndex() != -1 )
                {
                    names.Add( entry.Name );
                }
            }
            names.Sort();

            var sequenceProps = new List<string>( owner.GetElementNames( property => property is SequenceDefinition ) );
            sequenceProps.Sort();
            // These are appended after the table names, so the result is two sorted blocks rather
            // than one merged order.
            names.AddRange( sequenceProps );

            if ( _nullString != null )
            {
                names.Insert( 0 , _nullString );
            }

            return names.ToArray();
        }
    }
}
