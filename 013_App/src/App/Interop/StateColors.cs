/*
 * Maps state names to display colours for the timeline. Both tables are filled once in the static
 * constructor. StateColor falls back to parsing the state text and caches the result, while
 * LightStateColor knows only five states and returns Transparent for any other.
 */
using System.Drawing;
using System.Collections.Generic;

namespace App.Interop
{
	static class StateColors
	{
		public const string StateStarved = "Starved";
		public const string StateBusy = "Busy";
		public const string StateBlocked = "Blocked";
		public const string StateFailed = "Failed";
		public const string StateOffShift = "OffShift";

		/// <summary>
		/// Grows at runtime as StateColor caches parsed colours for unknown names; keys use the
		/// default case-sensitive string comparer.
		/// </summary>
		private static Dictionary<string, Color> stateColors = new Dictionary<string, Color>();

		private static Dictionary<string, Color> lightStateColors = new Dictionary<string, Color>();

		static StateColors()
		{
			stateColors.Add(StateStarved, Color.MistyRose);
			stateColors.Add("Processing", Color.SeaGreen);
			stateColors.Add(StateBlocked, Color.Yellow);
			stateColors.Add(StateFailed, Color.Red);
			stateColors.Add(StateOffShift, Color.DarkGray);
			stateColors.Add("Setup", Color.LightSkyBlue);
			stateColors.Add("Teardown", Color.RoyalBlue);
			stateColors.Add("WaitingForSecondaryResource", Color.Orange);
			stateColors.Add("WaitingForMaterial", Color.Fuchsia);
			stateColors.Add(StateBusy, Color.DarkSeaGreen);
			stateColors.Add("Idle", Color.MistyRose);

			lightStateColors.Add(StateStarved, Color.MistyRose);
			lightStateColors.Add(StateBusy, Color.DarkSeaGreen);
			lightStateColors.Add(StateBlocked, Color.LightYellow);
			lightStateColors.Add(StateFailed, Color.DarkRed);
			lightStateColors.Add(StateOffShift, Color.DarkGray);
		}

		public static Color StateColor(string state)
		{
			// A null state makes the dictionary lookup throw before any parsing happens.
			if (!stateColors.TryGetValue(state, out var color))
			{
				color = global::Resources.ColorParser.FromText(state);
				// Because of the cache, each unknown name is parsed once and later calls return
				// the stored colour.
				stateColors[state] = color;
			}
			return color;
		}

		public static Color LightStateColor(string text)
		{
			if (lightStateColors.TryGetValue(text, out var color))
			{
				return color;
			}

			return Color.Transparent;
		}
	}
}
