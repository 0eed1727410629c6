using System;
using App.Properties;

namespace App.Collections
{
	/// <summary>
	/// Event data for an entity arriving at a station.
	/// </summary>
	internal class ArrivalEventArgs : EventArgs
	{
		/// <summary>
		/// Both fields are fixed at construction; the event data never changes afterwards.
		/// </summary>
		private readonly Entity2 entity;
		private readonly IQueueItem station;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArrivalEventArgs"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="station">The station.</param>
		public ArrivalEventArgs(Entity2 entity, IQueueItem station)
		{
			// Neither argument is checked, so either may be null.
			this.entity = entity;
			this.station = station;
		}

		/// <summary>
		/// Gets the entity.
		/// </summary>
		/// <value>The entity.</value>
		public Entity2 Entity()
		{
			return this.entity;
		}

		/// <summary>
		/// Gets the station.
		/// </summary>
		/// <value>The station.</value>
		public IQueueItem Station()
		{
			return this.station;
		}
	}
}
