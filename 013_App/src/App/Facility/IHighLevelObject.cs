namespace App.Facility
{
	/// <summary>
	/// Marks a model definition that auto-complete offers by its reference name among the
	/// definitions of the first kind (FacilityModel's choices for AutoCompleteOptions.Member1).
	/// </summary>
	internal interface IHighLevelObject
	{
	}
}
