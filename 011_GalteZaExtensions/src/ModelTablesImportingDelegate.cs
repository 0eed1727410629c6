namespace GalteZa.Extensions
{
	/// <summary>
	/// Handles the event of a model helper context: tables are about to be imported; setting Cancelled stops the import.
	/// </summary>
	public delegate void ModelTablesImportingDelegate(IModelTablesImportingArgs args);
}
