// Stand-in for TensorFlow.NET's Keras activations: tanh and linear, looked up by name.
using System;

namespace Tensorflow.Keras.Layers
{
    internal abstract class Activation
    {
        internal abstract float Apply(float x);

        /// <summary>
        /// The derivative, from the activation's output.
        /// </summary>
        internal abstract float DerivativeFromOutput(float y);
    }

    internal static class Activations
    {
        internal static Activation Get(string name)
        {
            switch (name)
            {
                case "tanh":
                    return new Tanh();
                case "linear":
                case null:
                    return new Linear();
                default:
                    throw new ArgumentException($"Unknown activation '{name}'.", nameof(name));
            }
        }

        class Tanh : Activation
        {
            internal override float Apply(float x) => (float)Math.Tanh(x);

            internal override float DerivativeFromOutput(float y) => 1 - y * y;
        }

        class Linear : Activation
        {
            internal override float Apply(float x) => x;

            internal override float DerivativeFromOutput(float y) => 1;
        }
    }
}
