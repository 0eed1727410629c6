namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: the model was published.
	/// </summary>
	public delegate void ModelPublishedDelegate(IModelPublishedArgs args);
}
