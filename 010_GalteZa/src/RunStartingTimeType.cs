/*
 * Run start choice: a specific time, or the current second, minute, hour, day, week, month or
 * year.
 */
namespace GalteZa
{
   public enum RunStartingTimeType
   {
      Specific,
      UseCurrentSecond,
      UseCurrentMinute,
      UseCurrentHour,
      UseCurrentDay,
      UseCurrentWeek,
      UseCurrentMonth,
      UseCurrentYear
   }
}
