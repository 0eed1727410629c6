using System;

namespace App.Collections
{
    /// <summary>
    /// Provides data about the progress of a training run.
    /// </summary>
    internal class TrainingProgressArgs : EventArgs
    {
        /// <summary>
        /// Immutable snapshot of one progress report; all values are fixed when it is created.
        /// </summary>
        private readonly int epochs;
        private readonly double trainLoss;
        private readonly double validLoss;
        private readonly double learningRate;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrainingProgressArgs"/> class.
        /// </summary>
        /// <param name="epochs">The number of epochs.</param>
        /// <param name="trainLoss">The training loss.</param>
        /// <param name="validLoss">The validation loss.</param>
        /// <param name="learningRate">The learning rate.</param>
        public TrainingProgressArgs(int epochs, double trainLoss, double validLoss, double learningRate)
        {
            this.epochs = epochs;
            this.trainLoss = trainLoss;
            this.validLoss = validLoss;
            this.learningRate = learningRate;
        }

        /// <summary>
        /// Gets the number of epochs.
        /// </summary>
        public int Epochs { get { return epochs; } }

        /// <summary>
        /// Gets the training loss.
        /// </summary>
        public double TrainLoss { get { return trainLoss; } }

        /// <summary>
        /// Gets the validation loss.
        /// </summary>
        public double ValidLoss { get { return validLoss; } }

        /// <summary>
        /// Gets the learning rate.
        /// </summary>
        public double LearningRate { get { return learningRate; } }
    }
}
