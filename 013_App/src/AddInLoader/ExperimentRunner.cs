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
    private readonly ExperimentScenario _scenario;
    private readonly int _maxReps;

    internal ExperimentRunner(ExperimentScenario scenario, int maxReps)
    {
        _scenario = scenario;
        _maxReps = maxReps;
    }

    /// <summary>
    /// With no fixed scenario, runs every active, constraint-satisfying scenario up to its required
    /// count; otherwise runs the fixed number of replications.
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
            totalReplications += _maxReps;
        }

        // Nothing to do; returning here avoids waiting for results that will never arrive.
        if (totalReplications == 0)
        {
            return;
        }

        var cancellationSource = new CancellationTokenSource();

        this.SubmitReplications(context, scenariosToRun, cancellationSource);

        int count = 0;

        // A null result ends the loop early, even if the count has not reached the total.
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

            // Exceptions count toward completion so the loop ends, but their results are not
            // recorded or reported.
            if (s == ExperimentationStatus.SubmittedReplicationComplete ||
                s == ExperimentationStatus.SubmittedReplicationCancelled ||
                s == ExperimentationStatus.SubmittedReplicationException)
            {
                ++count;
            }

            // If completed or cancelled...
            if (s == ExperimentationStatus.SubmittedReplicationComplete || s == ExperimentationStatus.SubmittedReplicationCancelled)
            {
                // Calculate progress and report it
                double prog = (double)count / totalReplications;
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
        int ind = 0;

        if (_scenario == null)
        {
            // Go to through all the subset scenarios
            foreach (var sim in scenarios)
            {
                ++ind;

                // Numbering continues from completed replications and is 1-based; for example, 3
                // completed and 5 required submits 4 and 5.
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

        // Sorting by replication first spreads early replications across all scenarios before
        // later ones begin.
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

    internal class ReplicationTask
    {
        internal int Replication;
        internal int ScenarioNumber;
        internal IScenario ScenarioToRun;
    }
}
