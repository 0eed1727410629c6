/*
 * ParseAndApply turns text into an enum value and passes it to a callback.
 * FormatConfidenceInterval turns a value into text, and GetPercentNames lists that text for every
 * Point member. The directions agree because each strips or adds the five-character "Point" prefix
 * and a percent sign.
 */
using System;

namespace App.OwnerGantt
{
	/// <summary>
	/// Maps between confidence-interval enum names and display text: "PointN" names show as "N%",
	/// None and Default keep their names.
	/// </summary>
	internal static class ConfidenceIntervalFormatter
	{
		public static void ParseAndApply(string text, Action<Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType> apply)
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType statisticConfidenceIntervalType = default(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType);
				// Exact member names, including None and Default, match first; Enum.TryParse also
				// accepts numeric strings here.
				if (Enum.TryParse(text, out statisticConfidenceIntervalType))
				{
					apply(statisticConfidenceIntervalType);
				}
				else if (Enum.TryParse("Point" + text.TrimEnd('%'), out statisticConfidenceIntervalType))
				{
					// Otherwise "95%" is tried as "Point95"; text that matches neither form leaves
					// apply uncalled.
					apply(statisticConfidenceIntervalType);
				}
			}
		}

		public static string FormatConfidenceInterval(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType type)
		{
			if (type == Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.None || type == Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Default)
			{
				return type.ToString();
			}
			string text = type.ToString();
			if (text.StartsWith("Point"))
			{
				return text.Substring(5) + "%";
			}
			// Names that are not None, Default or Point members get null, not text.
			return null;
		}

		public static string[] GetPercentNames()
		{
			var list = new System.Collections.Generic.List<string>();
			foreach (string text in Enum.GetNames(typeof(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType)))
			{
				if (text.StartsWith("Point"))
				{
					list.Add(text.Substring(5) + "%");
				}
			}
			return list.ToArray();
		}
	}
}
