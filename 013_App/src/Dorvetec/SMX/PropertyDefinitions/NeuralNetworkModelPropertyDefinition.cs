/*
 * Defines the neural network model property type. It formats as a list, defaults to NullString,
 * and creates a NeuralNetworkModelProperty for each holder. Its grid class name and description
 * come from resource strings.
 */
using App.Model;
using GalteZa;
using Dorvetec.Containers;
using Dorvetec.SMX;
using Dorvetec.SMX.Properties;
using Dorvetec.SMX.Values;

namespace Dorvetec.SMX.PropertyDefinitions
{
    [PropertyDefinitionName("NeuralNetworkModelProperty")]
    class NeuralNetworkModelPropertyDefinition : PropertyDefinition, INeuralNetworkModelReferencePropertyDefinition, IPropertyDefinition
    {
        public NeuralNetworkModelPropertyDefinition(string name)
            : base(name)
        {
            DataFormat = Dorvetec.DataFormat.List;
            DefaultValue = NullString;
        }

        public override PropertyInstance CreateInstance(PropertyHolder holder)
        {
            return new NeuralNetworkModelProperty(this, holder);
        }

        /// <summary>
        /// Each read builds a new StringValueProvider seeded with NullString; nothing is cached.
        /// </summary>
        internal override IValueProvider ValueProvider => new StringValueProvider(NullString);

        public override string GetGridObjectClassName()
        {
            return ResMan.GetString("NeuralNetworkModelDescription");
        }
        public override string GetGridObjectDescription()
        {
            return ResMan.GetString("NeuralNetworkModelDescription_description");
        }
    }
}
