using System;
using App.Facility;
using App.FunctionBases;
using App.Properties;

namespace App.Collections
{
	/// <summary>
	/// Event data for an entity departing from a station.
	/// </summary>
	internal class DepartureEventArgs : EventArgs
	{
		private readonly Entity2 entity;
		private readonly IQueueItem station;

		/// <summary>
		/// Initializes a new instance of the <see cref="DepartureEventArgs"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="station">The station.</param>
		public DepartureEventArgs(Entity2 entity, IQueueItem station)
		{
			this.entity = entity;
			this.station = station;
		}

		/// <summary>
		/// Gets the entity.
		/// </summary>
		/// <value>The entity.</value>
		public Entity2 Entity()
		{
			return entity;
		}

		/// <summary>
		/// Gets the station.
		/// </summary>
		/// <value>The station.</value>
		public IQueueItem Station()
		{
			return station;
		}
	}

	/// <summary>
	/// Statistics of a single queue.
	/// Including queue content count and expected waiting time statistics, statistics on the cost of items that have been processed.
	/// </summary>
	internal class QueueStatistics<T0> where T0 : class
	{
		private readonly QueueState<T0> queueState;

		private double lastChangeTime; // Start of the observation period
		private double minimumLength; // Lowest queue size
		private double maximumLength; // Highest queue size

		private double minimumDuration; // Shortest wait time
		private double maximumDuration; // Longest wait time

		private double minimumCost; // Lowest cost
		private double maximumCost; // Highest cost

		private double departureCount; // Number of entities that left the queue
		private double lengthArea; // Time-weighted sum of the queue size
		private double lastUpdateTime; // Last time queue content count was updated

		private double totalDuration;
		private double totalCost;

		public QueueStatistics(QueueState<T0> queueState)
		{
			this.queueState = queueState;
		}

		internal void Reset()
		{
			this.departureCount = 0.0;
			// Minimum and maximum length start at the current content, not zero, because items may
			// already be waiting.
			this.SetMinimumLength((double)this.queueState.GetItemList().Count());
			this.SetMaximumLength((double)this.queueState.GetItemList().Count());
			this.lengthArea = 0.0;
			this.lastUpdateTime = this.CurrentTime();
			// Wait and cost extremes start as NaN until the first departure sets them.
			this.SetMinimumDuration(double.NaN);
			this.SetMaximumDuration(double.NaN);
			this.totalDuration = 0.0;
			this.SetMinimumCost(double.NaN);
			this.SetMaximumCost(double.NaN);
			this.totalCost = 0.0;
			this.SetLastChangeTime(this.CurrentTime());
		}

		/// <summary>
		/// Start of the observation period.
		/// </summary>
		public double LastChangeTime()
		{
			return this.lastChangeTime;
		}

		private void SetLastChangeTime(double aDouble)
		{
			this.lastChangeTime = aDouble;
		}

		/// <summary>
		/// Lowest queue size.
		/// </summary>
		public double MinimumLength()
		{
			return this.minimumLength;
		}

		private void SetMinimumLength(double aDouble)
		{
			this.minimumLength = aDouble;
		}

		/// <summary>
		/// Stores the highest number of entities that were waiting in this queue.
		/// </summary>
		public double MaximumLength()
		{
			return this.maximumLength;
		}

		private void SetMaximumLength(double aDouble)
		{
			this.maximumLength = aDouble;
		}

		/// <summary>
		/// Get the time-weighted average number of entities in queue.
		/// </summary>
		public double AverageLength()
		{
			var num = this.CurrentTime() - this.LastChangeTime();
			// When no time has elapsed, the current count stands in for the average and avoids
			// dividing by zero.
			if (num <= 0.0)
				return this.queueState.GetItemList().Count();
			var num2 = this.CurrentTime() - this.lastUpdateTime;
			// Adds the area of the still-open interval. With area 6, 2 items for 3 more time units
			// and a period of 6, the result is (6+6)/6 = 2.
			return (this.lengthArea + this.queueState.GetItemList().Count() * num2) / num;
		}

		/// <summary>
		/// Shortest observed wait time for this queue.
		/// </summary>
		public double MinimumDuration()
		{
			return this.minimumDuration;
		}

		/// <summary>
		/// Set shortest observed wait time for this queue.
		/// </summary>
		private void SetMinimumDuration(double aDouble)
		{
			this.minimumDuration = aDouble;
		}

		/// <summary>
		/// Longest observed wait time for this queue.
		/// </summary>
		public double MaximumDuration()
		{
			return this.maximumDuration;
		}

		/// <summary>
		/// Set longest observed wait time for this queue.
		/// </summary>
		private void SetMaximumDuration(double aDouble)
		{
			this.maximumDuration = aDouble;
		}

