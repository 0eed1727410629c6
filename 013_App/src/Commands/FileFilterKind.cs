/*
 * Eleven int values, Option0 to Option10, that IWorkbenchServices takes as a folder argument.
 */
namespace Commands
{
	internal enum FileFilterKind : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
		Option5 = 5,
		Option6 = 6,
		Option7 = 7,
		Option8 = 8,
		Option9 = 9,
		Option10 = 10,
	}
}
