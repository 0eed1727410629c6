using AddInContexts;
using App.Model;
using App.Validation;

namespace App.Tables
{
    [Dorvetec.Containers.PropertyDefinitionName( "SequenceNumberProperty" )]
    internal class SequenceNumberDefinition : PropertyDefinition , GalteZa.ISequenceNumberPropertyDefinition
    {
        public SequenceNumberDefinition( string nullString )
	    : base( nullString )
	    {
            // New sequence numbers start at "10".
            DefaultString = "10";
	    }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.aJC();
        }

        public override PropertyInstance CreateInstance(TableRow instance)
        {
            return new SequenceNumberProperty( this , instance );
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.aJc();
        }
    }
}
