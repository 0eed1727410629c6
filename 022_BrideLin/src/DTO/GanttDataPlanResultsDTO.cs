/*
 * Points to the stored data behind a plan's Gantt results. It holds the project file's storage
 * name, the plan's start and end times, and one access path string for each kind of record, such
 * as tasks, resources, constraints, transporters and table target values.
 */
namespace BrideLin.DTO
{
    public class GanttDataPlanResultsDTO
    {
        public string OriginalProjectFileStorageName { get; set; }
        /// <summary>
        /// Start and end are expected to have an unspecified kind, not UTC.
        /// </summary>
        [ExpectedDateTimeKind(System.DateTimeKind.Unspecified)]
        public System.DateTime StartTime { get; set; }
        [ExpectedDateTimeKind(System.DateTimeKind.Unspecified)]
        public System.DateTime EndTime { get; set; }
        public string ConstraintRecordsAccessPath { get; set; }
        public string ResourceCapacityRecordsAccessPath { get; set; }
        public string ResourceStateRecordsAccessPath { get; set; }
        public string ResourceUsageRecordsAccessPath { get; set; }
        public string StateObservationRecordsAccessPath { get; set; }
        public string TaskRecordsAccessPath { get; set; }
        public string TaskStateRecordsAccessPath { get; set; }
        public string TransporterUsageRecordsAccessPath { get; set; }
        public string ResourceInfoRecordsAccessPath { get; set; }
        public string TableTargetPlanValuesAccessPath { get; set; }
    }
}
