using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The model was published.
	/// </summary>
	public interface IModelPublishedArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
	}
}
