/*
 * Three-valued int enumeration where None, zero, is what unset fields hold.
 */
namespace App.Model2
{
	internal enum HandleKind : int
	{
		None = 0,
		Option1 = 1,
		Option2 = 2,
	}
}
