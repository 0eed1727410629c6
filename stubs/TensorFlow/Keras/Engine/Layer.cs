// Stand-in for TensorFlow.NET's Tensorflow.Keras.Engine.Layer: a Keras layer applied to symbolic tensors.
using Tensorflow.Framework.Models;

namespace Tensorflow.Keras.Engine
{
    public abstract class Layer
    {
        /// <summary>
        /// Connects the layer to its input and gives the tensor it outputs.
        /// </summary>
        public Tensors Apply(Tensors inputs)
        {
            KerasTensor input = inputs.Items[0];
            return new KerasTensor(Build(input.Spec.Units), this, input);
        }

        /// <summary>
        /// Creates the layer's weights for the given number of inputs and gives its output shape.
        /// </summary>
        internal abstract TensorSpec Build(int inputUnits);
    }
}
