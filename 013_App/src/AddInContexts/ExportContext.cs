/*
 * Carries the data folder, exported data source names, scenario name and replication number that
 * ExportScript.RunExport hands to a running export script, set once in the constructor and read
 * back through the IExportContext properties.
 */
namespace AddInContexts;

/// <summary>
/// Context handed to an export script when it runs
/// </summary>
internal class ExportContext : GalteZa.IExportContext
{
    private readonly string dataFolder;
    private readonly string[] exportedDataSources;
    private readonly string scenarioName;
    private readonly int replicationNumber;

    public ExportContext(string dataFolder, string[] exportedDataSources, string scenarioName, int replicationNumber)
    {
        this.dataFolder = dataFolder;
        this.exportedDataSources = exportedDataSources;
        this.scenarioName = scenarioName;
        this.replicationNumber = replicationNumber;
    }

    public string DataFolder => dataFolder;

    /// <summary>
    /// The array is returned exactly as stored, so changing its elements changes what every later
    /// reader of this context sees.
    /// </summary>
    public string[] ExportedDataSources => exportedDataSources;

    public string ScenarioName => scenarioName;

    public int ReplicationNumber => replicationNumber;
}
