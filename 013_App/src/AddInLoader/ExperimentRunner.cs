/*
 * Runs an experiment by queuing replication requests with the experimentation context and then
 * draining results until the expected number has come back. Run works out the total: with no fixed
 * scenario it sums the missing replications of each active scenario that satisfies all its
 * constraints, and with a fixed scenario it takes the maximum repetition count. SubmitReplications
 * builds the requests and submits them interleaved by replication number. Run's loop then counts
 * finished results, reports progress and records them. The add-in definition below hands out a
 * runner with no fixed scenario, so it always takes the all-scenarios path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Experimentation;
using GalteZa;
using GalteZa.Extensions;

namespace AddInLoader;

/// <summary>
/// This class helps facilitate running experiments as IExperimentRunners.
/// </summary>
internal class ExperimentRunner : IExperimentRunner
{
    /// <summary>
    /// When null, Run and SubmitReplications work over every eligible scenario in the experiment;
    /// otherwise only this scenario is run, _maxReps times.
    /// </summary>
    private readonly ExperimentScenario _scenario;
    /// <summary>
    /// Read only when _scenario is set; with a null scenario the counts come from each scenario's
    /// required and completed replications.
    /// </summary>
    private readonly int _maxReps;

    internal ExperimentRunner(ExperimentScenario scenario, int maxReps)
    {
        _scenario = scenario;
        _maxReps = maxReps;
    }

    /// <summary>
    /// Blocks the caller until totalReplications results have been counted or WaitForResults
    /// returns null, and returns at once when nothing is outstanding.
    /// </summary>
    public void Run(IExperimentationContext context)
    {
        var scenariosToRun = new List<IScenario>();

        int totalReplications = 0;

        if (_scenario == null)
        {
            // Go after all active, satisfied scenarios (doesn't need to be in list order)
            foreach (var sim in context.Experiment.Scenarios)
            {
                if (sim.Active && sim.SatisfiesAllConstraints())
                {
                    // Replications still missing for this scenario, for example 10 required and 7
                    // completed gives 3; zero or less leaves the scenario out of the list and the
                    // total.
                    var delta = sim.ReplicationsRequired - sim.ReplicationsCompleted;

                    if (delta > 0)
                    {
                        scenariosToRun.Add(sim);
                        totalReplications += delta;
                    }
                }
            }
        }
        else
        {
            // In this mode scenariosToRun stays empty, because SubmitReplications reads _scenario
            // directly.
            totalReplications += _maxReps;
        }

        // Returning here avoids waiting for results when nothing was submitted.
        if (totalReplications == 0)
        {
            return;
        }

        // The same source goes to SubmitReplications, which stops submitting once it reports
        // cancellation.
        var cancellationSource = new CancellationTokenSource();

        this.SubmitReplications(context, scenariosToRun, cancellationSource);

        int count = 0;

        while (count < totalReplications)
        {
            // This will block until results are available.
            var rsl = context.WaitForResults();

            // Null indicates no more replications will be completed.
            if (rsl == null)
            {
                break;
            }

            var s = rsl.Status;

            if (s == ExperimentationStatus.SubmittedReplicationComplete ||
                s == ExperimentationStatus.SubmittedReplicationCancelled ||
                s == ExperimentationStatus.SubmittedReplicationException)
            {
                // Complete, cancelled and exception results all count toward the total, so a
                // failed replication still moves the loop toward its end; other statuses are
                // ignored.
                ++count;
            }

            // If completed or cancelled...
            if (s == ExperimentationStatus.SubmittedReplicationComplete || s == ExperimentationStatus.SubmittedReplicationCancelled)
            {
                // Calculate progress and report it
                double prog = (double)count / totalReplications;
                // Only completed or cancelled results report progress and are recorded, so an
                // exception is counted but never recorded; for example 3 of 12 gives 0.25 and
                // reports 25.
                context.ReportProgress((int)(prog * 100), null);
                context.RecordReplicationResults(rsl);
            }
        }

        cancellationSource.Cancel(); // Stop anything that's still running.
    }

    /// <summary>
    /// Submits replications with the context.
    /// </summary>
    private void SubmitReplications(IExperimentationContext context, List<IScenario> scenarios, CancellationTokenSource source)
    {
        // All the replications we're going to run
        var replications = new List<ReplicationTask>();
        // 1-based position of a scenario in the filtered list, used as the sort tiebreaker; it
        // stays 0 when a single scenario is run.
        int ind = 0;

        if (_scenario == null)
        {
            // Go to through all the subset scenarios
            foreach (var sim in scenarios)
            {
                ++ind;

                // Replication numbers are 1-based and continue after those already done: 7
                // completed of 10 required queues 8, 9 and 10.
                for (int i = sim.ReplicationsCompleted; i < sim.ReplicationsRequired; ++i)
                {
                    replications.Add(new ReplicationTask { ScenarioToRun = sim, ScenarioNumber = ind, Replication = i + 1 });
                }

                if (source.IsCancellationRequested)
                {
                    return;
                }
            }
        }
        else
        {
            for (int i = 0; i < _maxReps; ++i)
            {
                replications.Add(new ReplicationTask { ScenarioToRun = _scenario, ScenarioNumber = ind, Replication = i + 1 });
            }
        }

        // Sorting by replication number first, then scenario position, gives every scenario
        // replication n before any gets n+1; for A needing 1 to 2 and B needing 1 the order is A1,
        // B1, A2.
        replications.Sort((r1, r2) =>
        {
            int res = r1.Replication - r2.Replication;

            if (res == 0)
            {
                res = r1.ScenarioNumber - r2.ScenarioNumber;
            }

            return res;
        });

        // Submit them ordered by replication number, then by scenario.

        foreach (var rw in replications)
        {
            context.SubmitReplication(rw.ScenarioToRun, rw.Replication, null);

            if (source.IsCancellationRequested)
            {
                return;
            }
        }
    }

    /// <summary>
    /// One pending submission: the scenario to run, its 1-based replication number and the
    /// scenario's position used only for ordering.
    /// </summary>
    internal class ReplicationTask
    {
        internal int Replication;
        internal int ScenarioNumber;
        internal IScenario ScenarioToRun;
    }
}

/// <summary>
/// The experimentation add-in the host supplies itself beside the add-ins found on disk: it
/// defines no parameters of its own, accepts every value, and runs each active scenario that
/// satisfies its constraints up to its required replications.
/// </summary>
internal class ExperimentationAddInDefinition : IExperimentationAddInDefinition
{
    /// <summary>
    /// Fixed value returned by UniqueID, so every instance reports the same identifier.
    /// </summary>
    private static readonly Guid AddInId = new Guid("{5b0d6f0e-7a3c-4d51-9a0e-2f6c1d8e4b73}");

    /// <summary>
    /// The services argument is not used or stored.
    /// </summary>
    public ExperimentationAddInDefinition(AgentStatistics.ModelContext services)
    {
    }

    public string Name => "Run Scenarios";

    public string Description => "Runs each active scenario that satisfies its constraints until it has its required replications.";

    public System.Drawing.Image Icon => null;

    public Guid UniqueID => AddInId;

    /// <summary>
    /// Each call returns a new add-in that keeps no state, whatever experiment is passed.
    /// </summary>
    public IExperimentationAddIn CreateExperimentationAddIn(IExperiment experiment) => new RunScenariosAddIn();

    private class RunScenariosAddIn : IExperimentationAddIn
    {
        public string LoadTimeMessage => null;
        public void Initialize(IExperimentationAddInInitializationContext context) { }
        /// <summary>
        /// Every validation hook returns true without setting failureReason, so any proposed value
        /// is accepted.
        /// </summary>
        public bool ExperimentParameterValueChanging(IExperiment experiment, IExperimentParameter parameter, string proposedValue, ref string failureReason) => true;
        public void ExperimentParameterValueChanged(IExperiment experiment, IExperimentParameter parameter) { }
        /// <summary>
        /// List-value hooks return an empty sequence, offering no choices.
        /// </summary>
        public IEnumerable<string> GetExperimentParameterListValues(IExperiment experiment, IExperimentParameter parameter) => new string[0];
        public void ControlAdded(IControlParametersDefinitionContext context) { }
        public void ControlRemoved(IExperimentControl control) { }
        public bool ControlValueChanging(IExperimentControl control, string proposedValue, ref string failureReason) => true;
        public void ControlValueChanged(IExperimentControl control) { }
        public bool ControlParameterValueChanging(IExperimentControl control, IExperimentParameter parameter, string proposedValue, ref string failureReason) => true;
        public void ControlParameterValueChanged(IExperimentControl control, IExperimentParameter parameter) { }
        public IEnumerable<string> GetControlParameterListValues(IExperimentControl control, IExperimentParameter parameter) => new string[0];
        public void ResponseAdded(IResponseParametersDefinitionContext context) { }
        public void ResponseRemoved(IExperimentResponse response) { }
        public bool ResponseParameterValueChanging(IExperimentResponse response, IExperimentParameter parameter, string proposedValue, ref string failureReason) => true;
        public void ResponseParameterValueChanged(IExperimentResponse response, IExperimentParameter parameter) { }
        public IEnumerable<string> GetResponseParameterListValues(IExperimentResponse response, IExperimentParameter parameter) => new string[0];
        /// <summary>
        /// Each read builds a fresh runner with a null scenario and zero maximum, so Run uses the
        /// active, constraint-satisfying scenarios.
        /// </summary>
        public IExperimentRunner ExperimentRunner => new ExperimentRunner(null, 0);
        public void Terminate() { }
    }
}
