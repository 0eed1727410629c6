namespace GalteZa.Extensions

{
	/// <summary>
	/// Provides contextual information for open rows operations.
	/// </summary>
	public interface IGridDataOpenDataContext
	{
		/// <summary>
		/// Gets the settings to use for the importer.
		/// </summary>
		IGridDataImporterSettings Settings { get; }

		/// <summary>
		/// Gets the table name whose data should be opened.
		/// </summary>
		string TableName { get; }

		/// <summary>
		/// Gets the project file name associated with the open operation.
		/// </summary>
		string ProjectFileName { get; }
	}
}
