/*
 * Action pair: Do applies a change and Undo reverses it.
 */
namespace Commands 
{
	internal interface IUndoableAction
	{
		void Do();
		void Undo();
	}
}
