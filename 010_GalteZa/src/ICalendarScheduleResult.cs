/*
 * Result of ICalendar.ScheduleCurrentEvent telling whether the event was scheduled.
 */
namespace GalteZa
{
    public interface ICalendarScheduleResult
    {
        bool WasScheduled { get; }
    }
}
