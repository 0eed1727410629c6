/*
 * Runs a sequential screening experiment. Starting from the initial replication count, each round
 * adds one replication to every active scenario and pools their statistics. It removes scenarios
 * that ScenarioStatistics.CheckForElimination flags, until fewer than two remain or the maximum
 * count is reached. Run(context) reads the parameters and included responses, builds one
 * ScenarioStatistics per active scenario, then drives the round loop. _statistics and each
 * scenario's Active flag are shared state, and every elimination updates both. When useRinott is
 * set, a Rinott object may end the loop early by adding replications and picking the best
 * scenario.
 */
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using P = BiPass.Properties;

namespace BiPass
{
    public class BiPassExperimentRunner : IExperimentRunner
    {
        private readonly bool _useRinott;
        /// <summary>
        /// Filled by GetIncludedResponses and passed to every ScenarioStatistics.Update.
        /// </summary>
        private readonly List<IncludedResponse> _includedResponses = new();
        private Rinott _rinott;
        private IExperimentationContext _context;
        private IScenarios _scenarios;
        private int _initialReplications;
        private int _maximumReplications;
        /// <summary>
        /// Chosen from the confidence level in GetParameters and passed unchanged to every
        /// elimination check.
        /// </summary>
        private double _eliminationConstant;
        /// <summary>
        /// Floors the pooled sample mean; TryEliminateScenarios resets it to negative infinity when
        /// every scenario would be eliminated.
        /// </summary>
        private double _lowerBound;
        private double _indifferenceZone;
        private double _confidenceLevel;
        /// <summary>
        /// Surviving active scenarios; an index here is not an index into _scenarios.
        /// </summary>
        private List<ScenarioStatistics> _statistics;

        public BiPassExperimentRunner(bool useRinott)
        {
            _useRinott = useRinott;
        }

        /// <summary>
        /// Exceptions of any type, including cancellation and parse errors, are caught and only
        /// logged, so this method returns normally.
        /// </summary>
        public void Run(IExperimentationContext context)
        {
            _context = context;
            _scenarios = _context.Experiment.Scenarios;

            try
            {
                GetParameters();
                GetIncludedResponses();

                // Must follow GetParameters because the starting replication uses
                // _initialReplications.
                var startingReplication = InitializeScenarios();

                if (_useRinott)
                {
                    // Created after InitializeScenarios so it receives the count of active
                    // scenarios.
                    _rinott = new Rinott(_context, _confidenceLevel, _maximumReplications, _indifferenceZone, _statistics.Count);
                }

                Run(startingReplication);
            }
            catch (Exception ex)
            {
                _context.WriteLogMessage(ex.Message);
            }
        }

