using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A table was imported.
	/// </summary>
	public interface IModelTableImportedArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
		ITable Table { get; }
		TableImportReason ImportReason { get; }
	}
}
