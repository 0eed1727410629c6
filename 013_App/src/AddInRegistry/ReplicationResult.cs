using System;
using System.Collections.Generic;
using App.Diagnostics;
using App.Expressions3;
using FenleVio;
using GalteZa;
using GalteZa.Extensions;

namespace AddInRegistry;

/// <summary>
/// What one replication of an experiment scenario reports: its status, and once it has completed,
/// its response and input parameter values, its times and the results it produced (statistics, plan
/// results, table target results). An experiment's runner reads it as IReplicationResults.
/// </summary>
internal partial class ReplicationResult : RunnerEvent, IReplicationResults
{
    private readonly string experimentName;
    private readonly string scenarioName;
    private readonly int replicationNumber;
    private ExperimentationStatus status;
    private object userState;
    private WarningEventArgs warning;
    private DateTime startTime;
    private DateTime endTime;
    private double endSimulationTime;
    private List<RunReplicationResponseResult> responseResults = new List<RunReplicationResponseResult>();
    private List<RunReplicationInputParameterResult> inputParameterResults = new List<RunReplicationInputParameterResult>();
    private int inputParameterSamplesIndex;
    private IStatisticsArchive statistics;

    /// <summary>The plan results of the replication.</summary>
    public IRowFilter PlanResults;

    /// <summary>The table target results of the replication.</summary>
    public ResultsBody TableTargetResults;

    /// <summary>The error message of a faulted replication.</summary>
    public string FaultMessage;

    /// <summary>The files the replication wrote.</summary>
    public RunReplicationWrittenFiles[] WrittenFiles;

    public ReplicationResult(string experimentName, string scenarioName, int replicationNumber)
    {
        this.experimentName = experimentName;
        this.scenarioName = scenarioName;
        this.replicationNumber = replicationNumber;
    }

    public string ExperimentName => experimentName;

    /// <summary>The name of the scenario.</summary>
    public string GetScenarioName() => scenarioName;

    public string ScenarioName => scenarioName;

    /// <summary>The replication number, from 1.</summary>
    public int GetReplicationNumber() => replicationNumber;

    public ExperimentationStatus GetStatus() => status;

    public ExperimentationStatus Status => status;

    public int ReplicationNumber => replicationNumber;

    public void SetStatus(ExperimentationStatus value) => status = value;

    /// <summary>The state the caller passed with the request.</summary>
    public object GetUserState() => userState;

    public void SetUserState(object value) => userState = value;

    public WarningEventArgs GetWarning() => warning;

    public void SetWarning(WarningEventArgs value) => warning = value;

    /// <summary>The error message, for a faulted replication.</summary>
    public string GetMessage() => FaultMessage;

    /// <summary>When the replication started.</summary>
    public DateTime GetStartTime() => startTime;

    public void SetStartTime(DateTime value) => startTime = value;

    /// <summary>When the replication's results were taken in.</summary>
    public DateTime GetEndTime() => endTime;

    public void SetEndTime(DateTime value) => endTime = value;

    public double GetEndSimulationTime() => endSimulationTime;

    /// <summary>How long the replication took, from its start to when its results were taken in.</summary>
    public TimeSpan GetDuration() => GetEndTime() - GetStartTime();

    public void SetEndSimulationTime(double value) => endSimulationTime = value;

    /// <summary>The values of the experiment's responses.</summary>
    public List<RunReplicationResponseResult> I() => responseResults;

    public List<RunReplicationResponseResult> GetResponseResults() => responseResults;

    public void SetResponseResults(List<RunReplicationResponseResult> value) => responseResults = value;

    /// <summary>The values the input parameters were sampled at.</summary>
    public List<RunReplicationInputParameterResult> i() => inputParameterResults;

    public List<RunReplicationInputParameterResult> GetInputParameterResults() => inputParameterResults;

    public void SetInputParameterResults(List<RunReplicationInputParameterResult> value) => inputParameterResults = value;

    /// <summary>The 1-based row of the input parameter samples the replication ran with; 0 for none.</summary>
    public int GetInputParameterSamplesIndex() => inputParameterSamplesIndex;

    public void SetInputParameterSamplesIndex(int value) => inputParameterSamplesIndex = value;

    /// <summary>The statistics of the replication.</summary>
    public IStatisticsArchive GetStatistics() => statistics;

    public void SetStatistics(IStatisticsArchive value) => statistics = value;

    /// <summary>The table target results, by table.</summary>
    public ResultsBody TableResults => TableTargetResults;
}
