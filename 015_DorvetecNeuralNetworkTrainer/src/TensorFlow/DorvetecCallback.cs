/*
 * Hooks the end of each Keras training epoch. It records the losses and current weights into the
 * shared TrainingRunStatus, prints a progress line, and applies patience-based early stopping on
 * the validation loss. Every other callback hook does nothing. Stopping works through the model's
 * Stop_training flag, the same flag Cancel sets.
 */
using Dorvetec.NeuralNetworkTrainer.Training;

using System;
using System.Collections.Generic;
using System.Reflection;

using Tensorflow;
using Tensorflow.Keras.Callbacks;
using Tensorflow.Keras.Engine;

namespace Dorvetec.NeuralNetworkTrainer.TensorFlow
{
    /// <summary>
    /// "A snoop" for a TensorFlow training process.  This is used mainly for
    /// tracking the training progress at the end of every epoch.
    /// </summary>
    [Obfuscation(Exclude = true)]
    partial class DorvetecCallback : ICallback
    {
        private readonly TrainingRunInputs _trainingInputs;
        private readonly CallbackParams _callbackParameters;
        private readonly TrainingRunStatus _trainingStatus;
        /// <summary>
        /// Validation loss from the previous epoch that reported one, used as the baseline for the
        /// next comparison.
        /// </summary>
        private float _previousValidationLoss;
        /// <summary>
        /// Number of consecutive epochs without a sufficient drop in validation loss, reset to zero
        /// when the loss improves.
        /// </summary>
        private float _numberEpochsNoImprovement;

        public void on_predict_begin() { }

        public void on_predict_end() { }

        public void on_predict_batch_begin(long step) { }

        public void on_predict_batch_end(long end_step, Dictionary<string, Tensors> logs) { }

        public void on_train_begin() { }

        public void on_train_end() { }

        public void on_train_batch_begin(long step) { }

        public void on_train_batch_end(long end_step, Dictionary<string, float> logs) { }

        public void on_test_begin() { }

        public void on_test_end(Dictionary<string, float> logs) { }

        public void on_test_batch_begin(long step) { }

        public void on_test_batch_end(long end_step, Dictionary<string, float> logs) { }

        public void on_epoch_begin(int epoch) { }

        /// <summary>
        /// Called at the end of every epoch.
        /// </summary>
        public void on_epoch_end(int epoch, Dictionary<string, float> epoch_logs)
        {
            // The status is updated before early stopping is checked, so the stopping epoch's
            // losses and weights are already recorded.
            UpdateTrainingStatus(epoch, epoch_logs);
            CheckForEarlyStopping(epoch_logs);
        }

        public Dictionary<string, List<float>> history { get; set; }

        /// <summary>
        /// Report training progress to the user.
        /// </summary>
        internal static void ReportTrainingProgress(int epoch, float trainingLoss, float validationLoss, float testLoss)
        {
            // The same line format is used for the untrained epoch 0 and for every trained epoch.
            Console.WriteLine($"Epoch={epoch}, TrainingLoss={trainingLoss}, ValidationLoss={validationLoss}, TestLoss={testLoss}");
        }

        void UpdateTrainingStatus(int epoch, Dictionary<string, float> epoch_logs)
        {
            float trainingLoss = epoch_logs["loss"];
            // Without validation data the key is missing and NaN is used, which TrainingRunStatus
            // treats as a new best.
            if (!epoch_logs.TryGetValue("val_loss", out float validationLoss))
                validationLoss = float.NaN;
            // Runs an extra evaluation pass over the test set every epoch, and gives NaN when
            // there is no test set.
            float testLoss = (float)KeraralleLixUtilities.Evaluate(_callbackParameters.Model, _trainingInputs.TestX, _trainingInputs.TestY);
            _trainingStatus.Update(trainingLoss, validationLoss, testLoss, _callbackParameters.Model.GetWeights(), _callbackParameters.Model.GetBiases());
            ReportTrainingProgress(epoch + 1, trainingLoss, validationLoss, testLoss);
        }

        void CheckForEarlyStopping(Dictionary<string, float> epoch_logs)
        {
            // With no validation loss, early stopping never applies and training runs to max
            // epochs unless cancelled.
            if (!epoch_logs.TryGetValue("val_loss", out float validation_loss))
                return;

            double improvement = Math.Abs(validation_loss - _previousValidationLoss);

            // Example with min delta 0.01: going from 0.50 to 0.495 improves by only 0.005, so the
            // counter still rises, while going to 0.48 resets it.
            if ((validation_loss < _previousValidationLoss) && (improvement >= _trainingInputs.EarlyStoppingMinDelta))
            {
                _numberEpochsNoImprovement = 0;
            }
            else
            {
                // No substantial improvement.
                _numberEpochsNoImprovement++;
                // Equality fires exactly once, on the epoch where the count reaches the patience,
                // and sets the stop reason before stopping the model.
                if (_numberEpochsNoImprovement == _trainingInputs.EarlyStoppingPatience)
                {
                    _trainingStatus.TrainingStopReason = TrainingStopReason.EarlyStoppingPatienceLimitReached;
                    _callbackParameters.Model.Stop_training = true;
                }
            }

            _previousValidationLoss = validation_loss;
        }
    }
}
