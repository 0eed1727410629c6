using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A table is about to be imported; setting Cancelled stops its import.
	/// </summary>
	public interface IModelTableImportingArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
		ITable Table { get; }
		TableImportReason ImportReason { get; }
		bool Cancelled { get; set; }
		/// <summary>Shown to the user when Cancelled is set.</summary>
		string CancellationReason { get; set; }
	}
}