        private void GetParameters()
        {
            IExperimentParameter initialReplicationsParameter = _context.Experiment.Parameters[BiPassAddIn.EXPERIMENT_INITIAL_REPLICATIONS];
            IExperimentParameter maximumReplicationsParameter = _context.Experiment.Parameters[BiPassAddIn.EXPERIMENT_MAXIMUM_REPLICATIONS];
            IExperimentParameter confidenceLevelParameter     = _context.Experiment.Parameters[BiPassAddIn.EXPERIMENT_CONFIDENCE_LEVEL];
            IExperimentParameter lowerBoundParameter          = _context.Experiment.Parameters[BiPassAddIn.EXPERIMENT_LOWER_BOUND];

            // These Parse calls throw on bad text; the exception reaches the catch in Run and its
            // message is logged.
            _initialReplications = int.Parse(initialReplicationsParameter.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            _maximumReplications = int.Parse(maximumReplicationsParameter.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            _lowerBound = double.Parse(lowerBoundParameter.Value, NumberStyles.Number, CultureInfo.InvariantCulture);

            if (_useRinott)
            {
                // Same name as the parameter BiPassWithRinottAddIn defines, whose runner is the
                // one created with useRinott true.
                IExperimentParameter indifferenceZoneParameter = _context.Experiment.Parameters["Indifference Zone"];

                try
                {
                    // That parameter defaults to an empty string, which fails to parse and is
                    // reported through the indifference-zone message rather than a bare
                    // FormatException.
                    _indifferenceZone = double.Parse(indifferenceZoneParameter.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    throw new ArgumentException(string.Format(P.Resources.Error_InvalidIndifferenceZone, indifferenceZoneParameter.Value));
                }
            }

            // Equal values are allowed and give at most one round.
            if (_maximumReplications < _initialReplications)
            {
                throw new ArgumentException(string.Format(P.Resources.Error_MaximumReplicationsLessThanInitialReplications, _maximumReplications, _initialReplications));
            }

            // Values other than the 0.9 and 0.95 strings fall to the default, so an unexpected
            // value runs at 0.99.
            switch (confidenceLevelParameter.Value)
            {
                case BiPassAddIn.EXPERIMENT_CONFIDENCE_LEVEL_90:
                    _eliminationConstant = 3.6;
                    _confidenceLevel = 0.9;
                    break;

                case BiPassAddIn.EXPERIMENT_CONFIDENCE_LEVEL_95:
                    _eliminationConstant = 5.0;
                    _confidenceLevel = 0.95;
                    break;

                default:
                    _eliminationConstant = 8.5;
                    _confidenceLevel = 0.99;
                    break;
            }
        }

        /// <summary>
        /// Throws when the experiment has no responses, or when no response gets a nonzero weight,
        /// with a message that matches the objective type.
        /// </summary>
        private void GetIncludedResponses()
        {
            if (_context.Experiment.Responses.Count == 0)
            {
                throw new ArgumentException(P.Resources.Error_NoResponsesDefined);
            }

            IExperimentParameter objectiveTypeParameter = _context.Experiment.Parameters[BiPassAddIn.EXPERIMENT_OBJECTIVE_TYPE];
            // Any value other than the exact Single Objective string selects weighted mode.
            var singleObjective = objectiveTypeParameter.Value == BiPassAddIn.EXPERIMENT_OBJECTIVE_TYPE_SINGLE;

            for (var i = 0; i < _context.Experiment.Responses.Count; i++)
            {
                var responseWeight = GetResponseWeight(_context.Experiment.Responses[i], singleObjective);

                // Zero-weight responses are left out, but each kept response keeps its own
                // position; responses 0 and 2 kept give indices 0 and 2.
                if (Math.Abs(responseWeight) > 0.0)
                {
                    _includedResponses.Add(new IncludedResponse(i, responseWeight));
                }
            }

            if (_includedResponses.Count == 0)
            {
                if (singleObjective)
                {
                    throw new ArgumentException(string.Format(P.Resources.Error_NoPrimaryResponseDefined, objectiveTypeParameter.Value));
                }

                throw new ArgumentException(string.Format(P.Resources.Error_NoObjective_MultiWeighted,ResponseObjective.Minimize,ResponseObjective.Maximize,ResponseObjective.None));
            }
        }

        /// <summary>
        /// Minimize gives sign -1, Maximize +1 and anything else 0. In single-objective mode only a
        /// primary response counts, returning its bare sign, and a primary response with no
        /// direction throws. In weighted mode the sign scales the Weight value: Minimize with
        /// weight 2 gives -2, and a response with no direction gives 0 and is excluded.
        /// </summary>
        private static double GetResponseWeight(IExperimentResponse response, bool singleObjective)
        {
            int objectiveSign = response.Objective switch
            {
                ResponseObjective.Minimize => -1,
                ResponseObjective.Maximize => 1,
                _ => 0,
            };

            if (singleObjective)
            {
                if (!response.Primary)
                {
                    return 0.0;
                }

                if (objectiveSign == 0)
                {
                    throw new ArgumentException(string.Format(P.Resources.Error_NoObjective_Single, response.Name, ResponseObjective.Minimize, ResponseObjective.Maximize));
                }

                return objectiveSign;
            }

            // Uses the literal "Weight", equal to BiPassAddIn.RESPONSE_WEIGHT.
            IExperimentParameter weightParameter = response.Parameters["Weight"];

            return objectiveSign * double.Parse(weightParameter.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The starting round is the larger of the initial count and the fewest replications any
        /// active scenario already has, so earlier results are reused. Example: initial 6 with
        /// scenarios at 3 and 8 completed gives 6, and at 7 and 8 gives 7. With no active scenarios
        /// the result stays int.MaxValue and Run performs no rounds.
        /// </summary>
        private int InitializeScenarios()
        {
            var lowestReplicationsCompleted = int.MaxValue;

            _statistics = new List<ScenarioStatistics>(_scenarios.Count);

            foreach (IScenario scenario in _scenarios)
            {
                if (!scenario.Active)
                {
                    continue;
                }

                if (scenario.ReplicationsCompleted < lowestReplicationsCompleted)
                {
                    lowestReplicationsCompleted = scenario.ReplicationsCompleted;
                }

                _statistics.Add(new ScenarioStatistics(scenario));
            }

            return Math.Max(_initialReplications, lowestReplicationsCompleted);
        }

        /// <summary>
        /// Runs the experiment and updates statistics as needed.
        /// </summary>
        private void Run(int startingReplication)
        {
            // Each pass raises every active scenario to r replications and then re-evaluates.
            for (var r = startingReplication; r <= _maximumReplications; r++)
            {
                RunReplicationsUpTo(r);

                double sampleMean;
                double pooledVariance;

                // Runs once when TryEliminateScenarios acts on what it flags. It repeats only when
                // every scenario was flagged, because then nothing was removed, the lower bound
                // was dropped, and the statistics are recomputed without the floor.
                do
                {
                    UpdateStatistics(out sampleMean, out pooledVariance);
                }
                while (_statistics.Count > 0 && !TryEliminateScenarios(sampleMean, pooledVariance));

                if (_useRinott)
                {
                    // Decides using this round's pooled variance. RunReplicationsUpTo without an
                    // argument keeps each scenario's current ReplicationsRequired rather than
                    // overwriting it. After the statistics are refreshed and FindBestScenario
                    // runs, the whole run ends.
                    if (_rinott.SwitchToRinottCheck(_statistics, pooledVariance, r))
                    {
                        _rinott.SetRequiredAdditionalReplications(_statistics);

                        RunReplicationsUpTo();

                        UpdateStatistics(out _,out _);

                        _rinott.FindBestScenario(_statistics);

                        return;
                    }
                }

                // With fewer than two survivors the selection is decided.
                if (_statistics.Count < 2)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Submits the necessary number of replications for each scenario and waits for completion.
        /// </summary>
        private void RunReplicationsUpTo(int? requiredReplications = null)
        {
            // Counts only replications submitted in this call, so progress covers this batch.
            var replicationsSubmitted = 0;

            // Iterates all scenarios; eliminated ones are skipped because elimination clears
            // Active.
            foreach (IScenario scenario in _scenarios)
            {
                if (!scenario.Active)
                {
                    continue;
                }

                // Without a value, each scenario's existing ReplicationsRequired is the target.
                if (requiredReplications.HasValue)
                {
                    scenario.ReplicationsRequired = requiredReplications.Value;
                }

                // Replication numbers are 1-based: with 4 completed and 6 required, replications 5
                // and 6 are submitted; none are submitted once completed meets the target.
                for (int i = scenario.ReplicationsCompleted; i < scenario.ReplicationsRequired; i++)
                {
                    _context.SubmitReplication(scenario, i + 1);
                    replicationsSubmitted++;
                }
            }

            WaitForRunCompletion(replicationsSubmitted);
        }

        /// <summary>
        /// Waits for replication results and updates progress.
        /// </summary>
        private void WaitForRunCompletion(int replicationsSubmitted)
        {
            // Only Completed and Failed results count toward the submitted total; a null result or
            // a Canceled status aborts through OperationCanceledException, which Run catches and
            // logs.
            var replicationsCompleted = 0;

            while (replicationsCompleted < replicationsSubmitted)
            {
                var results = _context.WaitForResults() ?? throw new OperationCanceledException(P.Resources.Error_BiPassExecutationCancelled);

                switch (results.Status)
                {
                    case ExperimentationStatus.Completed:

                        replicationsCompleted++;

                        break;

                    case ExperimentationStatus.Failed:

                        var message = string.Format(P.Resources.Error_ReplicationFailed, results.ReplicationNumber, results.ScenarioName);

                        // A failed replication removes its scenario at once, but still counts
                        // toward the batch so the wait can end.
                        EliminateScenarioByReplicationResult(results, message);

                        replicationsCompleted++;

                        break;

                    case ExperimentationStatus.Canceled:

                        throw new OperationCanceledException(P.Resources.Error_BiPassExecutationCancelled);
                }

                if (results.Status is ExperimentationStatus.Completed or ExperimentationStatus.Failed)
                {
                    // The integer percentage truncates: 1 of 3 reports 33.
                    var percentComplete = (double)replicationsCompleted / replicationsSubmitted;
                    _context.ReportProgress((int)(percentComplete * 100));
                }

                // Every result that reaches here is recorded, failed ones included; cancellation
                // throws before this point.
                _context.RecordReplicationResults(results);
            }
        }

        /// <summary>
        /// Update receives the included responses, then each scenario's ResponseMean and
        /// IntermediateSampleVarianceValue are summed. The mean is the plain average of scenario
        /// means, raised to _lowerBound if below it. Pooled variance divides the summed value by
        /// total completed replications minus scenario count. Example: three scenarios with 6
        /// replications each divide by 18 - 3 = 15.
        /// </summary>
        private void UpdateStatistics(out double sampleMean, out double pooledVariance)
        {
            var accumulatedMean = 0.0;
            var accumulatedIntermediateVariance = 0.0;
            var sampleCount = 0.0;

            for (var n = 0; n < _statistics.Count; n++)
            {
                try
                {
                    _statistics[n].Update(_includedResponses);
                    accumulatedMean += _statistics[n].ResponseMean;
                    accumulatedIntermediateVariance += _statistics[n].IntermediateSampleVarianceValue;
                    sampleCount += _statistics[n].Scenario.ReplicationsCompleted;
                }
                catch (InvalidOperationException ex)
                {
                    // A scenario whose Update throws InvalidOperationException is eliminated with
                    // that message, and its values were not added; n-- revisits index n, which now
                    // holds the next scenario.
                    EliminateScenarioByIndex(n, ex.Message);
                    n--;
                }
            }

            sampleMean = Math.Max(accumulatedMean / _statistics.Count, _lowerBound);
            pooledVariance = accumulatedIntermediateVariance / (sampleCount - _statistics.Count);
        }

        /// <summary>
        /// Flags first and removes afterwards so every check uses the same mean and variance.
        /// </summary>
        private bool TryEliminateScenarios(double sampleMean, double pooledVariance)
        {
            var eliminatedScenarios = new List<int>(_statistics.Count);

            for (var n = 0; n < _statistics.Count; n++)
            {
                if (_statistics[n].CheckForElimination(sampleMean, pooledVariance, _eliminationConstant))
                {
                    eliminatedScenarios.Add(n);
                }
            }

            // When every scenario would be eliminated, none is removed; the lower bound is dropped
            // and false tells Run to recompute.
            if (eliminatedScenarios.Count == _statistics.Count)
            {
                _lowerBound = double.NegativeInfinity;

                return false;
            }

            // Removing from the highest index down keeps the lower stored indices valid.
            for (int e = eliminatedScenarios.Count - 1; e >= 0; e--)
            {
                var index = eliminatedScenarios[e];
                var message = string.Format(P.Resources.Status_ScenarioEliminated, _statistics[index].Scenario.Name, _statistics[index].Scenario.ReplicationsCompleted);

                EliminateScenarioByIndex(index, message);
            }

            return true;
        }

        /// <summary>
        /// Finds the scenario in statistics for which the input replication results were tabulated and eliminates it.
        /// </summary>
        private void EliminateScenarioByReplicationResult(IReplicationResults results, string logMessage)
        {
            // Matches by scenario name; gives -1 when the scenario is already gone, such as a
            // second failed replication of one removed earlier in the same batch.
            var index = _statistics.FindIndex((s) => { return s.Scenario.Name == results.ScenarioName; });

            if (index > -1)
            {
                EliminateScenarioByIndex(index, logMessage);
            }
        }

        private void EliminateScenarioByIndex(int index, string logMessage)
        {
            // Clearing Active stops RunReplicationsUpTo from submitting more replications for this
            // scenario.
            _statistics[index].Scenario.Active = false;
            _context.WriteLogMessage(logMessage);
            _statistics.Remove(_statistics[index]);
        }
    }

    /// <summary>
    /// Associates a response index and weight.
    /// </summary>
    internal readonly struct IncludedResponse
    {
        /// <summary>
        /// Index is the response's position in Experiment.Responses; Weight is signed, negative for
        /// a minimized response.
        /// </summary>
        internal readonly int Index;
        internal readonly double Weight;

        internal IncludedResponse(int index, double weight)
        {
            Index = index;
            Weight = weight;
        }
    }
}
