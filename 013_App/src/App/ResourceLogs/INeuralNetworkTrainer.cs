namespace App.ResourceLogs
{
    /// <summary>
    /// Trains a neural network model for the neural network models view.
    /// </summary>
    internal interface INeuralNetworkTrainer
    {
        /// <summary>
        /// The trained model that replaces the given one, or null when training was cancelled or
        /// failed.
        /// </summary>
        App.Experimentation.FeedforwardModel TrainNeuralNetworkModel(App.Experimentation.FeedforwardModel model);
    }
}
