using System.Reflection;

namespace Dorvetec.Subdermal
{
	/// <summary>
	/// Use of a graphics hardware feature (texture compression, vertical sync, anti-aliasing,
	/// hardware skinning). Stored in the settings by name.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum GraphicOption
	{
		/// <summary>
		/// The feature is used when the device supports it.
		/// </summary>
		Auto = 0,

		/// <summary>
		/// The feature is always used.
		/// </summary>
		Enable,

		/// <summary>
		/// The feature is never used.
		/// </summary>
		Disable
	}
}
