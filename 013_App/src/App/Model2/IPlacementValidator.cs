using Displays;

namespace App.Model2
{
	/// <summary>
	/// Decides which containers may be dropped into a collection.
	/// </summary>
	internal interface IPlacementValidator
	{
		ConstructionSpecialization Specialization { get; }

		// Indicates whether the object may be dropped into the collection.
		bool IsValidObject(IDisplayContainer obj);
	}
}
