/*
 * Five-valued int enumeration, Option0 to Option4, that defaults to Option0.
 */
namespace App.ModelHelper
{
	internal enum ObjectKind : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
	}
}
