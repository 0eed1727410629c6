using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A plan is about to run; setting Cancelled stops it.
	/// </summary>
	public interface IModelPlanRunStartingArgs
	{
		IDravoTra Project { get; }
		IModel Model { get; }
		bool Cancelled { get; set; }
		/// <summary>Shown to the user when Cancelled is set.</summary>
		string CancellationReason { get; set; }
	}
}
