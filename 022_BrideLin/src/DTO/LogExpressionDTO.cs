/*
 * Describes a logged expression: its name, data format, optional unit type, Gantt display type as
 * an int, and whether it appears in tooltips and dropdowns.
 */
namespace BrideLin.DTO
{
    public class LogExpressionDTO
    {
        public string Name { get; set; }
        public GalteZa.ExpressionDataFormat DataFormat { get; set; }
        public GalteZa.DorvetecUnitType? UnitType { get; set; }
        public int GanttDisplayType { get; set; }
        public bool ShowInTooltips { get; set; }
        public bool ShowInDropdowns { get; set; }
    }
}
