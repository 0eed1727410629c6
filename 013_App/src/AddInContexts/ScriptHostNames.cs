/*
 * Keeps two shared name strings in one place; const values are copied into calling code when it
 * compiles, so changing one means rebuilding that code.
 */
namespace AddInContexts
{
	static class ScriptHostNames
	{
		public const string PipInstallerName = "DorvetecPipInstaller3";

		public const string ScriptHostName = "IxriZo4";
	}
}
