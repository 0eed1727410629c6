/*
 * Pairs file extensions with a description; GetOpenFileName accepts a list of these entries.
 */
namespace Commands
{
	internal struct FileFilterEntry
	{
		public string[] Extensions;
		public string Description;
	}
}
