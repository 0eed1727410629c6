// Stand-in for TensorFlow.NET's Tensorflow.Keras.Layers.InputLayer: the model's input, with no weights.
using Tensorflow.Framework.Models;
using Tensorflow.Keras.Engine;

namespace Tensorflow.Keras.Layers
{
    public class InputLayer : Layer
    {
        internal InputLayer(int units)
        {
            Output = new KerasTensor(new TensorSpec(units), this, null);
        }

        internal KerasTensor Output { get; }

        internal override TensorSpec Build(int inputUnits)
        {
            return Output.Spec;
        }
    }
}
