using App.Diagnostics;

namespace AddInRegistry;

/// <summary>
/// A replication's runner has started exporting the named data.
/// </summary>
internal class DataExportStartedEvent : RunnerEvent
{
    private readonly string experimentName;
    private readonly string scenarioName;
    private readonly int replicationNumber;
    private readonly string dataName;

    public DataExportStartedEvent(string experimentName, string scenarioName, int replicationNumber, string dataName)
    {
        this.experimentName = experimentName;
        this.scenarioName = scenarioName;
        this.replicationNumber = replicationNumber;
        this.dataName = dataName;
    }

    public string ExperimentName => experimentName;

    public string ScenarioName => scenarioName;

    public int ReplicationNumber => replicationNumber;

    public string DataName => dataName;
}
