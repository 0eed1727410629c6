/*
 * Describes one target column of a table, with its data type and display name.
 */
namespace BrideLin.DTO
{
    public class GanttDataTableTargetColumnDTO
    {
        public string TableName { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// These flags are set when the column has no lower or no upper bound expression.
        /// </summary>
        public bool LacksLowerBoundExpression { get; set; }
        public bool LacksUpperBoundExpression { get; set; }
    }
}
