/*
 * Sets whether a log expression's item text is shown nowhere or in the resource Gantt.
 */
namespace GalteZa
{
   public enum LogExpressionItemTextType
   {
      None,
      InResourceGantt
   }
}
