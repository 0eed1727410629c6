using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Tables are about to be imported; setting Cancelled stops the import.
	/// </summary>
	public interface IModelTablesImportingArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
		ITable[] Tables { get; }
		TableImportReason ImportReason { get; }
		bool Cancelled { get; set; }
		/// <summary>Shown to the user when Cancelled is set.</summary>
		string CancellationReason { get; set; }
	}
}
