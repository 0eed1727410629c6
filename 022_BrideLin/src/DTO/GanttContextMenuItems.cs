/*
 * Describes one Gantt context menu entry with its text, value and filter name, and it can nest
 * further entries for expression column filters.
 */
namespace BrideLin.DTO
{
    public class GanttContextMenuItems
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string FilterName { get; set; }
        public bool IsColumnExpressionFilter { get; set; }
        public GanttContextMenuItems[] ExpressionColumnFilterItems { get; set; }
        public bool beginGroup { get; set; }
        public bool Disabled { get; set; }
        /// <summary>
        /// Derived from Disabled and read-only, so it is always its opposite; set Disabled to
        /// change it.
        /// </summary>
        public bool Enabled { get { return !Disabled; } }
    }
}
