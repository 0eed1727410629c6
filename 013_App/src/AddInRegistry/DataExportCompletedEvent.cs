using App.Diagnostics;
using FenleVio;

namespace AddInRegistry;

/// <summary>
/// A replication's runner has finished exporting the named data, with the outcome.
/// </summary>
internal class DataExportCompletedEvent : RunnerEvent
{
    private readonly string experimentName;
    private readonly string scenarioName;
    private readonly int replicationNumber;
    private readonly string dataName;
    private readonly OperationResult operationResult;

    public DataExportCompletedEvent(string experimentName, string scenarioName, int replicationNumber, string dataName, OperationResult operationResult)
    {
        this.experimentName = experimentName;
        this.scenarioName = scenarioName;
        this.replicationNumber = replicationNumber;
        this.dataName = dataName;
        this.operationResult = operationResult;
    }

    public string ExperimentName => experimentName;

    public string ScenarioName => scenarioName;

    public int ReplicationNumber => replicationNumber;

    public string DataName => dataName;

    public OperationResult OperationResult => operationResult;
}
