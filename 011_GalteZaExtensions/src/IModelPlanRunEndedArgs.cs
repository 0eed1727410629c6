using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A plan run ended.
	/// </summary>
	public interface IModelPlanRunEndedArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
	}
}
