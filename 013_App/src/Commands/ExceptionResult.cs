/*
 * Three-valued int enumeration; IWorkbenchServices.NotifyException returns one of these values.
 */
namespace Commands
{
	internal enum ExceptionResult : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
	}
}
