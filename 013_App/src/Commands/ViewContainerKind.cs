/*
 * Four int values passed as the kind argument to IViewFactory.CreateViewContainer.
 */
namespace Commands
{
	internal enum ViewContainerKind : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
	}
}
