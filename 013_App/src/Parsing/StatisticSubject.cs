namespace Parsing
{
    /// <summary>
    /// The categories of reported results: each is the name callers give it; the short names stand
    /// as they are, their texts being hidden.
    /// </summary>
    internal static class StatisticSubject
    {
        public const string Capacity = nameof(Capacity);
        public const string Costing = nameof(Costing);
        public const string Costs = nameof(Costs);
        public const string Default = nameof(Default);
        public const string DefaultCategory = nameof(DefaultCategory);
        public const string ElementState = nameof(ElementState);
        public const string Failure = nameof(Failure);
        public const string Flow = nameof(Flow);
        public const string FlowTime = nameof(FlowTime);
        public const string Population = nameof(Population);
        public const string Throughput = nameof(Throughput);
        public const string Travel = nameof(Travel);
        public const string bJD = nameof(bJD);
        public const string bJF = nameof(bJF);
        public const string bJI = nameof(bJI);
        public const string bJc = nameof(bJc);
        public const string bJd = nameof(bJd);
        public const string bJe = nameof(bJe);
        public const string bJf = nameof(bJf);
        public const string bJh = nameof(bJh);
    }
}
