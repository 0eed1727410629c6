/*
 * Experiment over a model that holds its run setup, replication count, confidence level and
 * percentile settings, along with the controls, responses, constraints, scenarios and parameters
 * that define what runs. Run and RunAsync start a run, RunAsyncCancel cancels one started with
 * RunAsync, Reset clears the experiment, and IsBusy reports whether it is busy. The events report
 * the run starting, progressing and completing, each scenario starting and ending, and each
 * replication starting and ending, using the event data classes defined alongside.
 */
using System;

namespace GalteZa
{
    public interface IExperiment
    {
        string Name { get; }
        IModel Model { get; }
        IRunSetup RunSetup { get; }
        int DefaultReplicationsRequired { get; set; }
        ExperimentConfidenceLevelType ConfidenceLevel { get; set; }
        int UpperPercentile { get; set; }
        int LowerPercentile { get; set; }
        IExperimentControls Controls { get; }
        IExperimentResponses Responses { get; }
        IExperimentConstraints Constraints { get; }
        IScenarios Scenarios { get; }
        IExperimentParameters Parameters { get; }

        void Run();
        void RunAsync();
        void RunAsyncCancel();
        void Reset();
        bool IsBusy { get; }
        
        event EventHandler<RunStartedEventArgs> RunStarted;
        event EventHandler<RunCompletedEventArgs> RunCompleted;
        event EventHandler<RunProgressChangedEventArgs> RunProgressChanged;
        event EventHandler<ScenarioStartedEventArgs> ScenarioStarted;
        event EventHandler<ReplicationStartedEventArgs> ReplicationStarted;
        event EventHandler<ReplicationEndedEventArgs> ReplicationEnded;
        event EventHandler<ScenarioEndedEventArgs> ScenarioEnded;
    }
}
