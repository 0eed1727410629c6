using System;

namespace App.Experimentation
{
    /// <summary>
    /// A work period of a repeating schedule as offsets within the cycle, after overlapping periods
    /// have been merged; the index gives its place in the merged order.
    /// </summary>
    internal readonly struct CyclePeriod
    {
        private readonly TimeSpan _start;
        private readonly TimeSpan _end;
        private readonly double _value;
        private readonly double _costMultiplier;
        private readonly int _index;

        public CyclePeriod(TimeSpan start, TimeSpan end, double value, double costMultiplier, int index)
        {
            _start = start;
            _end = end;
            _value = value;
            _costMultiplier = costMultiplier;
            _index = index;
        }

        public TimeSpan StartTime()
        {
            return _start;
        }

        public TimeSpan EndTime()
        {
            return _end;
        }

        public double Value()
        {
            return _value;
        }

        public double CostMultiplier()
        {
            return _costMultiplier;
        }

        public int Index()
        {
            return _index;
        }
    }
}
