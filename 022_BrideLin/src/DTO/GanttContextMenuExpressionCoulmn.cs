/*
 * Pairs an expression's name with its value as two plain strings.
 */
namespace BrideLin.DTO
{
    public class GanttContextMenuExpressionCoulmn
    {
        public string ExpressionName { get; set; }
        public string ExpressionValue { get; set; }
    }
}
