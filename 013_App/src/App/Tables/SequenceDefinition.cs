/*
 * Defines the sequence property column: its value defaults to the null string, is shown as a list,
 * and is held by an ElementFlow row value.
 */
using AddInContexts;
using App.Expressions2;
using App.Model;
using SequenceProperties;

namespace App.Tables
{
    [Dorvetec.Containers.PropertyDefinitionName( "SequenceProperty" )]
    internal class SequenceDefinition : PropertyDefinition
    {
        public SequenceDefinition( string nullString )
	    : base( nullString )
	    {
            DefaultString = NullString;
            duY = Dorvetec.DataFormat.List;
	    }

        public override PropertyInstance CreateInstance(TableRow instance)
        {
            return new ElementFlow( this , instance );
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.aJd();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.aJE();
        }

        internal override IValueSource ValueProvider
        {
            // A new provider is made on each read, so the list of tables and sequence properties
            // is built afresh from NullString.
            get { return new SequenceValueProvider( NullString ); }
        }
    }
}
