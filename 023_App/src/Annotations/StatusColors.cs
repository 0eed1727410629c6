/*
 * Resolves fill and border colors for status strings from two tables filled once in the static
 * constructor. An unknown status gets a fill color from the color provider, which is then cached
 * in the fill table, and a transparent border.
 */
using System.Collections.Generic;
using System.Drawing;
using App.Services;

namespace Annotations
{
	internal static class StatusColors
	{
		public const string StarvedStatus = "Starved";

		public const string BusyStatus = "Busy";

		public const string BlockedStatus = "Blocked";

		public const string FailedStatus = "Failed";

		public const string OffShiftStatus = "OffShift";

		/// <summary>
		/// The keys match the values of the status constants, plus further statuses such as
		/// Processing and Setup that have only a fill color.
		/// </summary>
		private static Dictionary<string, Color> fillColors;

		private static Dictionary<string, Color> borderColors;

		static StatusColors()
		{
			fillColors = new Dictionary<string, Color>();
			borderColors = new Dictionary<string, Color>();
			fillColors.Add("Starved", Color.MistyRose);
			fillColors.Add("Processing", Color.SeaGreen);
			fillColors.Add("Blocked", Color.Yellow);
			fillColors.Add("Failed", Color.Red);
			fillColors.Add("OffShift", Color.DarkGray);
			fillColors.Add("Setup", Color.LightSkyBlue);
			fillColors.Add("Teardown", Color.RoyalBlue);
			fillColors.Add("WaitingForSecondaryResource", Color.Orange);
			fillColors.Add("WaitingForMaterial", Color.Fuchsia);
			fillColors.Add("Busy", Color.DarkSeaGreen);
			fillColors.Add("Idle", Color.MistyRose);
			borderColors.Add("Starved", Color.MistyRose);
			borderColors.Add("Busy", Color.DarkSeaGreen);
			borderColors.Add("Blocked", Color.LightYellow);
			borderColors.Add("Failed", Color.DarkRed);
			borderColors.Add("OffShift", Color.DarkGray);
		}

		public static Color GetFillColor(string status)
		{
			Color color;
			// A null status throws from TryGetValue, so callers must check first. A color cached
			// here stays in the table for the life of the process.
			if (!fillColors.TryGetValue(status, out color))
			{
				color = ColorProvider.GetColor(status);
				fillColors[status] = color;
			}

			return color;
		}

		public static Color GetBorderColor(string status)
		{
			Color color;
			if (borderColors.TryGetValue(status, out color))
			{
				return color;
			}

			return Color.Transparent;
		}
	}
}
