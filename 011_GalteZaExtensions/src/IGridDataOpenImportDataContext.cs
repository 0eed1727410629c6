using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// What an importer needs to open the data of one table.
	/// </summary>
	public interface IGridDataOpenImportDataContext
	{
		IGridDataOverallSettings Settings { get; }
		string TableName { get; }
		TableImportReason Reason { get; }
		string ProjectFileName { get; }
		/// <summary>A cache kept while the project is open.</summary>
		IAddInDataCache Cache { get; }
		/// <summary>A cache kept for this import session.</summary>
		IAddInDataCache SessionCache { get; }
		IFileServices FileServices { get; }
		IRunSetup RunSetup { get; }
		/// <summary>The records of a table of the model; null when no table has the name. Only importers marked with RequiresGetLocalTableRecords may call it.</summary>
		IGridDataOpenImportLocalRecordsContext GetLocalTableRecords(string tableName);
	}
}
