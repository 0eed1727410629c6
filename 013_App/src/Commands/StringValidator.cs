/*
 * Predicate on a candidate string, taken by OpenRenameInPlaceEditor.
 */
namespace Commands
{
	internal delegate bool StringValidator(string candidate);
}
