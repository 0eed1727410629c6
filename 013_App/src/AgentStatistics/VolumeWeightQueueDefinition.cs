using App.Containers;
using App.Facility;
using Dorvetec.Containers;

namespace AgentStatistics
{
	/// <summary>
	/// The queue state of the entities an object holds (a station's or a link's contents, an
	/// entity's batch members), saved as an entity queue state; the kind of queue is told by its
	/// QueueStateType.
	/// </summary>
	class VolumeWeightQueueDefinition : QueueDefinition<TravelingEntity>
	{
		public VolumeWeightQueueDefinition(string name, QueueStateType queueStateType) : base(name, queueStateType)
		{
		}
	}
}
