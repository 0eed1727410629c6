/*
 * Callback that receives the index of the list item that was selected.
 */
namespace Commands
{
	internal interface IListSelectionListener
	{
		void NotifyListItemSelected(int i);
	}
}
