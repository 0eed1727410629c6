using Dorvetec.NeuralNetworkTrainer.Training;

using System;
using System.Collections.Generic;

using Tensorflow;
using Tensorflow.Framework.Models;
using Tensorflow.Keras.Engine;
using Tensorflow.NumPy;
using Tensorflow.Train;
using Tensorflow.Util;

using static Tensorflow.KerasApi;

namespace Dorvetec.NeuralNetworkTrainer.TensorFlow
{
    /// <summary>
    /// The model's weights list alternates per Dense layer: kernel at even indices, bias at odd
    /// indices; GetWeights, GetBiases and TrySetWeightsAndBiases depend on that order.
    /// </summary>
    public static class KeraralleLixUtilities
    {
        public static void Compile(this IModel model, IOptimizer optimizer)
        {
            // Compile the TensorFlow model.
            model.compile(optimizer, keras.losses.MeanSquaredError());
        }

        /// <summary>
        /// Creates a using block for training a model.
        /// </summary>
        /// <returns>Disposable object.</returns>
        public static IDisposable CreateSessionFence()
        {
            return new SessionDisposer();
        }

        /// <summary>
        /// Calls the TensorFlow APIs to create a KerasModel object given an input shape and
        /// hidden layers in a feed forward topology.
        /// </summary>
        public static IModel CreateTensorFlowModel(int inputCount, int[] hiddenNodeCounts)
        {
            // Topology: inputCount inputs, tanh hidden layers of the given sizes, one linear
            // output.
            int hiddenLayerCount = hiddenNodeCounts.Length;

            // Create the input layer.
            KerasTensor input = keras.layers.Input(inputCount);
            Tensors feedForward = input;

            // Create the hidden layers.
            for (int layerIndex = 0; layerIndex < hiddenLayerCount; layerIndex++)
                feedForward = keras.layers.Dense(hiddenNodeCounts[layerIndex], "tanh").Apply(feedForward);

            // Create the output layer.
            Tensors outputs = keras.layers.Dense(1, "linear").Apply(feedForward);

            // Create the model.
            return keras.Model(input, outputs);
        }

        /// <summary>
        /// Returns NaN when either array is the zero-dimensional placeholder for an absent set, or
        /// when no "loss" entry is returned.
        /// </summary>
        public static double Evaluate(this IModel model, NDArray x, NDArray y)
        {
            if ((x.ndim == 0) || (y.ndim == 0))
                return double.NaN;

            Dictionary<string, float> lossDictionary = model.evaluate(x, y);
            if (!lossDictionary.TryGetValue("loss", out float evaluatedLoss))
                return double.NaN;
            return evaluatedLoss;
        }

        /// <summary>
        /// Fit (aka, train, aka, perform machine learning on) a TensorFlow IModel object based on the supplied input values.
        /// </summary>
        public static void Fit(this IModel model, TrainingRunInputs trainingInputs, List<ICallback> callbacks)
        {
            // Validation data is passed only when present; otherwise no val_loss is logged, which
            // disables early stopping and makes each epoch's validation loss NaN.
            if (trainingInputs.ValidationY.ndim != 0)
            {
                model.fit(trainingInputs.TrainX, trainingInputs.TrainY,
                    batch_size: 32,
                    epochs: trainingInputs.MaxEpochs,
                    verbose: 1,   // <-- Output one line per epoch.
                    callbacks: callbacks,
                    validation_split: 0.0f,   // <-- Validation split disallowed when validation_data provided for .fit().
                    validation_data: (trainingInputs.ValidationX, trainingInputs.ValidationY),
                    validation_step: int.MaxValue,
                    shuffle: true,
                    initial_epoch: 0,
                    max_queue_size: 10,
                    workers: 4,
                    use_multiprocessing: true);
            }
            else
            {
                model.fit(trainingInputs.TrainX, trainingInputs.TrainY,
                    batch_size: 32,
                    epochs: trainingInputs.MaxEpochs,
                    verbose: 1,   // <-- Output one line per epoch.
                    callbacks: callbacks,
                    validation_split: 0.0f,
                    shuffle: true,
                    initial_epoch: 0,
                    max_queue_size: 10,
                    workers: 4,
                    use_multiprocessing: true);
            }
        }

