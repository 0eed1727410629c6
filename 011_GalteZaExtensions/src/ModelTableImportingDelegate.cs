namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: a table is about to be imported; setting Cancelled stops its import.
	/// </summary>
	public delegate void ModelTableImportingDelegate(IModelTableImportingArgs args);
}
