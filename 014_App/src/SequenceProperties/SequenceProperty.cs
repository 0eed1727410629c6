/*
 * Defines a list-format property whose default is NullString and whose instances are created as
 * tB. Its choices come from SequenceNameValueProvider, built afresh on each read with NullString
 * as the leading entry. The grid class name and description come from
 * ModelDefinitions.ErrorMessages.
 */
using Bindings2;
using Dorvetec;
using System.Collections.Generic;
using Harvesting;
using x;
using SequenceProperties;
using App.Validation;
using Dorvetec.Containers;
using Factories;

namespace SequenceProperties
{
    [PropertyDefinitionName("SequenceProperty")]
    internal class SequenceProperty : pr
    {
        public SequenceProperty(string name) : base(name)
        {
            DefaultString = NullString;
            CTU = DataFormat.List;
        }

        public override ErrorDetail CreateInstance(pw owner)
        {
            return new tB(this, owner);
        }

        public override string GetGridObjectClassName()
        {
            return global::ModelDefinitions.ErrorMessages.aJd();
        }

        public override string GetGridObjectDescription()
        {
            return global::ModelDefinitions.ErrorMessages.aJE();
        }

        internal override IValueLookup ValueProvider
        {
            get { return new SequenceNameValueProvider(NullString); }
        }
    }
}
