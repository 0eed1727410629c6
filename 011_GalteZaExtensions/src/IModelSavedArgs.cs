using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The model was saved.
	/// </summary>
	public interface IModelSavedArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
		string ProjectFileName { get; }
	}
}
