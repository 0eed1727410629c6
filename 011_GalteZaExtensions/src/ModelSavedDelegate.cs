namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: the model was saved.
	/// </summary>
	public delegate void ModelSavedDelegate(IModelSavedArgs args);
}
