/*
 * Lists the connector names of a facility model that a destination property may pick, sorted, with
 * the optional null string first. When any node is accepted, every connector is listed. Otherwise
 * only connectors that pass the HIX/HIw check are listed, each named by its HIX instance or by
 * itself.
 */
using App.Containers;
using App.Expressions2;
using App.Facility;
using System.Collections.Generic;

namespace App.Model
{
    internal class NodeNameValueProvider : IValueSource
    {
        public NodeNameValueProvider( string nullString , bool acceptsAnyNode )
        {
            _nullString = nullString;
            _acceptsAnyNode = acceptsAnyNode;
        }
        private readonly string _nullString;
        private readonly bool _acceptsAnyNode;
        public string[  ] GetValuesUnder( FacilityModel owner )
        {
            // A null owner yields null, not an empty array.
            if ( owner == null )
            {
                return null;
            }

            var names = new List<string>();

            for ( int i = 1 ; i <= owner.Connectors.Count ; i++ )
            {
                FacilityNode entry = owner.Connectors[ i - 1 ];
                if ( _acceptsAnyNode )
                {
                    names.Add( entry.InstanceName );
                }
                else if ( entry.HIX != null && entry.HIw.GetInputLogicType() != Dorvetec.DorvetecEnums.NodeInputLogicType.None )
                {
                    {
                        // If the HIX definition has a single input node, its instance name is
                        // listed in place of the connector's own name.
                        if ( ( (FacilityModel) (object) entry.HIX.definition ).HasSingleInputNode() )
                        {
                            names.Add( entry.HIX.InstanceName );
                        }
                        else
                        {
                            names.Add( entry.InstanceName );
                        }
                    }
                }
            }
            // Sorting happens before the null string is inserted, so the null string stays at
            // index 0.
            names.Sort();
            if ( _nullString != null )

                names.Insert( 0 , _nullString );

            return names.ToArray();
        }
    }
}
