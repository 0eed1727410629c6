// Stand-in for TensorFlow.NET's Tensorflow.Keras.Layers.Dense: a fully connected layer, output = activation(input x kernel + bias).
using System;

using Tensorflow.Framework.Models;
using Tensorflow.Keras.Engine;

using static Tensorflow.Binding;

namespace Tensorflow.Keras.Layers
{
    public class Dense : Layer
    {
        readonly int _units;
        readonly Activation _activation;
        int _inputUnits;
        float[] _lastInput;
        float[] _lastOutput;

        internal Dense(int units, Activation activation)
        {
            if (units <= 0)
                throw new ArgumentOutOfRangeException(nameof(units), "Units must be greater than zero.");
            _units = units;
            _activation = activation;
        }

        /// <summary>
        /// [inputs, units], row-major.
        /// </summary>
        internal float[] Kernel { get; private set; }

        internal float[] Bias { get; private set; }

        internal float[] KernelGradient { get; private set; }

        internal float[] BiasGradient { get; private set; }

        internal int InputUnits => _inputUnits;

        internal int Units => _units;

        /// <summary>
        /// Glorot-uniform kernel drawn from the global generator (so a set seed fixes it), zero bias.
        /// </summary>
        internal override TensorSpec Build(int inputUnits)
        {
            _inputUnits = inputUnits;
            Kernel = new float[inputUnits * _units];
            Bias = new float[_units];
            KernelGradient = new float[Kernel.Length];
            BiasGradient = new float[Bias.Length];
            double limit = Math.Sqrt(6.0 / (inputUnits + _units));
            for (int i = 0; i < Kernel.Length; i++)
                Kernel[i] = (float)((tf.Random.NextDouble() * 2 - 1) * limit);
            return new TensorSpec(_units);
        }

        /// <summary>
        /// Outputs of a batch of rows; the input and output are kept for Backward.
        /// </summary>
        internal float[] Forward(float[] input, int rows)
        {
            float[] output = new float[rows * _units];
            for (int row = 0; row < rows; row++)
            {
                for (int unit = 0; unit < _units; unit++)
                {
                    float sum = Bias[unit];
                    for (int i = 0; i < _inputUnits; i++)
                        sum += input[row * _inputUnits + i] * Kernel[i * _units + unit];
                    output[row * _units + unit] = _activation.Apply(sum);
                }
            }
            _lastInput = input;
            _lastOutput = output;
            return output;
        }

        /// <summary>
        /// From the loss gradient of the last Forward's outputs, fills KernelGradient and
        /// BiasGradient and gives the loss gradient of its inputs.
        /// </summary>
        internal float[] Backward(float[] outputGradient, int rows)
        {
            Array.Clear(KernelGradient, 0, KernelGradient.Length);
            Array.Clear(BiasGradient, 0, BiasGradient.Length);
            float[] inputGradient = new float[rows * _inputUnits];
            for (int row = 0; row < rows; row++)
            {
                for (int unit = 0; unit < _units; unit++)
                {
                    int o = row * _units + unit;
                    float delta = outputGradient[o] * _activation.DerivativeFromOutput(_lastOutput[o]);
                    BiasGradient[unit] += delta;
                    for (int i = 0; i < _inputUnits; i++)
                    {
                        KernelGradient[i * _units + unit] += _lastInput[row * _inputUnits + i] * delta;
                        inputGradient[row * _inputUnits + i] += Kernel[i * _units + unit] * delta;
                    }
                }
            }
            return inputGradient;
        }
    }
}
