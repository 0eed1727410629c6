using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The traveling entity a steering behavior moves; the movement is set here until the behavior says it is finished.
	/// </summary>
	public interface ITravelSteeringBehaviorContext : IExecutionContext
	{
		IEntityRuntimeData EntityData { get; }
		void SetPreferredMovement(TravelSteeringMovement movement);
		void MovementFinished();
	}
}
