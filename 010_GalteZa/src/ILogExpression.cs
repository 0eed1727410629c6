/*
 * Log expression definition: the expression to log with its display name, description, unit type
 * and data format, how it is evaluated, and how it appears in the entity and resource Gantt
 * charts, including color type, item text and visibility.
 */
namespace GalteZa
{
    public interface ILogExpression
    {
        string DisplayName { get; set; }
        string Description { get; set; }
        string Expression { get; set; }
        DorvetecUnitType UnitType { get; set; }
        ExpressionDataFormat DataFormat { get; set; }
        LogExpressionGanttColorType GanttColorType { get; set; }
        LogExpressionItemTextType GanttItemTextType { get; set; }
        LogExpressionEvaluationType EvaluationType { get; set; }
        bool VisibleInEntityGantt { get; set; }
        bool VisibleInResourceGantt { get; set; }
    }
}
