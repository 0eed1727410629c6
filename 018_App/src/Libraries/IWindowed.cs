/*
 * Time window with start and end that yields a T for a new window.
 */
using System;

namespace Libraries
{
    internal interface IWindowed<T>
    {
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        T WithStartEndTime(DateTime pStartTime, DateTime pEndTime);
    }
}
