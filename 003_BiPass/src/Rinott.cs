using System;
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;
using BiPass.Properties;

namespace BiPass
{
    /// <summary>
    /// Class implementing Rinott's adaptive-replications procedure
    /// (see Goldsman, Nelson, and Schmeiser (1991) “Methods for selecting the best system”)
    /// </summary>
    public class Rinott
    {
        #region Static approximations of Rinott constant
        // This equation estimates Rinott's constant with a tolerance of 0.000001 as long as (1-P) is between 0.01 and 0.5, ndf is between 1 to 50, and k is at most 1000.
        // Please see Goldsman and Nelson “Ranking, Selection and Multiple Comparisons in Computer Simulations” for more details.

        static readonly double _pTolerance = 0.000001;

        static readonly double[] _logGamma = new double[] { 0.5723649429, 0.0000000000, -0.120782237659945, 0.0000000000, 0.284682870448219, 0.693147180559945, 1.20097360232237,
                                                            1.79175946922805, 2.45373657081774, 3.17805383034794, 3.95781396759401, 4.78749174278204, 5.66256205983244,
                                                            6.57925121201010, 7.53436423673403, 8.52516136106541, 9.54926725727629, 10.6046029027452, 11.6893334207725,
                                                            12.8018274800814, 13.9406252193790, 15.1044125730755, 16.2920004765425, 17.5023078458738, 18.7343475119117,
                                                            19.9872144956618, 21.2600761562200, 22.5521638531234, 23.8627658416643, 25.1912211827386, 26.5369144910909,
                                                            27.8992713838408, 29.2777545150161, 30.6718601060806, 32.0811148959226, 33.5050734501368, 34.9433157768521,
                                                            36.3954452080330, 37.8610865089364, 39.3398841871994, 40.8315009745061, 42.3356164607534, 43.8519258606504,
                                                            45.3801388984769, 46.9199787957840, 48.4711813518352, 50.0334941049944, 51.6066755677643, 53.1904945261445,
                                                            54.7847293981123 };

        static readonly double[] _x = new double[] { 0.04448936583326702, 0.23452610951961853, 0.5768846293018864, 1.0724487538178176, 1.7224087764446454, 2.5283367064257947, 3.4922132730219944,
                                                    4.616456769749767, 5.903958504174244, 7.358126733186241, 8.982940924212595, 10.783018632539973, 12.763697986742725,
                                                    14.931139755522556, 17.292454336715316, 19.855860940336054, 22.630889013196775, 25.628636022459247, 28.862101816323474,
                                                    32.346629153964734, 36.10049480575197, 40.14571977153944, 44.509207995754934, 49.22439498730864, 54.33372133339691,
                                                    59.89250916213402, 65.97537728793505, 72.68762809066271, 80.18744697791352, 88.7353404178924, 98.82954286828397,
                                                    111.7513980979377 };

        static readonly double[] _weightedExponentials = new double[] { 0.114187105768104, 0.266065216897615, 0.418793137324853, 0.572532846499804, 0.727648788380971, 0.884536719340249,
                                                                        1.04361887589207, 1.20534927415235, 1.37022133852178, 1.53877725646864, 1.71161935268645, 1.88942406344948,
                                                                        2.07295934024653, 2.26310663399696, 2.46088907248823, 2.66750812639711, 2.88439209292204, 3.11326132703958,
                                                                        3.35621769259579, 3.61586985648425, 3.89551304494854, 4.19939410471158, 4.53311497853434, 4.90427028761126,
                                                                        5.32350097202367, 5.80633321423362, 6.37661467415961, 7.07352658070727, 7.9676935092959, 9.20504033127822,
                                                                        11.1630130907677, 15.3901804152606 };
        #endregion
        private readonly IExperimentationContext _context;
        private readonly double _confidenceLevel;
        private readonly int _maximumReplications;
        private readonly double _indifferenceZone;

        private int _iterationsSinceLastElimination;
        private readonly int _biPassEarlyStoppingPatience = 15;