		/// <summary>
		/// Identifies the average time an entity waited in this queue before being removed.
		/// </summary>
		public double AverageDuration()
		{
			if (this.departureCount > 0.0)
				return this.totalDuration / this.departureCount;
			return double.NaN;
		}

		/// <summary>
		/// Lowest "cost value" of an entity that waited in this queue.
		/// </summary>
		public double MinimumCost()
		{
			return this.minimumCost;
		}

		/// <summary>
		/// Lowest "cost value" of an entity that waited in this queue.
		/// </summary>
		private void SetMinimumCost(double aDouble)
		{
			this.minimumCost = aDouble;
		}

		/// <summary>
		/// Highest "cost value" of an entity that waited in this queue.
		/// </summary>
		public double MaximumCost()
		{
			return this.maximumCost;
		}

		/// <summary>
		/// Highest "cost value" of an entity that waited in this queue.
		/// </summary>
		private void SetMaximumCost(double aDouble)
		{
			this.maximumCost = aDouble;
		}

		/// <summary>
		/// Get the average cost of the entity waiting in queue.
		/// </summary>
		public double AverageCost()
		{
			if (this.departureCount > 0.0)
				return this.totalCost / this.departureCount;
			return double.NaN;
		}

		/// <summary>
		/// Update queue size statistics when an entity is inserted into the queue.
		/// </summary>
		/// <param name="element">Entity inserted.</param>
		internal void RecordRemoval(QueueItem<T0> element)
		{
			// Called after the item has been added, so the length before the change is Count() - 1
			// for the interval just ended.
			this.lengthArea += (this.queueState.GetItemList().Count() - 1) * (this.CurrentTime() - this.lastUpdateTime);
			this.lastUpdateTime = this.CurrentTime();
			if (this.queueState.GetItemList().Count() > this.MaximumLength())
				this.SetMaximumLength((double)this.queueState.GetItemList().Count());
		}

		/// <summary>
		/// Update queue size, wait and cost statistics when an entity is removed from the queue.
		/// </summary>
		/// <param name="element">Entity removed.</param>
		internal void RecordDeparture(QueueItem<T0> element)
		{
			this.departureCount += 1.0;
			// Called after the item has been removed, so the length before the change is Count() +
			// 1.
			this.lengthArea += (this.queueState.GetItemList().Count() + 1) * (this.CurrentTime() - this.lastUpdateTime);
			this.lastUpdateTime = this.CurrentTime();
			if (this.queueState.GetItemList().Count() < this.MinimumLength())
				this.SetMinimumLength((double)this.queueState.GetItemList().Count());
			// Wait is the current time minus e(), the rank value set at insertion.
			var num = this.CurrentTime() - element.GetEntryTime();
			this.totalDuration += num;
			var num2 = element.CostValue;
			this.totalCost += num2;
			// The first departure sets every extreme directly, replacing the NaN left by Reset.
			if (this.departureCount == 1.0)
			{
				this.SetMinimumDuration(num);
				this.SetMaximumDuration(num);
				this.SetMinimumCost(num2);
				this.SetMaximumCost(num2);
				return;
			}
			if (this.MaximumDuration() < num)
				this.SetMaximumDuration(num);
			if (this.MinimumDuration() > num)
				this.SetMinimumDuration(num);
			if (this.MaximumCost() < num2)
				this.SetMaximumCost(num2);
			if (this.MinimumCost() > num2)
				this.SetMinimumCost(num2);
		}

		/// <summary>
		/// Update statistics when an entity passes through the queue without waiting.
		/// </summary>
		internal void RecordArrival()
		{
			// Counts a departure of zero wait and zero cost, and lengthens the queue for an
			// instant, so the maximum may rise by one.
			this.departureCount += 1.0;
			this.lengthArea += this.queueState.GetItemList().Count() * (this.CurrentTime() - this.lastUpdateTime);
			this.lastUpdateTime = this.CurrentTime();
			if (this.queueState.GetItemList().Count() + 1 > this.MaximumLength())
				this.SetMaximumLength((double)(this.queueState.GetItemList().Count() + 1));
			if (this.departureCount == 1.0)
			{
				this.SetMinimumDuration(0.0);
				this.SetMaximumDuration(0.0);
				this.SetMinimumCost(0.0);
				this.SetMaximumCost(0.0);
				return;
			}
			// Later zero-wait passes can only lower the minimums; the maximums are not touched.
			if (this.MinimumDuration() > 0.0)
				this.SetMinimumDuration(0.0);
			if (this.MinimumCost() > 0.0)
				this.SetMinimumCost(0.0);
		}

		private double CurrentTime()
		{
			return this.queueState.GetRunSpace().GetTimeSource().d();
		}
	}
}
