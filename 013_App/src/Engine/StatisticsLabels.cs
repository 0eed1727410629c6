namespace Engine
{
    /// <summary>
    /// The labels reported results are given beside their data items (the data source of a
    /// statistic, the kind of object it is for): each is the name callers give it; the short names
    /// stand as they are, their texts being hidden.
    /// </summary>
    internal static class StatisticsLabels
    {
        public const string DecimalFormat = nameof(DecimalFormat);
        public const string IntegerFormat = nameof(IntegerFormat);
        public const string bJb = nameof(bJb);
        public const string biZ = nameof(biZ);
        public const string biz = nameof(biz);
        public const string bJA = nameof(bJA);
        public const string bJC = nameof(bJC);
    }
}
