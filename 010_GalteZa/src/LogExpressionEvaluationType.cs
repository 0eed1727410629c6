/*
 * Ways a log expression is evaluated, from start or end time values to value changes.
 */
namespace GalteZa
{
   public enum LogExpressionEvaluationType
   {
      StartTimeValue,
      EndTimeValue,
      ValueChange,
      EntityIntervalOverTime
   }
}
