using Dorvetec.NeuralNetworkTrainer.Training;

using Tensorflow.Keras.Callbacks;

namespace Dorvetec.NeuralNetworkTrainer.TensorFlow
{
    partial class DorvetecCallback
    {
        /// <summary>
        /// Keeps the inputs (test data, early-stopping settings), the watched model and the status
        /// that each epoch updates.
        /// </summary>
        internal DorvetecCallback(TrainingRunInputs trainingInputs, CallbackParams callbackParameters, TrainingRunStatus trainingStatus)
        {
            _trainingInputs = trainingInputs;
            _callbackParameters = callbackParameters;
            _trainingStatus = trainingStatus;
        }
    }
}
