namespace App.Storage
{
	/// <summary>
	/// One row of a periodic statistic's period pattern: the number of periods, the length of
	/// each, and the gaps before the first, between two and after the last, all in hours.
	/// </summary>
	internal readonly struct SampleRecord
	{
		public SampleRecord(int numberOfPeriods, double periodLength, double offsetBefore, double offsetBetween, double offsetAfter)
		{
			NumberOfPeriods = numberOfPeriods;
			PeriodLength = periodLength;
			OffsetBefore = offsetBefore;
			OffsetBetween = offsetBetween;
			OffsetAfter = offsetAfter;
		}

		public int NumberOfPeriods { get; }

		public double PeriodLength { get; }

		public double OffsetBefore { get; }

		public double OffsetBetween { get; }

		public double OffsetAfter { get; }
	}
}
