namespace Parsing
{
    /// <summary>
    /// The statistic of a reported result (its statistic type): each is the name callers give it;
    /// the short names stand as they are, their texts being hidden.
    /// </summary>
    internal static class StatisticGroup
    {
        public const string Average = nameof(Average);
        public const string AverageTime = nameof(AverageTime);
        public const string Count = nameof(Count);
        public const string FlowRegulator = nameof(FlowRegulator);
        public const string HalfWidth = nameof(HalfWidth);
        public const string Maximum = nameof(Maximum);
        public const string MaximumTime = nameof(MaximumTime);
        public const string Minimum = nameof(Minimum);
        public const string MinimumTime = nameof(MinimumTime);
        public const string NumberEntered = nameof(NumberEntered);
        public const string Observations = nameof(Observations);
        /// <summary>
        /// The statistic of a table target's performance summary row: the summary statistic's name.
        /// </summary>
        public const string PerformanceSummaryPercentColumnName = "Percent";
        public const string PerformanceSummaryTotalColumnName = "Total";
        public const string Scheduled = nameof(Scheduled);
        public const string Total = nameof(Total);
        public const string Value = nameof(Value);
        public const string bjH = nameof(bjH);
        public const string bjI = nameof(bjI);
        public const string bjL = nameof(bjL);
        public const string bjh = nameof(bjh);
        public const string bjj = nameof(bjj);
        public const string bjk = nameof(bjk);
    }
}
