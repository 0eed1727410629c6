namespace AutoCompleteUi
{
	/// <summary>
	/// Holds window geometry in static fields, so every caller in the process shares one copy, and
	/// each getter returns the last value set, unchecked.
	/// </summary>
	internal static class WindowLayout 
	{
		private static System.Drawing.Size windowSize;
		/// <summary>
		/// Stored apart from windowSize; until set, each size reads as 0 by 0 and location as 0,0.
		/// </summary>
		private static System.Drawing.Size restoredSize;
		private static System.Drawing.Point location;
		/// <summary>
		/// Starts false and is not linked to the size fields by any code here.
		/// </summary>
		private static bool maximized;

		public static System.Drawing.Size GetWindowSize()
		{
			return windowSize;
		}

		public static void SetWindowSize(System.Drawing.Size value)
		{
			windowSize = value;
		}

		public static System.Drawing.Size GetRestoredSize()
		{
			return restoredSize;
		}

		public static void SetRestoredSize(System.Drawing.Size value)
		{
			restoredSize = value;
		}

		public static System.Drawing.Point GetLocation()
		{
			return location;
		}

		public static void SetLocation(System.Drawing.Point value)
		{
			location = value;
		}

		public static bool GetMaximized()
		{
			return maximized;
		}

		public static void SetMaximized(bool value)
		{
			maximized = value;
		}
	}
}
