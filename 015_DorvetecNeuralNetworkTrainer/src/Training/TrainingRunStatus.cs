/*
 * Mutable record of training progress shared by TrainCore, the epoch callback and Cancel. It keeps
 * the latest losses and the epoch with the lowest validation loss, together with that epoch's
 * weights and biases.
 */
using System;
using System.Reflection;

namespace Dorvetec.NeuralNetworkTrainer.Training
{
    [Obfuscation(Exclude = true)]
    public enum TrainingStopReason
    {
        /// <summary>
        /// As the zero value, this is the stop reason whenever neither early stopping nor Cancel
        /// sets another.
        /// </summary>
        MaxEpochsLimitReached,
        EarlyStoppingPatienceLimitReached,
        Cancelled
    }

    public class TrainingRunStatus
    {
        public int EpochsCompleted;
        /// <summary>
        /// Stays 0 when no epoch beats the initial validation loss, which means the untrained
        /// weights remain best.
        /// </summary>
        public int BestEpochNumber;
        public double ValidationLoss;
        public double BestValidationLoss;
        public double TrainingLoss;
        public double TestLoss;
        public float[][,] BestWeights;
        public float[][] BestBiases;
        public DateTime TrainingStartTime;
        public TrainingStopReason TrainingStopReason;

        public TrainingRunStatus(double trainingLoss, double validationLoss, double testLoss, float[][,] bestWeights, float[][] bestBiases)
        {
            ValidationLoss = validationLoss;
            BestValidationLoss = validationLoss;
            TrainingLoss = trainingLoss;
            TestLoss = testLoss;
            BestWeights = bestWeights;
            BestBiases = bestBiases;
            // Taken at construction, after the initial evaluation, not from the inputs file's
            // start time.
            TrainingStartTime = DateTime.Now;
        }

        public void Update(double trainingLoss, double validationLoss, double testLoss, float[][,] weights, float[][] biases)
        {
            EpochsCompleted++;
            TrainingLoss = trainingLoss;
            ValidationLoss = validationLoss;
            TestLoss = testLoss;
            // A NaN loss (no validation data) makes every epoch the new best, so the last epoch's
            // weights are returned. The strict less-than keeps the earlier epoch on ties.
            if (double.IsNaN(validationLoss) || (ValidationLoss < BestValidationLoss))
            {
                BestEpochNumber = EpochsCompleted;
                BestValidationLoss = ValidationLoss;
                BestWeights = weights;
                BestBiases = biases;
            }
        }
    }
}
