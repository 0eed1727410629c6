using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Style to use when drawing lines.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum LineStyle
	{
		/// <summary>
		/// Draw lines as a solid line.
		/// </summary>
		Solid,

		/// <summary>
		/// Draw lines as a dotted line. 
		/// </summary>
		Dot,

		/// <summary>
		/// Draw lines as a dashed line.
		/// </summary>
		Dash
	}
}
