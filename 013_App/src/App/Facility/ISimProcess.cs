namespace App.Facility
{
	/// <summary>
	/// Marks a model definition that auto-complete offers by its reference name among the
	/// definitions of the second kind (FacilityModel's choices for AutoCompleteOptions.Member2).
	/// </summary>
	internal interface ISimProcess
	{
	}
}