        /// <summary>
        /// Gets the biases of a neural network.
        /// </summary>
        public static float[][] GetBiases(this IModel model)
        {
            List<NDArray> weightsAndBiasWeights = model.weights;

            // Layers includes the input layer, which has no weights, so the count is one less;
            // with 2 hidden layers that is 3 Dense layers.
            float[][] biases = new float[model.Layers.Count - 1][];

            // Biases start at index 1 and skip every kernel.
            int weightsIndex = 1;
            for (int i = 0; i < biases.GetLength(0); i++)
            {
                // Even indices of the Weight property are the coefficients for each node,
                // Odd indices are the biases.
                biases[i] = [];
                // Growing the array for each value copies it each time; results are one bias per
                // node.
                foreach (float biasValue in weightsAndBiasWeights[weightsIndex])
                    biases[i] = [.. biases[i], biasValue];

                weightsIndex += 2;
            }

            return biases;
        }

        /// <summary>
        /// Gets the weights of a neural network.
        /// </summary>
        public static float[][,] GetWeights(this IModel model)
        {
            List<NDArray> weightsAndBiasWeights = model.weights;

            // One kernel matrix per Dense layer, shaped [inputs, nodes].
            float[][,] weights = new float[model.Layers.Count - 1][,];

            int weightsIndex = 0;
            for (int i = 0; i < weights.GetLength(0); i++)
            {
                // Even indices of the Weight property are the coefficients for each layer,
                // Odd indices are the biases. 
                weights[i] = (float[,])(Array)weightsAndBiasWeights[weightsIndex].ToMultiDimArray<float>();

                weightsIndex += 2;
            }

            return weights;
        }

        /// <summary>
        /// Attempt to set the layer weights and biases of a TensorFlow neural network.
        /// </summary>
        public static bool TrySetWeightsAndBiases(this IModel model, float[][,] weights, float[][] biases)
        {
            // List the existing weights to modify.
            List<NDArray> weightsAndBiasWeights = model.weights;

            // Check to make sure the sizes of the layers are the same.
            if (((model.Layers.Count - 1) != weights.GetLength(0)) || ((model.Layers.Count - 1) != biases.GetLength(0)))
                return false;

            // Check to make sure the sizes of the weights are the same: Even indices are layer weights, odd indices are biases.
            int layerIndex = 0;
            // Kernel shapes must match exactly; on a mismatch it returns false before
            // model.weights is assigned, so the model keeps its old weights.
            for (int i = 0; i < weights.GetLength(0); i++)
            {
                if ((weightsAndBiasWeights[layerIndex].dims[0] != weights[i].GetLength(0)) || (weightsAndBiasWeights[layerIndex].dims[1] != weights[i].GetLength(1)))
                    return false;

                // Set the new weights
                weightsAndBiasWeights[layerIndex] = new NDArray(weights[i]);

                // Advance the layer index by 2 to address the next layer weights.
                layerIndex += 2;
            }

            // Check to make sure the sizes of the biases are the same: Even indices are layer weights, odd indices are biases.
            layerIndex = 1;
            for (int i = 0; i < biases.GetLength(0); i++)
            {
                if (weightsAndBiasWeights[layerIndex].dims[0] != biases[i].Length)
                    return false;

                // Set the new biases
                weightsAndBiasWeights[layerIndex] = new NDArray(biases[i]);

                // Advance the layer index by 2:
                layerIndex += 2;
            }

            // Set the weights and biases:
            try
            {
                // Exceptions from the assignment are reported as false instead of being thrown.
                model.weights = weightsAndBiasWeights;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the Keras session when a block from CreateSessionFence ends.
        /// </summary>
        class SessionDisposer : IDisposable
        {
            public void Dispose()
            {
                Tensorflow.KerasApi.keras.backend.clear_session();
            }
        }
    }
}
