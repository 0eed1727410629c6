using System.Reflection;

namespace Dorvetec.Subdermal
{
	/// <summary>
	/// How the 3D views draw: on the graphics device, or in software. Stored in the settings by name.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum GraphicsType
	{
		DirectX = 0,

		SoftwareDirectX
	}
}
