using System;
using System.Collections.Generic;
using GalteZa;
using BiPass.Properties;

namespace BiPass
{
    // Broke this out into a class to make using LINQ a bit easier for the BiPass element, but don't expose it in the API.
    internal class ScenarioStatistics
    {
        internal ScenarioStatistics(IScenario scenario)
        {
            Scenario = scenario;
            _currentReplication = 0;
            ResponseSum = 0;
            ResponseSumOfSquares = 0;
        }

        internal bool Update(List<IncludedResponse> includedResponses)
        {
            if (Scenario.ReplicationsCompleted > _currentReplication)
            {
                // The loop replays only the replications added since the last call, so each
                // replication is counted once.
                for (int r = _currentReplication + 1; r <= Scenario.ReplicationsCompleted; ++r)
                {
                    double replicationResponseWeightedSum = 0;
                    foreach (IncludedResponse includedResponse in includedResponses)
                    {
                        double resultValue = double.MinValue;
                        // double.MinValue is the "no value" sentinel. A lookup that fails or
                        // leaves the sentinel untouched aborts the update with an exception.
                        if (Scenario.GetResponseValueForReplication(Scenario.Experiment.Responses[includedResponse.Index], r, ref resultValue) && resultValue != double.MinValue)
                        {
                            // BiPass will be operating on the weighted response values
                            resultValue *= includedResponse.Weight;
                            ResponseSum += resultValue;
                            replicationResponseWeightedSum += resultValue;
                        }
                        else
                        {
                            throw new InvalidOperationException(String.Format(Resources.Error_UnableToEvaluateResponseValue, Scenario.Experiment.Responses[includedResponse.Index].Name, r, Scenario.Name));
                        }
                    }
                    // The square is taken of the whole weighted sum for the replication, not of
                    // each response, because the variance is that of the combined objective.
                    ResponseSumOfSquares += Math.Pow(replicationResponseWeightedSum, 2);
                }
                _currentReplication = Scenario.ReplicationsCompleted;
            }
            return true;
        }

        internal bool CheckForElimination(double sampleMean, double pooledVariance, double eliminationConstant)
        {
            // Variance uses the current scenario variance if 10 or more replications are completed, or pooledVariance otherwise (adjusts for low initial replications).
            double eliminationCheck = _currentReplication / (_currentReplication >= 10 ? ResponseVariance : pooledVariance);
            // Eliminate scenario if the lower-bound confidence limit of its mean is still larger than the indifference zone (adjusts confidence interval for dynamic sampling)
            return (eliminationCheck * ((ResponseSum / _currentReplication) - sampleMean) < -Math.Sqrt((eliminationConstant + Math.Log(eliminationCheck + 1)) * (eliminationCheck + 1)));
        }

        internal readonly IScenario Scenario;
        internal double ResponseSum;
        internal double ResponseSumOfSquares;
        private int _currentReplication;
        /// <summary>
        /// This is the sum of squares minus n * mean^2. It divides by ReplicationsCompleted, which
        /// can run ahead of what Update has accumulated if Update was not called.
        /// </summary>
        internal double IntermediateSampleVarianceValue => ResponseSumOfSquares - Math.Pow(ResponseSum, 2) / Scenario.ReplicationsCompleted;
        /// <summary>
        /// The n - 1 divisor makes this the sample variance. With a single replication, the divisor
        /// is zero.
        /// </summary>
        internal double ResponseVariance => IntermediateSampleVarianceValue / (Scenario.ReplicationsCompleted - 1);
        internal double ResponseMean => ResponseSum / Scenario.ReplicationsCompleted;
    }
}
