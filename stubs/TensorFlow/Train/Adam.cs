// Stand-in for the Keras Adam optimizer of TensorFlow.NET: adaptive moments with bias correction (optionally AMSGrad).
using System;
using System.Collections.Generic;

namespace Tensorflow.Train
{
    internal class Adam : Optimizer
    {
        readonly float _learningRate;
        readonly float _beta1;
        readonly float _beta2;
        readonly float _epsilon;
        readonly bool _amsgrad;
        readonly Dictionary<float[], (float[] m, float[] v, float[] vMax)> _moments = new Dictionary<float[], (float[], float[], float[])>();

        internal Adam(float learningRate, float beta1, float beta2, float epsilon, bool amsgrad, string name)
        {
            _learningRate = learningRate;
            _beta1 = beta1;
            _beta2 = beta2;
            _epsilon = epsilon;
            _amsgrad = amsgrad;
            Name = name;
        }

        internal string Name { get; }

        protected override void Update(float[] variable, float[] gradient)
        {
            if (!_moments.TryGetValue(variable, out (float[] m, float[] v, float[] vMax) moments))
                _moments[variable] = moments = (new float[variable.Length], new float[variable.Length], new float[variable.Length]);
            double correction1 = 1 - Math.Pow(_beta1, Iterations);
            double correction2 = 1 - Math.Pow(_beta2, Iterations);
            for (int i = 0; i < variable.Length; i++)
            {
                moments.m[i] = _beta1 * moments.m[i] + (1 - _beta1) * gradient[i];
                moments.v[i] = _beta2 * moments.v[i] + (1 - _beta2) * gradient[i] * gradient[i];
                float v = moments.v[i];
                if (_amsgrad)
                    v = moments.vMax[i] = Math.Max(moments.vMax[i], v);
                double mHat = moments.m[i] / correction1;
                double vHat = v / correction2;
                variable[i] -= (float)(_learningRate * mHat / (Math.Sqrt(vHat) + _epsilon));
            }
        }
    }
}