        // To estimate the number of replications Bi-Pass will take to select the best scenario, we use a geometric progression under the assumption that the elimination rate
        // (the quotient between the number of scenarios eliminated and the total number of scenarios at each iteration) is approximately constant.
        // The elimination rate is hard to estimate due to dependence on multiple factors that are out of our control, but it is updated over time every X iterations.
        // However, this approximation overestimates the number of replications of Bi-Pass when there are many scenarios.
        // Therefore, as soon as the number of replications of Bi-Pass exceeds Rinott's at some iteration (which might be early on or right away),
        // the algorithm attempts to switch to a more precise version of this procedure, which analyzes scenario-specific variances and only allocates the necessary amount of replications for each scenario.
        // Both versions take the scenario count and statistics as inputs, rather than a current replication count.
        private readonly double _biPassEliminationRateBoundaryProportion = 0.5; // The limit at which Bi-Pass starts checking if it has become slower than Rinott (proportion of scenarios left).
        private readonly int _biPassEliminationRateBoundary;

        private readonly int _iterationsBetweenBiPassEliminationRateEstimateUpdates = 10; // Iterations between updates of the Bi-Pass elimination rate estimate.
        private int _iterationsSinceLastBiPassEliminationRateEstimateUpdate;

        private double _biPassEliminationRateEstimate;

        private int _scenarioCountAtPreviousBiPassIteration;
        private int _scenarioCountAtPreviousBiPassEliminationRateEstimate;

        private bool _usePreciseRinottAdditionalReplicationsEstimate;

        public Rinott(IExperimentationContext context, double confidenceLevel, int maximumReplications, double indifferenceZone, int initialScenarioCount)
        {
            _context = context;
            _confidenceLevel = confidenceLevel;
            _maximumReplications = maximumReplications;
            _indifferenceZone = indifferenceZone;

            _scenarioCountAtPreviousBiPassEliminationRateEstimate = initialScenarioCount;
            _scenarioCountAtPreviousBiPassIteration = initialScenarioCount;
            // Rounded up, so 5 initial scenarios give a boundary of 3.
            _biPassEliminationRateBoundary = (int)Math.Ceiling(_biPassEliminationRateBoundaryProportion * initialScenarioCount);
        }

        // Determines whether to switch to Rinott's version of adaptive replications.
        // It does so if either the number of scenarios is below the limit for the procedure to work, there have been too many iterations since the last
        // elimination, or Rinott takes fewer replications than Bi-Pass to select the best scenario.
        internal bool SwitchToRinottCheck(List<ScenarioStatistics> statistics, double pooledVariance, int completedReplications)
        {
            // Check if there are enough scenarios to continue running Bi-Pass and Rinott
            if (statistics.Count < _context.NumberOfSimultaneousReplications)
            {
                _context.WriteLogMessage(String.Format(Resources.SwitchToRinott_ScenarioLimit, statistics.Count, _context.NumberOfSimultaneousReplications));
                return true;
            }

            // Check if there has been an elimination during the previous iteration and update the early stopping patience counter accordingly
            if (_scenarioCountAtPreviousBiPassIteration > statistics.Count)
            {
                // The count is lowered only on elimination. A rising count, if scenarios were ever
                // added back, would be counted as no elimination.
                _iterationsSinceLastElimination = 0;
                _scenarioCountAtPreviousBiPassIteration = statistics.Count;
            }

            // If no scenario has been eliminated since the patience has been reached, do another check to see if Rinott takes fewer replications
            else
            {
                _iterationsSinceLastElimination++;
                // After 15 consecutive checks with no elimination, switch regardless of the
                // estimated costs.
                if (_iterationsSinceLastElimination >= _biPassEarlyStoppingPatience)
                {
                    _context.WriteLogMessage(String.Format(Resources.SwitchToRinott_EarlyStoppingPatienceReached, _biPassEarlyStoppingPatience));
                    return true;
                }
            }
            // Update the precise Rinott additional replication flag, and set the required amount of replications or switch to Rinott.
            return RinottIsFasterThanBiPassCheck(statistics, pooledVariance, completedReplications);
        }

