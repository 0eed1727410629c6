using App.Inventory;

namespace App.Storage
{
	/// <summary>
	/// Follows an output statistic over a period: the statistic's value is read when the period
	/// restarts, and the period's total is how far the value has moved since.
	/// </summary>
	internal class TallyCollector
	{
		private readonly OutputStatisticRunSpace owner;

		private double startTime; // Start of the period
		private double startValue = double.NaN; // Statistic's value at the start of the period

		public TallyCollector(OutputStatisticRunSpace owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Forgets the period's starting value until the next restart.
		/// </summary>
		public void Reset()
		{
			this.startValue = double.NaN;
		}

		/// <summary>
		/// Starts the period now from the statistic's current value.
		/// </summary>
		public void Restart()
		{
			this.startTime = this.owner.GetTimeSource().GetCurrentTime();
			this.startValue = this.owner.ComputeValue();
		}

		/// <summary>
		/// The statistic's change since the period started; NaN before the first restart.
		/// </summary>
		public double GetTotal()
		{
			return this.owner.ComputeValue() - this.startValue;
		}

		/// <summary>
		/// The statistic's value when the period started (the start value a periodic record keeps).
		/// </summary>
		public double GetObservationCount()
		{
			return this.startValue;
		}

		/// <summary>
		/// The statistic's value now (the end value a periodic record keeps).
		/// </summary>
		public double GetAverage()
		{
			return this.owner.ComputeValue();
		}

		/// <summary>
		/// The time the period started: the last restart.
		/// </summary>
		public double GetElapsedTime()
		{
			return this.startTime;
		}
	}
}
