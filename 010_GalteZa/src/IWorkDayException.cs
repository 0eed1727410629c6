using System;

namespace GalteZa
{
  /// <summary>
  /// Replaces the normal day pattern for a single date, for example to add overtime or to close for
  /// a holiday.
  /// </summary>
  public interface IWorkDayException
  {
    /// <summary>
    /// Specific date for holiday/day exception
    /// </summary>
    DateTime Date { get; set; }
    /// <summary>
    /// Day pattern for working on the specified day. A positive 24 hour day pattern can be used
    /// for over time,  whilie zero can be used to shut down a facility.
    /// </summary>
    IDayPattern DayPattern { get; set; }
    string Description { get; set; }
  }
}
