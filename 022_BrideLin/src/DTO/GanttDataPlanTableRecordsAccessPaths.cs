/*
 * Pairs a table name with the access path of its records.
 */
namespace BrideLin.DTO
{
    public class GanttDataPlanTableRecordsAccessPaths
    {
        public string TableName { get; set; }
        public string RecordsAccessPath { get; set; }
    }
}
