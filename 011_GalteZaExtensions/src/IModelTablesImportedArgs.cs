using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Tables were imported.
	/// </summary>
	public interface IModelTablesImportedArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
		ITable[] Tables { get; }
		TableImportReason ImportReason { get; }
	}
}
