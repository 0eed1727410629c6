namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: a plan is about to run; setting Cancelled stops it.
	/// </summary>
	public delegate void ModelPlanRunStartingDelegate(IModelPlanRunStartingArgs args);
}
