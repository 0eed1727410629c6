/*
 * Sets a license base directory and whether IO exceptions are thrown.
 */
namespace Engine
{
	interface ILicenseSettings
	{
		void SetLicenseBaseDirectory(string directory);
		void SetThrowIOExceptions(bool throwIOExceptions);
	}
}
