/*
 * Named work schedule with a start date, built from day pattern references plus collections of
 * day-level and period-level exceptions.
 */
using System;

namespace GalteZa
{
   public interface IWorkSchedule
   {
    string Name { get; set; }
    string Description { get; set; }
    DateTime StartDate { get; set; }
    IDayPatternReferences DayPatternReferences { get; }

    IWorkDayExceptions WorkDayExceptions { get; }

    IWorkPeriodExceptions WorkPeriodExceptions { get; }
  }
}
