/*
 * Delegate mapping one string to another, taken by the string prompts as their validator.
 */
namespace Commands
{
	internal delegate string StringTransform(string value);
}
