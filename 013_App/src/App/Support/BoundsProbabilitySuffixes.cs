using App.ResourceLocations;

namespace App.Support
{
    internal static class BoundsProbabilitySuffixes
    {
		public static string GetValueSuffix()
		{
			return "_Value";
		}

		public static string GetStatusSuffix()
		{
			return "_Status";
		}

		public static string GetExpectedSuffix()
		{
			return "_Expected";
		}

		/// <summary>
		/// Outside-bounds columns share one fixed suffix; otherwise the data type name is
		/// written without its whitespace, e.g. "On Time" gives "_OnTimeProbability".
		/// </summary>
		public static string GetProbabilitySuffix(bool withinBounds, string dataTypeName)
		{
			if (!withinBounds)
			{
				return "_WithinBoundsProbability";
			}
			return "_" + CsvEscaping.a(dataTypeName) + "Probability";
		}
    }
}
