/*
 * Three int values returned by IWorkbenchServices.AskYesNoCancelQuestion.
 */
namespace Commands
{
	internal enum YesNoCancelAnswer : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
	}
}
