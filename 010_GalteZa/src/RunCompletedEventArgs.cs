/*
 * Completion data for a run, built on AsyncCompletedEventArgs so the error and cancellation flags
 * behave as in that class, with the total run time and an optional message added.
 */
using System;
using System.ComponentModel;

namespace GalteZa
{
    public class RunCompletedEventArgs : AsyncCompletedEventArgs
    {
        private TimeSpan _totalRunTime;

        public RunCompletedEventArgs(Exception e, bool canceled, TimeSpan totalRunTime, string message = null)
            : base(e, canceled, null)
        {
            _totalRunTime = totalRunTime;
            Message = message;
        }

        public TimeSpan TotalRunTime
        {
            get { return _totalRunTime; }
        }

        public string Message { get; private set; }
    }
}
