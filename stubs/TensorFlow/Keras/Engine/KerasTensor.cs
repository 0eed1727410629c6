// Stand-in for TensorFlow.NET's Tensorflow.Keras.Engine.KerasTensor: a symbolic tensor that records the layer it came from.
using Tensorflow.Framework.Models;

namespace Tensorflow.Keras.Engine
{
    public class KerasTensor
    {
        internal KerasTensor(TensorSpec spec, Layer producer, KerasTensor input)
        {
            Spec = spec;
            Producer = producer;
            Input = input;
        }

        internal TensorSpec Spec { get; }

        /// <summary>
        /// The layer that outputs this tensor.
        /// </summary>
        internal Layer Producer { get; }

        /// <summary>
        /// The tensor the producing layer was applied to; null for the model's input.
        /// </summary>
        internal KerasTensor Input { get; }
    }
}
