using System;

namespace App.Experimentation
{
    /// <summary>
    /// A work period of a schedule at absolute times, after overlapping periods have been merged; the
    /// index gives its place in the merged order.
    /// </summary>
    internal readonly struct NonOverlappingPeriod
    {
        private readonly DateTime _start;
        private readonly DateTime _end;
        private readonly double _value;
        private readonly double _costMultiplier;
        private readonly int _index;

        public NonOverlappingPeriod(DateTime start, DateTime end, double value, double costMultiplier, int index)
        {
            _start = start;
            _end = end;
            _value = value;
            _costMultiplier = costMultiplier;
            _index = index;
        }

        public DateTime StartTime()
        {
            return _start;
        }

        public DateTime EndTime()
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
