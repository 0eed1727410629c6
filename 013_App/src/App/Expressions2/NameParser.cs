namespace App.Expressions2
{
	/// <summary>
	/// Normalises a name as the expression parser reads it: the whitespace around it is dropped,
	/// so "  Red " and "Red" name the same item.
	/// </summary>
	internal static class NameParser
	{
		public static string A(string name)
		{
			return name?.Trim();
		}

		/// <summary>
		/// The name a list item is shown and matched by, read from its cell text.
		/// </summary>
		public static string GetDisplayName(string name)
		{
			return A(name);
		}
	}
}
