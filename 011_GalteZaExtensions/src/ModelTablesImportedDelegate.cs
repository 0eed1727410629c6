namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: tables were imported.
	/// </summary>
	public delegate void ModelTablesImportedDelegate(IModelTablesImportedArgs args);
}
