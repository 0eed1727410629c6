using AddInContexts;
using App.Facility;
using App.Model;
using App.Validation;
using AutoCompleteProviders;
using StepDefinitions;

namespace App.Tables
{
    [Dorvetec.Containers.PropertyDefinitionName( "SequenceNumberProperty" )]
    internal class SequenceNumberDefinition : PropertyDefinition , GalteZa.ISequenceNumberPropertyDefinition, GalteZa.ISequenceNumberTableColumn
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

    /// <summary>
    /// The value of a task's sequence number column: a dotted number such as "10" or "2.1.3".
    /// </summary>
    internal class SequenceNumberProperty : PropertyInstance
    {
        public SequenceNumberProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }

        /// <summary>
        /// The value read as a sequence number; null when it is empty or not a dotted number.
        /// </summary>
        public SequenceNumber? GetSequenceNumber(IRunSpaceContext context, ObjectRunSpace objectRunSpace, int execIndex)
        {
            SequenceNumber number;
            string error;
            if (SequenceNumber.TryParse(Value, out number, out error))
            {
                return number;
            }
            return null;
        }
    }
}
