namespace Csv
{
	/// <summary>
	/// The suffixes that follow a target's name in the names of its columns, in the table grid,
	/// the published table rows and the table's CSV export: the value, its status, the expected
	/// value and the probability of staying within bounds (the suffixes of BoundsProbabilitySuffixes).
	/// </summary>
	internal static class ColumnNameParser
	{
		public const string ValueHint = "_Value";

		public const string ExpectedValueHint = "_Expected";

		public const string WithinBoundsHint = "_WithinBoundsProbability";

		/// <summary>The status column's suffix.</summary>
		public const string StatusHint = "_Status";

		/// <summary>The interactive run's value and status, the two columns written without targets.</summary>
		public const string InteractiveSuffix = ValueHint;

		public const string InteractiveStatusSuffix = StatusHint;

		/// <summary>The plan's value and status, the mean and the in-bounds probability, the four columns written with targets.</summary>
		public const string PlanSuffix = ValueHint;

		public const string PlanStatusSuffix = StatusHint;

		public const string MeanSuffix = ExpectedValueHint;

		public const string InBoundsSuffix = WithinBoundsHint;

		/// <summary>
		/// The target a risk column of expected values is named after ("T_Expected" gives "T"); null
		/// for another column. The target result cache shows such a column's observation summary.
		/// </summary>
		public static string GetTargetNameFromProbabilityColumn(string columnName)
		{
			return GetTargetName(columnName, ExpectedValueHint);
		}

		/// <summary>
		/// The target a risk column of within-bounds probabilities is named after
		/// ("T_WithinBoundsProbability" gives "T"); null for another column. The target result cache
		/// shows such a column's proportion summary.
		/// </summary>
		public static string GetTargetNameFromPercentOfTimeInStateColumn(string columnName)
		{
			return GetTargetName(columnName, WithinBoundsHint);
		}

		/// <summary>
		/// True for a column of an interactive run's results (a target's value or status column):
		/// the columns the table's upper-bound results fill.
		/// </summary>
		public static bool TargetPerformanceColumnNameIsPerformanceReadable(string columnName)
		{
			return GetTargetName(columnName, InteractiveSuffix) != null || GetTargetName(columnName, InteractiveStatusSuffix) != null;
		}

		/// <summary>
		/// True for a column of a plan's results (a target's value or status column, as the plan
		/// writes them): the columns the table's range results fill.
		/// </summary>
		public static bool TargetAggregationColumnIsAggregationReadable(string columnName)
		{
			return GetTargetName(columnName, PlanSuffix) != null || GetTargetName(columnName, PlanStatusSuffix) != null;
		}

		/// <summary>
		/// True for a column of a risk analysis's results (a target's expected value or within-bounds
		/// probability column): the columns the table's lower-bound results fill.
		/// </summary>
		public static bool TargetOutliersColumnIsOutlierReadable(string columnName)
		{
			return GetTargetName(columnName, MeanSuffix) != null || GetTargetName(columnName, InBoundsSuffix) != null;
		}

		private static string GetTargetName(string columnName, string suffix)
		{
			if (columnName == null || columnName.Length <= suffix.Length || !columnName.EndsWith(suffix, System.StringComparison.Ordinal))
				return null;
			return columnName.Substring(0, columnName.Length - suffix.Length);
		}
	}
}
