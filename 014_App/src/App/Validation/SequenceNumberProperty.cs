/*
 * Defines a sequence-number property whose default text is "10" and whose instances are created as
 * SequenceProperties.tA, with its grid class name and description taken from
 * ModelDefinitions.ErrorMessages.
 */
using Bindings2;
using GalteZa;
using x;
using Dorvetec.Containers;

namespace App.Validation
{
    [PropertyDefinitionName("SequenceNumberProperty")]
    internal class SequenceNumberProperty : pr, ISequenceNumberPropertyDefinition
    {
        public SequenceNumberProperty(string name) : base(name)
        {
            DefaultString = "10";
        }

        public override string GetGridObjectClassName()
        {
            return global::ModelDefinitions.ErrorMessages.aJC();
        }

        public override ErrorDetail CreateInstance(pw owner)
        {
            return new SequenceProperties.tA(this, owner);
        }

        public override string GetGridObjectDescription()
        {
            return global::ModelDefinitions.ErrorMessages.aJc();
        }
    }
}
