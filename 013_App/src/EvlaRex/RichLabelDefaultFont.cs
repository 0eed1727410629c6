using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Determines the default font that should be used for Dorvetec RichLabels.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum RichLabelDefaultFont
	{
		/// <summary>
		/// Proportional font like Verdana.
		/// </summary>
		Proportional,

		/// <summary>
		/// Monospaced font like Courier New.
		/// </summary>
		Monospaced
	}
}
