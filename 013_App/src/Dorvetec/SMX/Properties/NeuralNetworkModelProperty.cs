/*
 * A neural network model property instance attached to a property holder; construction passes both
 * arguments straight to PropertyInstance.
 */
using App.Model;
using Dorvetec.SMX.PropertyDefinitions;
using Dorvetec.SMX.Runs;
using Dorvetec.SMX.Values;

namespace Dorvetec.SMX.Properties
{
    class NeuralNetworkModelProperty
        : PropertyInstance
    {
        public NeuralNetworkModelProperty(PropertyDefinition pd, PropertyHolder holder)
            : base(pd, holder)
        {
        }
    }
}
