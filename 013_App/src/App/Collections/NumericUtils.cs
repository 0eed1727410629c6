using AddInRegistry;

namespace App.Collections
{
    /// <summary>
    /// Helpers the neural network training data commands call on a run.
    /// </summary>
    internal static class NumericUtils
    {
        /// <summary>
        /// The run's simulated time: NaN while there is no active model or the run is busy, which
        /// keeps training data generation disabled.
        /// </summary>
        public static double GetSimulationTime(ExperimentRunner run)
        {
            return run.GetSimulatedTime();
        }

        /// <summary>
        /// Runs the model fast in neural network training data mode, its progress shown through the run's
        /// progress ratio; the callback is invoked as the run hands back.
        /// </summary>
        public static void RunWithProgress(ExperimentRunner run, AgentStatistics.CalendarCore.Callback callback)
        {
            run.RunFast(callback, ExperimentRunner.RunMode.GenerateNeuralNetworkTrainingData);
        }
    }
}
