namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: a table was imported.
	/// </summary>
	public delegate void ModelTableImportedDelegate(IModelTableImportedArgs args);
}