        private bool RinottIsFasterThanBiPassCheck(List<ScenarioStatistics> statistics, double pooledVariance, int completedReplications)
        {
            // Computes the additional replications required by Rinott
            // If the Pooled Variance procedure takes precedence, a scalable estimation (RinottAdditionalReplications * Scenario Count) is performed.
            long totalRinottAdditionalReplications = 0;

            // If 'usePreciseRinottAdditionalReplicationsEstimate' is set, a scenario-wise estimation for Rinott is performed instead
            // and the additional replications are summed. This procedure is more demanding than the previous, and thus is only performed
            // when explicitly stated, or when 'rinottAdditionalReplications' throws zero in the former approach.
            if (_usePreciseRinottAdditionalReplicationsEstimate)
            {
                foreach (ScenarioStatistics stats in statistics)
                {
                    totalRinottAdditionalReplications += RinottAdditionalReplications(statistics.Count,
                                                                                      stats.ResponseVariance,
                                                                                      stats.Scenario.ReplicationsCompleted);
                }

                // When the maximum precision is reached, and Rinott's expected additional replications are still zero, we switch to Rinott with no additional replications.
                if (totalRinottAdditionalReplications == 0)
                {
                    _context.WriteLogMessage(Resources.SwitchToRinott_ExpectedAdditionalReplicationsIsZero);
                    return true;
                }
            }
            else
            {
                // With pooled variance, each scenario needs the same count, so the total is that
                // count times the scenario count.
                totalRinottAdditionalReplications = (long)statistics.Count * RinottAdditionalReplications(statistics.Count,
                                                                                                    pooledVariance,
                                                                                                    completedReplications);

                // When we reach the limits of the linear approximation or there are less than 30^2 replications (probably will only be evaluated
                // when the experiment is performed with few replications), Rinott's additional replications expected start equaling zero.
                // When this happens, a check is performed on the Rinott Additional replications computation. If the value yields 0, then Bi-Pass is
                // used with the new scenario counter approximation.
                if (totalRinottAdditionalReplications == 0)
                {
                    _usePreciseRinottAdditionalReplicationsEstimate = true;
                    // The switch to the per-scenario estimate is sticky: the flag is never
                    // cleared, so every later call sums each scenario's own variance.
                    return RinottIsFasterThanBiPassCheck(statistics, pooledVariance, completedReplications);
                }
            }

            // The BiPass replications estimate is checked if the scenario count is within the limit configured in the constructor.
            // This is performed to avoid extraneous computations at early iterations.
            // The computation itself is the expected BiPass replications: a geometric progression converging to a value given the current scenario count and elimination rate estimate.
            if (statistics.Count <= _biPassEliminationRateBoundary)
            {
                long biPassAdditionalReplicationsEstimate = BiPassAdditionalReplicationsEstimate(statistics.Count);

                // A switch happens only when the per-scenario estimate is cheaper. If the pooled
                // estimate is the cheaper one, it is first re-checked with per-scenario variances
                // before trusting it.
                if (_usePreciseRinottAdditionalReplicationsEstimate && totalRinottAdditionalReplications < biPassAdditionalReplicationsEstimate)
                {
                    _context.WriteLogMessage(String.Format(Resources.SwitchToRinott_ExceptedRinottReplicationsFewerThanBiPass, totalRinottAdditionalReplications, biPassAdditionalReplicationsEstimate));
                    return true;
                }

                else if (totalRinottAdditionalReplications < biPassAdditionalReplicationsEstimate)
                {
                    _usePreciseRinottAdditionalReplicationsEstimate = true;
                    return RinottIsFasterThanBiPassCheck(statistics, pooledVariance, completedReplications);
                }
            }

            return false;
        }

        // Computes the number of replications required by Rinott (additional, with r0 replications already ran).
        // This number is never negative, and equaling zero is a signal for switching to the Bi-Pass version of Pooled Variance.
        private int RinottAdditionalReplications(int scenarioCount, double variance, int completedReplications)
        {
            // Rinott's total is ceil(h^2 * variance / IZ^2), with h taken at
            // completedReplications - 1 degrees of freedom. For example, h = 3, variance = 2 and
            // IZ = 1 give ceil(9 * 2 / 1) = 18, so with 10 replications done, 8 more are
            // required.
            int requiredReplications = (int)Math.Ceiling(Math.Pow(EstimateRinottConstant(scenarioCount, _confidenceLevel, completedReplications - 1), 2)
                                                          * variance / Math.Pow(_indifferenceZone, 2));
            // A requirement too large for int wraps to a negative value after the cast, so a
            // negative result is clamped to int.MaxValue rather than being read as "nothing more
            // needed".
            if (requiredReplications < 0)
                requiredReplications = int.MaxValue;
            // The result is clamped at zero, so a scenario that already has enough replications
            // reports 0 and never a negative count.
            return Math.Max(requiredReplications - completedReplications, 0);
        }

