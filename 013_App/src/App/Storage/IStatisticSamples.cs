using System;

namespace App.Storage
{
	/// <summary>
	/// The periods a periodic statistic samples over: how many there are, the one running now and
	/// its start and end times, with notices when a period starts and ends.
	/// </summary>
	internal interface IStatisticSamples
	{
		/// <summary>
		/// The index of the current period, which is also the number of periods started so far.
		/// </summary>
		int GetCurrentIndex();

		int GetPeriodCount();

		double GetPeriodStartTime();

		double GetPeriodEndTime();

		void AddPeriodStartedHandler(EventHandler handler);

		void RemovePeriodStartedHandler(EventHandler handler);

		void AddPeriodEndedHandler(EventHandler handler);

		void RemovePeriodEndedHandler(EventHandler handler);
	}
}
