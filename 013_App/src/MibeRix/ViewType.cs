using System.Reflection;
using System.Threading.Tasks;

namespace MibeRix
{
	/// <summary>
	/// The type of view.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum ViewType
	{
		/// <summary>
		/// Orthographic (Parallel) projection.
		/// </summary>
		Ortho = 0,

		/// <summary>
		/// Orthographic projection, looking straight down onto the XY plane.
		/// </summary>
		TopDown = 1,

		/// <summary>
		/// Perspective projection, similar to what the human eye sees.
		/// </summary>
		Perspective = 2
	}
}
