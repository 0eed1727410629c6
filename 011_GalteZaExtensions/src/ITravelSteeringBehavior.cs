using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Steers an entity's free-space travel.
	/// </summary>
	public interface ITravelSteeringBehavior
	{
		/// <summary>Sets the movement the entity travels with, through the context.</summary>
		void Steer(ITravelSteeringBehaviorContext context);
		void OnTravelCancelling(IExecutionContext context);
		void OnTravelSuspended();
		void OnTravelResumed();
	}
}