        // Estimates the number of replications Bi-Pass will take using a geometric progression,
        // n0 * sum(i=0..inf)(r^i) with r < 1, which follows the scenario count and elimination rate at r^(floor(-ln(n0)/ln(r))) + 1 iterations.
        // The elimination rate is estimated using the formula 'elimination rate = ([scenario count] / [previous scenario count])^(1/[iterations between updates])', and updated every x iterations.
        private long BiPassAdditionalReplicationsEstimate(int scenarioCount)
        {
            // The counter advances on every call, so the estimate refreshes only once every 10
            // calls. Between refreshes the previous rate is reused.
            _iterationsSinceLastBiPassEliminationRateEstimateUpdate++;

            // If enough iterations have passed between an update of the elimination rate estimate, update it.
            // The formula is developed using the formula of the number of replications a geometric progression, using a common quotient curve-fitted to the previous data on 
            // experiments where _iterationsBetweenBiPassEliminationRateEstimateUpdates = 10.
            if (_iterationsSinceLastBiPassEliminationRateEstimateUpdate >= _iterationsBetweenBiPassEliminationRateEstimateUpdates)
            {
                // The rate is the per-iteration ratio over the last window. For example, 100
                // scenarios shrinking to 50 over 10 iterations gives r = 0.5^(1/10), about 0.933.
                _biPassEliminationRateEstimate = Math.Pow((double)scenarioCount / _scenarioCountAtPreviousBiPassEliminationRateEstimate,
                                                          1.0 / _iterationsBetweenBiPassEliminationRateEstimateUpdates);
                // If no scenario was eliminated in the window, the ratio is exactly 1, and both
                // ln(r) and (1 - r) below would be zero. Forcing 0.99 keeps the estimate finite.
                _biPassEliminationRateEstimate = _biPassEliminationRateEstimate == 1 ? 0.99 : _biPassEliminationRateEstimate;

                _iterationsSinceLastBiPassEliminationRateEstimateUpdate = 0;
                _scenarioCountAtPreviousBiPassEliminationRateEstimate = scenarioCount;
            }

            // A new Bi-Pass replications estimate is computed each time this function is called.
            long numberOfIterationsBiPass = (long)Math.Ceiling(-Math.Log(scenarioCount) / Math.Log(_biPassEliminationRateEstimate));
            // This is the partial sum of the geometric series, n * (1 - r^(k+1)) / (1 - r). For
            // example, n = 100 and r = 0.5 give k = ceil(ln 100 / ln 2) = 7, and 100 * (1 - 0.5^8)
            // / 0.5 = 199.22, which rounds up to 200.
            return (long)Math.Ceiling(scenarioCount * (1 - Math.Pow(_biPassEliminationRateEstimate, numberOfIterationsBiPass + 1))
                                                    / (1 - _biPassEliminationRateEstimate));
        }

        // Sets the required additional replications field with Rinott's approximation (must be executed before Rinott's)
        internal void SetRequiredAdditionalReplications(List<ScenarioStatistics> statistics)
        {
            bool requiredReplicationError = false;
            foreach (ScenarioStatistics stats in statistics)
            {
                // The call adds to whatever ReplicationsRequired already holds rather than
                // replacing it. Every scenario is still updated before the error is thrown, so all
                // scenarios are in their updated state when the exception occurs.
                stats.Scenario.ReplicationsRequired += RinottAdditionalReplications(statistics.Count, stats.ResponseVariance, stats.Scenario.ReplicationsCompleted);

                if (stats.Scenario.ReplicationsRequired > _maximumReplications)
                {
                    // a scenario requires more replications than allowed to provide greater degree of precision, but the algorithm requires that all remaining scenarios have the same number of replications
                    requiredReplicationError = true;
                }
            }
            if (requiredReplicationError)
                throw new InvalidOperationException(Resources.Error_RinottAdditionalReplicationsGreaterThanMaximumReplications);
        }

