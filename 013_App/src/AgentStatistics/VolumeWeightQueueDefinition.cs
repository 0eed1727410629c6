using App.Containers;
using App.Elements;
using App.Facility;
using App.Model;
using App.FunctionBases;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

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

		public override StateValueProperty CreateInstance(StateValueList context)
		{
			return new VolumeWeightQueueInstance(this, context);
		}
	}

	/// <summary>
	/// Creates one VolumeWeightRunSpace per element run space for its definition.
	/// </summary>
	class VolumeWeightQueueInstance : QueueInstance<TravelingEntity>
	{
		public VolumeWeightQueueInstance(QueueDefinition<TravelingEntity> definition, StateValueList context) : base(definition, context)
		{
		}

		public override StateRunSpace CreateStateRunSpace(ElementRunSpace runSpace)
		{
			return new VolumeWeightRunSpace(this, runSpace);
		}
	}

	/// <summary>
	/// The run-time queue of the entities an object holds, as a station's entry queue, a
	/// container's contents and a link's traffic read it.
	/// </summary>
	class VolumeWeightRunSpace : QueueState<TravelingEntity>
	{
		public VolumeWeightRunSpace(QueueInstance<TravelingEntity> instance, ElementRunSpace runSpace) : base(instance, runSpace)
		{
		}

		/// <summary>The total volume of the entities in the queue (a container's content level).</summary>
		public double GetAverageVolume()
		{
			double total = 0.0;
			for (QueueItem<TravelingEntity> item = GetItemList().First(); item != null; item = item.g())
				total += item.E().GetRunSpaceOwner().GetLevel();
			return total;
		}

		/// <summary>The total weight of the entities in the queue.</summary>
		public double GetAverageWeight()
		{
			double total = 0.0;
			for (QueueItem<TravelingEntity> item = GetItemList().First(); item != null; item = item.g())
				total += item.E().GetStartingCost().GetLevel();
			return total;
		}

		/// <summary>The rate at which the total volume of the queue's entities changes (negative while it drains).</summary>
		public double GetMaxVolume()
		{
			double rate = 0.0;
			for (QueueItem<TravelingEntity> item = GetItemList().First(); item != null; item = item.g())
				rate += item.E().GetRunSpaceOwner().GetRate();
			return rate;
		}

		/// <summary>The rate at which the total weight of the queue's entities changes (negative while it drains).</summary>
		public double GetMaxWeight()
		{
			double rate = 0.0;
			for (QueueItem<TravelingEntity> item = GetItemList().First(); item != null; item = item.g())
				rate += item.E().GetStartingCost().GetRate();
			return rate;
		}

		/// <summary>The content level the queue holds: the total volume of its entities.</summary>
		public double GetTotalMaxContent() => GetAverageVolume();

		/// <summary>The time until the total volume, changing at its rate, crosses the value in the given direction; infinity when it never does.</summary>
		public double GetVolumeTimeUntilCross(double value, CrossDirection direction) => TimeUntilCross(GetAverageVolume(), GetMaxVolume(), value, direction);

		/// <summary>The time until the total weight, changing at its rate, crosses the value in the given direction; infinity when it never does.</summary>
		public double GetWeightTimeUntilCross(double value, CrossDirection direction) => TimeUntilCross(GetAverageWeight(), GetMaxWeight(), value, direction);

		private static double TimeUntilCross(double level, double rate, double value, CrossDirection direction)
		{
			if (direction == CrossDirection.Negative ? level >= value && rate < 0.0 : level <= value && rate > 0.0)
				return (value - level) / rate;
			return double.PositiveInfinity;
		}

		/// <summary>The average number of entities in the queue (AverageNumberWaiting).</summary>
		public double AverageLength() => AverageNumberWaiting;

		/// <summary>The largest number of entities the queue has held (MaximumNumberWaiting).</summary>
		public double MaximumLength() => MaximumNumberWaiting;
	}
}
