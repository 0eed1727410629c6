/*
 * Copies the final TrainingRunStatus into a read-only struct and serializes it for the parent
 * process. WriteToBinary fixes the layout: a header of start time, stop reason, epoch counts and
 * losses; then the layer count with each weight matrix's dimensions; then the weights row by row;
 * then the biases with no length prefix.
 */
using System;
using System.IO;

namespace Dorvetec.NeuralNetworkTrainer.Training
{
    /// <summary>
    /// Encapsulate results of the TensorFlow training process needed by the parent process.
    /// </summary>
    internal readonly struct TrainingRunResults
    {
        /// <summary>
        /// The best weight and bias arrays are shared by reference with the status, not cloned.
        /// </summary>
        internal TrainingRunResults(TrainingRunStatus status)
        {
            StartTime = status.TrainingStartTime;
            StopReason = status.TrainingStopReason;
            EpochsCompleted = status.EpochsCompleted;
            TrainingLoss = status.TrainingLoss;
            ValidationLoss = status.ValidationLoss;
            TestLoss = status.TestLoss;
            BestValidationEpochNumber = status.BestEpochNumber;
            BestValidationLoss = status.BestValidationLoss;
            BestWeights = status.BestWeights;
            BestBiases = status.BestBiases;
        }

        #region Properties

        internal DateTime StartTime { get; }

        internal TrainingStopReason StopReason { get; }

        internal int EpochsCompleted { get; }

        internal double TrainingLoss { get; }

        internal double ValidationLoss { get; }

        internal double TestLoss { get; }

        internal int BestValidationEpochNumber { get; }

        internal double BestValidationLoss { get; }

        internal float[][,] BestWeights { get; }

        internal float[][] BestBiases { get; }

        #endregion

        /// <summary>
        /// Write the results to a binary file for consumption by the parent process.
        /// </summary>
        internal void WriteToBinary(string filePath)
        {
            using BinaryWriter bw = new(File.Open(filePath, FileMode.OpenOrCreate));

            // DateTime.ToBinary keeps the kind and ticks so that the value can be restored with
            // DateTime.FromBinary.
            bw.Write(StartTime.ToBinary());
            // Written as an int: 0 for max epochs, 1 for early stopping, 2 for cancelled.
            bw.Write((int)StopReason);
            bw.Write(EpochsCompleted);
            // Losses are written as 8-byte doubles even though the callback produces floats.
            bw.Write(TrainingLoss);
            bw.Write(ValidationLoss);
            bw.Write(TestLoss);
            bw.Write(BestValidationEpochNumber);
            bw.Write(BestValidationLoss);

            // Write out the dimensions for each set of weights.
            bw.Write(BestWeights.Length);
            // All dimensions are written before any values, so a reader can allocate every matrix
            // first.
            for (int weightsIndex = 0; weightsIndex < BestWeights.Length; weightsIndex++)
            {
                bw.Write(BestWeights[weightsIndex].GetLength(0));
                bw.Write(BestWeights[weightsIndex].GetLength(1));
            }

            // Write out the flattened weights arrays.
            for (int weightsIndex = 0; weightsIndex < BestWeights.Length; weightsIndex++)
            {
                // Row-major order: a 2×3 matrix writes [0,0], [0,1], [0,2], then [1,0], [1,1],
                // [1,2].
                for (int i = 0; i < BestWeights[weightsIndex].GetLength(0); i++)
                {
                    for (int j = 0; j < BestWeights[weightsIndex].GetLength(1); j++)
                    {
                        bw.Write(BestWeights[weightsIndex][i, j]);
                    }
                }
            }

            // Write out the flattened bias arrays.
            for (int biasesIndex = 0; biasesIndex < BestBiases.Length; biasesIndex++)
            {
                // No bias counts are written, so the reader must infer each bias length from the
                // layout.
                for (int i = 0; i < BestBiases[biasesIndex].Length; i++)
                    bw.Write(BestBiases[biasesIndex][i]);
            }
        }
    }
}
