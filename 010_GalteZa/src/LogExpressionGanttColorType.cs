/*
 * Sets whether a log expression colors nothing, or its owner item's fill or border.
 */
namespace GalteZa
{
   public enum LogExpressionGanttColorType
   {
      None,
      OwnerItemFillColor,
      OwnerItemBorderColor
   }
}
