namespace AutoCompleteProviders
{
    /// <summary>
    /// A rate table of a model: a named table of rates by time interval (arrivals per hour over the
    /// day, for example) that sources and expressions name.
    /// </summary>
    internal class RateTable
    {
        public RateTable(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; set; }

        /// <summary>The length of each of the table's intervals, in the table's time unit; interval n starts at n times it.</summary>
        public double IntervalSize { get; set; }

        /// <summary>The table's time unit, in which IntervalSize is given (a time unit subtype, as a table's TimeIndexedIntervalUnitSubType).</summary>
        public int HvV { get; set; }

        public override string ToString() => Name;
    }
}