        // Finds an active scenario (if there's more than one) with the highest mean response, and makes the other active scenarios inactive. When lower is better, we multiply all responses by a negative multiple, -1 for instance.
        internal void FindBestScenario(List<ScenarioStatistics> statistics)
        {
            int? bestScenarioIndex = null;
            double bestResponse = Double.NegativeInfinity;
            for (int i = 0; i < statistics.Count; ++i)
            {
                // A strict greater-than means that on a tie the earliest scenario stays the best.
                // The previous best is deactivated whenever a later one beats it, so exactly one
                // scenario stays active for a non-empty list.
                if (statistics[i].ResponseMean > bestResponse)
                {
                    if (bestScenarioIndex.HasValue)
                    {
                        statistics[bestScenarioIndex.Value].Scenario.Active = false;
                    }
                    bestScenarioIndex = i;
                    bestResponse = statistics[i].ResponseMean;
                }
                else
                {
                    statistics[i].Scenario.Active = false;
                }
            }
        }


        // This implementation estimates Rinott's constant using a table of precomputed constants.
        // This implementation is accurate up to 0.000001, as long as (1-P) is a value between 0.01 and 0.5, ndf is a value between 1 to 50, and k is less than 1000.
        public static double EstimateRinottConstant(int numberOfSystems, double targetProbabilityOfCorrectSelection, int degreesOfFreedom)
        {
            // Degrees of freedom beyond 50 are treated as 50.
            degreesOfFreedom = Math.Min(degreesOfFreedom, 50);

            double hValue = 4.0;
            double hLower = 0.0;
            double hUpper = 20.0;
            double p, sum, f;

            // This is a bisection on h over [0, 20] that finds h where the doubly integrated
            // probability matches the target. After 50 halvings, the interval is about 20 / 2^50
            // wide.
            for (int count = 0; count < 50; ++count)
            {
                sum = 0;
                for (int j = 0; j < 32; ++j)
                {
                    f = 0;
                    // outside numerical integration.
                    for (int i = 0; i < 32; ++i)
                    {
                        // Calculate the inner numerical integration.
                        f += _weightedExponentials[i]
                            * StandardNormalCdf(hValue / Math.Sqrt(degreesOfFreedom * (1.0 / _x[i] + 1.0 / _x[j])))
                            * ChiSquaredPdf(degreesOfFreedom, _x[i]);
                        // End loop to calculate inner numerical integration.
                    }
                    // The inner integral is raised to k - 1 for the other systems, so a single
                    // system gives 1 regardless of h.
                    f = Math.Pow(f, numberOfSystems - 1);
                    sum += _weightedExponentials[j] * f * ChiSquaredPdf(degreesOfFreedom, _x[j]);
                }
                p = sum;
                if (Math.Abs(p - targetProbabilityOfCorrectSelection) <= _pTolerance)
                    return hValue;

                // The probability grows with h, so overshooting the target moves the upper bound
                // down.
                if (p > targetProbabilityOfCorrectSelection)
                {
                    hUpper = hValue;
                    hValue = (hLower + hUpper) / 2;
                }
                else
                {
                    hLower = hValue;
                    hValue = (hUpper + hLower) / 2;
                }
            }
            // Program fails to converge, convergence is exponential and no early termination path should exist.
            return hValue;
        }


        // This function estimates the CDF value (from 0 to 1) for any Z-value (from -inf to inf) using the Horner's method.
        private static double StandardNormalCdf(double x)
        {
            double t = 1.0 / (1 + .2316419 * x);
            double y = ((((1.330274429 * t - 1.821255978) * t + 1.781477937) * t - 0.356563782) * t + 0.319381530) * t; ;
            y = 1.0 - 0.3989422803 * Math.Exp(-0.5 * (x * x)) * y;
            // The polynomial is applied to x directly, which is the form for x at or above zero.
            // For negative x, the result is mirrored as 1 - y.
            int neg = x < 0 ? -1 : 0;
            return (1 - neg) * (y) + neg * (1 - (y));
        }

        private static double ChiSquaredPdf(int degreesOfFreedom, double chiValue)
        {
            double halfDegreesOfFreedom = degreesOfFreedom / 2.0;
            // This is the chi-squared density in log form, exp(-(v/2)ln2 - lnGamma(v/2) + (v/2 -
            // 1)ln x - x/2), with lnGamma(v/2) read from the table at v - 1.
            return Math.Exp(-halfDegreesOfFreedom * Math.Log(2.0)
                              - _logGamma[degreesOfFreedom - 1]
                              + (halfDegreesOfFreedom - 1.0) * Math.Log(chiValue)
                              - chiValue / 2.0);
        }
    }
}
