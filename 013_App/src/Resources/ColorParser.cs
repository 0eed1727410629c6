using System.Drawing;

namespace Resources
{
	/// <summary>
	/// Gives a text (a task, state, owner or resource name) its own colour: the same text always
	/// gets the same colour, and different texts mostly get different ones. The colours are kept
	/// light enough for black text on them.
	/// </summary>
	internal static class ColorParser
	{
		public static Color FromText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return Color.Empty;
			// FNV-1a over the characters, so the colour does not depend on the runtime's string hash.
			uint hash = 2166136261;
			foreach (char c in text)
			{
				hash ^= c;
				hash *= 16777619;
			}
			return Color.FromArgb(100 + (int)(hash & 0x7F), 100 + (int)((hash >> 8) & 0x7F), 100 + (int)((hash >> 16) & 0x7F));
		}
	}
}
