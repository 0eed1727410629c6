namespace AutoCompleteProviders
{
    using System;
    using System.ComponentModel;

    using GalteZa;

    using App.Facility;

    /// <summary>
    /// A rate table of a model: a named table of rates by time interval (arrivals per hour over the
    /// day, for example) that sources and expressions name.
    /// </summary>
    internal partial class RateTable : IRateTable
    {
        public RateTable(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; set; }

        /// <summary>The length of each of the table's intervals, in the table's time unit; interval n starts at n times it.</summary>
        public double IntervalSize { get; set; }

        /// <summary>The time unit IntervalSize is given in (the unit index UnitConverter converts from).</summary>
        public int HvV { get; set; }

        /// <summary>The time unit of IntervalSize, as add-ins see it (the same unit index).</summary>
        public TimeUnit IntervalSizeUnit
        {
            get => (TimeUnit)HvV;
            set => HvV = (int)value;
        }

        IRateTableIntervals IRateTable.Intervals => Intervals;

        /// <summary>The table's rows, one per interval in order; each gives the rate (events per hour) for its interval.</summary>
        public RateTableIntervals Intervals { get; } = new RateTableIntervals();

        /// <summary>The model that holds this table; set when the model's rate table list takes it in.</summary>
        public FacilityModel GetOwner() { return _owner; }

        public void SetOwner(FacilityModel model)
        {
            _owner = model;
        }

        /// <summary>
        /// Samples the time until the next event of a non-stationary Poisson process whose rate is
        /// given by the table's rows, scaled by scaleFactor, starting at the time now. The table
        /// repeats once its last interval ends. The uniform draw is turned into a unit exponential
        /// amount of cumulative rate (its mean, 1, when randomness is disabled), and the intervals are
        /// walked from now until that amount has been used up. Returns positive infinity when the table
        /// gives no events at all.
        /// </summary>
        public double SampleTimeUntilNextEvent(double randomValue, double now, double scaleFactor, bool randomnessDisabled)
        {
            int count = Intervals.Count;
            double size = global::Csv.UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Time, HvV, null, IntervalSize);
            if (count == 0 || size <= 0.0 || scaleFactor <= 0.0)
                return double.PositiveInfinity;

            double total = 0.0;
            for (int i = 0; i < count; i++)
                total += Math.Max(Intervals[i].Rate, 0.0);
            if (total <= 0.0)
                return double.PositiveInfinity;

            double target = randomnessDisabled ? 1.0 : -Math.Log(1.0 - randomValue);

            // Whole repeats of the table are skipped at once.
            double perCycle = total * scaleFactor * size;
            double elapsed = Math.Floor(target / perCycle) * size * count;
            target -= Math.Floor(target / perCycle) * perCycle;

            double time = now + elapsed;
            long index = (long)Math.Floor(time / size);
            while (true)
            {
                double end = (index + 1) * size;
                double rate = Math.Max(Intervals[(int)(((index % count) + count) % count)].Rate, 0.0) * scaleFactor;
                double available = rate * (end - time);
                if (rate > 0.0 && available >= target)
                    return time + target / rate - now;
                target -= available;
                time = end;
                index++;
            }
        }

        public override string ToString() => Name;

        private FacilityModel _owner;
    }

    /// <summary>
    /// The rows of a rate table, in interval order.
    /// </summary>
    internal class RateTableIntervals : BindingList<IRateTableInterval>, IRateTableIntervals
    {
    }
}
