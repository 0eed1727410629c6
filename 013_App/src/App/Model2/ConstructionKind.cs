/*
 * Declares a one-member int enumeration whose only value, Option0, is also its default.
 */
namespace App.Model2
{
	internal enum ConstructionKind : int
	{
		Option0 = 0,
	}
}
