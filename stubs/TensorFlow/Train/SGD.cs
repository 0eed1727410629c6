// Stand-in for the Keras SGD optimizer of TensorFlow.NET: gradient descent with momentum.
using System.Collections.Generic;

namespace Tensorflow.Train
{
    internal class SGD : Optimizer
    {
        readonly float _learningRate;
        readonly float _momentum;
        readonly Dictionary<float[], float[]> _velocities = new Dictionary<float[], float[]>();

        internal SGD(float learningRate, float momentum)
        {
            _learningRate = learningRate;
            _momentum = momentum;
        }

        /// <summary>
        /// velocity = momentum * velocity - learning rate * gradient; variable += velocity.
        /// </summary>
        protected override void Update(float[] variable, float[] gradient)
        {
            if (!_velocities.TryGetValue(variable, out float[] velocity))
                _velocities[variable] = velocity = new float[variable.Length];
            for (int i = 0; i < variable.Length; i++)
            {
                velocity[i] = _momentum * velocity[i] - _learningRate * gradient[i];
                variable[i] += velocity[i];
            }
        }
    }
}
