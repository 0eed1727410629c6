using App.Model;
using GalteZa;
using Dorvetec.Containers;
using Dorvetec.SMX;
using Dorvetec.SMX.Properties;
using Dorvetec.SMX.Values;

namespace Dorvetec.SMX.PropertyDefinitions
{
    /// <summary>
    /// This name is what the definition is registered under, so renaming it changes how it is
    /// looked up.
    /// </summary>
    [PropertyDefinitionName("RateTableProperty")]
    class RateTablePropertyDefinition : PropertyDefinition, IRateTableReferencePropertyDefinition, IPropertyDefinition
    {
        public RateTablePropertyDefinition(string name)
            : base(name)
        {
            // Values are picked from a list rather than typed freely.
            DataFormat = Dorvetec.DataFormat.List;
        }

        public override string GetGridObjectClassName()
        {
            return ResMan.GetString("RateTableDescription");
        }
        public override string GetGridObjectDescription()
        {
            return ResMan.GetString("RateTableDescription_description");
        }

        public override PropertyInstance CreateInstance(PropertyHolder holder)
        {
            return new RateTableProperty(this, holder);
        }

        /// <summary>
        /// A new provider built from NullString is returned on every access.
        /// </summary>
        internal override IValueProvider ValueProvider => new StringValueProvider(NullString);
    }
}
