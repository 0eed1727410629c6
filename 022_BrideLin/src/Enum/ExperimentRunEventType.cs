/*
 * Run lifecycle events, numbered from 1 in started and completed pairs for model load, data
 * import, replication, data export and plan run.
 */
namespace BrideLin.Enum
{
    public enum ExperimentRunEventType
    {
        ModelLoadStarted = 1,
        ModelLoadCompleted,
        DataImportStarted,
        DataImportCompleted,
        ReplicationStarted,
        ReplicationCompleted,
        DataExportStarted,
        DataExportCompleted,
        PlanRunStarted,
        PlanRunCompleted,
    }
}
