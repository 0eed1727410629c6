/*
 * Export run details: data folder, exported data sources, scenario name and replication number.
 */
namespace GalteZa
{
    public interface IExportContext
    {
        string DataFolder { get; }
        string[] ExportedDataSources { get; }
        string ScenarioName { get;  }
        int ReplicationNumber { get;  }
    }
}
