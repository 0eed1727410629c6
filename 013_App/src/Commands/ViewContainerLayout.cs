/*
 * Five int values that give the parent location to CreateViewContainer.
 */
namespace Commands
{
	internal enum ViewContainerLayout : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
	}
}
