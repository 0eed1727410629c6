/*
 * Two-valued int enumeration; IPlacementValidator.Specialization reports one of these values.
 */
namespace App.Model2
{
	internal enum ConstructionSpecialization : int
	{
		Option0 = 0,
		Option1 = 1,
	}
}
