/*
 * Holds one training job's settings and datasets as read from the inputs file, converting each
 * float array to an NDArray. A missing dataset becomes a zero-dimension NDArray, so Evaluate and
 * Fit detect absence by ndim being 0 and not by null.
 */
using System;
using System.Reflection;
using Tensorflow;
using Tensorflow.NumPy;

namespace Dorvetec.NeuralNetworkTrainer.Training
{
    [Obfuscation(Exclude = true)]
    public enum OptimizerType
    {
        /// <summary>
        /// Value 0. TrainCore picks Adam for any value other than SGDM, including unknown integers
        /// read from the file.
        /// </summary>
        Adam,
        /// <summary>
        /// Value 1, which selects SGD with momentum, using Momentum and LearningRate.
        /// </summary>
        SGDM
    }

    /// <summary>
    /// Contains all inputs needed to train a neural network using TensorFlow.NET.
    /// </summary>
    public class TrainingRunInputs
    {
        internal readonly DateTime StartTime;
        internal readonly int MaxEpochs;
        internal readonly OptimizerType OptimizerType;
        internal readonly float LearningRate;
        internal readonly float Momentum;
        internal readonly float Beta1;
        internal readonly float Beta2;
        internal readonly float EarlyStoppingMinDelta;
        internal readonly float EarlyStoppingPatience;
        /// <summary>
        /// One node count per hidden layer. An empty array builds a model whose input feeds the
        /// output layer directly.
        /// </summary>
        internal readonly int[] NumberHiddenNodes;
        internal NDArray TrainX;
        internal NDArray TrainY;
        internal NDArray ValidationX;
        internal NDArray ValidationY;
        internal NDArray TestX;
        internal NDArray TestY;
        /// <summary>
        /// Null leaves the TensorFlow random seed untouched.
        /// </summary>
        internal int? RandomSeed;

        public TrainingRunInputs(DateTime startTime, int maxEpochs, OptimizerType optimizerType, float learningRate, float momentum, float beta1, 
                float beta2, float earlyStoppingMinDelta, int earlyStoppingPatience, int[] numberHiddenNodes, float[,] trainX, float[] trainY, 
                float[,] validationX, float[] validationY, float[,] testX, float[] testY, int? randomSeed)
        {
            StartTime = startTime;
            MaxEpochs = maxEpochs;
            OptimizerType = optimizerType;
            LearningRate = learningRate;
            Momentum = momentum;
            Beta1 = beta1;
            Beta2 = beta2;
            EarlyStoppingMinDelta = earlyStoppingMinDelta;
            EarlyStoppingPatience = earlyStoppingPatience;
            NumberHiddenNodes = numberHiddenNodes;
            // new NDArray(0) stands for an absent dataset, and the ndim checks downstream rely on
            // it.
            TrainX = trainX != null ? new NDArray(trainX) : new NDArray(0);
            TrainY = trainY != null ? new NDArray(trainY) : new NDArray(0);
            ValidationX = validationX != null ? new NDArray(validationX) : new NDArray(0);
            ValidationY = validationY != null ? new NDArray(validationY) : new NDArray(0);
            TestX = testX != null ? new NDArray(testX) : new NDArray(0);
            TestY = testY != null ? new NDArray(testY) : new NDArray(0);
            RandomSeed = randomSeed;
        }
    }
}
