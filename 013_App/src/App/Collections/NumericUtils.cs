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
        /// How far training data generation has got, in percent: the samples the networks chosen for
        /// generation hold over the samples they are to collect (0 when none is chosen).
        /// </summary>
        public static double GetPercent(ExperimentRunner run)
        {
            int collected = 0;
            int wanted = 0;
            foreach (FunctionBases.NeuralNetworkModel network in run.GetModel().GetNeuralNetworks())
            {
                if (network.Bf())
                {
                    collected += network.GetSampleCount();
                    wanted += network.GetTrainingDataCount();
                }
            }
            return wanted > 0 ? 100.0 * collected / wanted : 0.0;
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
