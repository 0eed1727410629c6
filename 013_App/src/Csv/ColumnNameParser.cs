namespace Csv
{
    /// <summary>
    /// The suffixes a target's result columns add to the target name, as the published table
    /// columns and the CSV export name them (the same suffixes as Helpers.SuffixHelper).
    /// </summary>
    internal static class ColumnNameParser
    {
        /// <summary>The target's value in an interactive run.</summary>
        public static readonly string InteractiveSuffix = Helpers.SuffixHelper.ValueSuffix;

        public static readonly string InteractiveStatusSuffix = Helpers.SuffixHelper.StatusSuffix;

        /// <summary>The target's value in the plan.</summary>
        public static readonly string PlanSuffix = Helpers.SuffixHelper.PlanValueSuffix;

        public static readonly string PlanStatusSuffix = Helpers.SuffixHelper.PlanStatusSuffix;

        /// <summary>The target's mean over the risk analysis replications.</summary>
        public static readonly string MeanSuffix = Helpers.SuffixHelper.RiskAverageSuffix;

        /// <summary>The probability, over the risk analysis replications, of the target being within its bounds.</summary>
        public static readonly string InBoundsSuffix = Helpers.SuffixHelper.RiskProbabilitySuffix;

        public static readonly string ValueHint = Helpers.SuffixHelper.ValueSuffix;

        public static readonly string cqC = Helpers.SuffixHelper.StatusSuffix;

        public static readonly string ExpectedValueHint = Helpers.SuffixHelper.RiskAverageSuffix;

        public static readonly string WithinBoundsHint = Helpers.SuffixHelper.RiskProbabilitySuffix;
    }
}
