/*
 * Callback signature accepted by ICalendar scheduling methods, taking one event object.
 */
namespace GalteZa
{
    public delegate void CalendarEventHandler(object eventObject);
}
