/*
 * A disposable timer with an interval, an enabled switch and a Tick event.
 */
using System;

namespace App
{
    interface ITimer : IDisposable
    {
        int Interval { get; set; }
        event EventHandler Tick;
        bool Enabled { get; set; }
    }
}
