/*
 * Delegate that turns an int into a label string; PromptForInteger takes one.
 */
namespace Commands
{
	internal delegate string IntegerLabelFormatter(int v);
}
