using App.Diagnostics;

namespace AddInRegistry;

/// <summary>
/// A replication's runner has started importing the named data.
/// </summary>
internal class DataImportStartedEvent : RunnerEvent
{
    private readonly string experimentName;
    private readonly string scenarioName;
    private readonly int replicationNumber;
    private readonly string dataName;

    public DataImportStartedEvent(string experimentName, string scenarioName, int replicationNumber, string dataName)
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
