/*
 * Simulation clock and event calendar: callers read TimeNow and schedule a callback with an event
 * object, either at a given time or as the current event.
 */
namespace GalteZa
{
    public interface ICalendar
    {
        //
        // Simulation time related methods
        //
        double TimeNow { get; }

        //
        // Calendar related methods
        //
        void ScheduleEvent(double time, object eventObject, CalendarEventHandler callback);
        ICalendarScheduleResult ScheduleCurrentEvent(object eventObject, CalendarEventHandler callback);
    }
}
