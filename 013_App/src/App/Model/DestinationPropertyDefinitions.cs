/*
 * Registers the factories that turn a property-definition key into a definition object, each built
 * with the name passed to Create.
 */
using App.Expressions2;
using App.Tables;
using System.Collections.Generic;

namespace App.Model
{
    internal class DestinationPropertyDefinitions : IFactoryProvider
    {
        public List<FactoryEntry> Factories => HXV;

        public List<FactoryEntry> HXV
        {
            get
            {
                var items = new List<FactoryEntry>();
                var item = new FactoryEntry
                           {
                               Key = "SequenceDestinationProperty" ,
                               Create = name => new SequenceDestinationDefinition( name )
                           };
                items.Add( item );
                // TransferNodeProperty maps to the same definition type as
                // SequenceDestinationProperty, so both keys yield a SequenceDestinationDefinition.
                item = new FactoryEntry { Key = "TransferNodeProperty" , Create = name => new SequenceDestinationDefinition( name ) };
                items.Add( item );

                return items;
            }
        }
    }
}
