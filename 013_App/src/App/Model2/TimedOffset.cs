/*
 * Pairs a time value with an offset vector, both read-only.
 */
using AldaLix;

namespace App.Model2
{
    internal struct TimedOffset
    {
        public readonly double Time;
        public readonly Vector3 Offset;

        public TimedOffset(double time, Vector3 offset)
        {
            Time = time;
            Offset = offset;
        }
    }
}
