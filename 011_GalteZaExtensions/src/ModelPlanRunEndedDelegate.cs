namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: a plan run ended.
	/// </summary>
	public delegate void ModelPlanRunEndedDelegate(IModelPlanRunEndedArgs args);
}
