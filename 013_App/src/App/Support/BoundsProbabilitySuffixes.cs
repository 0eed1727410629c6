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
		/// CSV-escaped, e.g. type T gives "_" + escaped T + "Probability".
		/// </summary>
		public static string GetProbabilitySuffix(bool withinBounds, string dataTypeName)
		{
			if (!withinBounds)
			{
				return "_WithinBoundsProbability";
			}
			return "_" + CsvEscaping.c(dataTypeName) + "Probability";
		}
    }
}
