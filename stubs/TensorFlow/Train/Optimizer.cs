// Stand-in for TensorFlow.NET's optimizers (Tensorflow.Train / Keras optimizers): one gradient step over all weights.
using System.Collections.Generic;

using Tensorflow.Keras.Engine;

namespace Tensorflow.Train
{
    internal abstract class Optimizer : IOptimizer
    {
        /// <summary>
        /// The number of steps taken so far.
        /// </summary>
        protected int Iterations;

        /// <summary>
        /// Takes one step: each variable moves against its gradient.
        /// </summary>
        internal void ApplyGradients(IList<(float[] variable, float[] gradient)> gradientsAndVariables)
        {
            Iterations++;
            foreach ((float[] variable, float[] gradient) in gradientsAndVariables)
                Update(variable, gradient);
        }

        protected abstract void Update(float[] variable, float[] gradient);
    }
}
