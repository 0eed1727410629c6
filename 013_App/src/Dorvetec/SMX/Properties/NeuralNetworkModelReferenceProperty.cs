/*
 * Reference form of a neural network model property. HasValue always returns true, and
 * MakesPropertyReference matches a definition only when it equals, by ==, the one this instance
 * was built with.
 */
namespace Dorvetec.SMX.Properties
{
    class NeuralNetworkModelReferenceProperty 
        : PropertyReferenceProperty
    {
        public NeuralNetworkModelReferenceProperty(PropertyDefinitions.NeuralNetworkModelPropertyDefinition pd, PropertyHolder holder)
            : base(pd, holder)
        {
        }

        public override bool HasValue()
        {
            return true;
        }

        public override bool MakesPropertyReference(global::App.Model.PropertyDefinition property)
        {
            return property == PropertyDefinition;
        }
    }
}
