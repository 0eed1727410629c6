/*
 * Holds a level that changes over time as a linear segment of level and rate. Every read and write
 * uses the current time from the run space's time source, so the level moves between writes
 * without being updated in storage. Level writes notify subscribers with index -1, and rate writes
 * notify with index 0. The Silently variants, InitializeState, RebaseState and ChangeBounds change
 * the segment without notifying. Snapshots, crossing times, continuity and rate queries use the
 * same two indices.
 */
using App.Model;
using App.Elements;
using App.Expressions2;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using App.Expressions3;

namespace App.Support
{
	internal class AccumulatedValue : ParameterElementBase<LinearAccumulator, LinearAccumulatorComparer>
	{
		public AccumulatedValue(StateValueProperty A_0, ElementRunSpace A_1) : base(A_0, A_1)
		{
		}

		/// <summary>
		/// The level-and-rate segment this state holds.
		/// </summary>
		private ref LinearAccumulator Accumulator => ref Value;

		protected override bool InitializeParameters
		{
			get
			{
				return false;
			}
		}

		public double GetLevel()
		{
			return this.Accumulator.LevelAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public void SetLevel(double A_0)
		{
			// The -1 in the notification is the same index that GetStateSnapshot and
			// GetTimeUntilCross use for the level.
			this.Accumulator.ResetAt(A_0, RunSpace.GetTimeSource().GetCurrentTime());
			this.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		public double GetRate()
		{
			return this.Accumulator.GetRate();
		}

		public void SetRate(double A_0)
		{
			// An unchanged rate is skipped, so subscribers hear nothing. A NaN rate never compares
			// equal, so it is always applied.
			if (A_0 != this.Accumulator.GetRate())
			{
				this.Accumulator.ChangeRate(A_0, RunSpace.GetTimeSource().GetCurrentTime());
				this.NotifySubscribers(StateRunSpace.ChangeKind.None, 0);
			}
		}

		public double GetTarget()
		{
			return this.Accumulator.GetLastLevel();
		}

		public double GetCeiling()
		{
			return this.Accumulator.GetPreviousRate();
		}

		public double GetFloor()
		{
			return this.Accumulator.GetTime();
		}

		public double GetInitialLevel()
		{
			return this.Accumulator.GetLevel();
		}

		public double GetCurrentRate()
		{
			// Asks the segment for its change at the current time, unlike GetRate, which returns
			// the stored rate without a time.
			return this.Accumulator.GetLevelChangeAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public override double GetTimeUntilCross(int A_0, double A_1, CrossDirection A_2)
		{
			// Only index -1, the level, can cross a threshold; every other index returns -1.0
			// instead of a time.
			if (A_0 == -1)
			{
				return this.Accumulator.TimeToCross(A_1, A_2, RunSpace.GetTimeSource().GetCurrentTime());
			}
			return -1.0;
		}

		public void ResetSegment(double A_0, double A_1)
		{
			// Builds a new segment from the two given values and the current time. The level
			// evaluated now and the present rate go in the last two positions. The change is then
			// announced as a level change.
			this.Accumulator = new LinearAccumulator(A_0, A_1, RunSpace.GetTimeSource().GetCurrentTime(), this.Accumulator.LevelAt(RunSpace.GetTimeSource().GetCurrentTime()), this.Accumulator.GetRate());
			this.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		public void SetRateSilently(double A_0)
		{
			if (A_0 != this.Accumulator.GetRate())
			{
				this.Accumulator.ChangeRate(A_0, RunSpace.GetTimeSource().GetCurrentTime());
			}
		}

		public void SetLevelSilently(double A_0)
		{
			double num = RunSpace.GetTimeSource().GetCurrentTime();
			// Evaluating the level once keeps the comparison and the reset at the same instant.
			if (A_0 != this.Accumulator.LevelAt(num))
			{
				this.Accumulator.ResetAt(A_0, num);
			}
		}

		public void InitializeState(double A_0, double A_1)
		{
			// The two values fill both the leading pair and the trailing level and rate, so
			// nothing from the old segment is kept.
			this.Accumulator = new LinearAccumulator(A_0, A_1, RunSpace.GetTimeSource().GetCurrentTime(), A_0, A_1);
		}

		public void RebaseState()
		{
			// Keeps the stored level, rate and time in the first three positions and replaces only
			// the fourth with the level evaluated now.
			this.Accumulator = new LinearAccumulator(this.Accumulator.GetLevel(), this.Accumulator.GetRate(), this.Accumulator.GetTime(), this.Accumulator.LevelAt(RunSpace.GetTimeSource().GetCurrentTime()), this.Accumulator.GetRate());
		}

		public void ChangeBounds(double A_0, double A_1)
		{
			// Same rebuild as ResetSegment, but subscribers are not notified.
			this.Accumulator = new LinearAccumulator(A_0, A_1, RunSpace.GetTimeSource().GetCurrentTime(), this.Accumulator.LevelAt(RunSpace.GetTimeSource().GetCurrentTime()), this.Accumulator.GetRate());
		}

		internal override BoxSpec GetStateSnapshot(int A_0)
		{
			// Index 0 gives the rate twice with zeros after it. Index -1 gives the current level,
			// the last level and the rate. Other indices fall through to the base class.
			if (A_0 != -1)
			{
				if (A_0 == 0)
				{
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.Accumulator.GetRate(), this.Accumulator.GetRate(), 0.0, 0.0, false);
				}
			}
			else
			{
				double num = RunSpace.GetTimeSource().GetCurrentTime();
				return new BoxSpec(num, this.Accumulator.LevelAt(num), this.Accumulator.GetLastLevel(), this.Accumulator.GetRate(), 0.0, false);
			}
			return base.GetStateSnapshot(A_0);
		}

		public override object TableValue(IUnitContext A_0)
		{
			return this.Accumulator.LevelAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public override void SetTableValue(object A_0, IUnitContext A_1)
		{
			// Unboxing requires a boxed double; any other type throws InvalidCastException. Unlike
			// SetLevel, this does not notify.
			this.Accumulator.ResetAt((double)A_0, RunSpace.GetTimeSource().GetCurrentTime());
		}

		public override bool IsContinuous(int A_0)
		{
			return A_0 == -1;
		}

		public override bool IsRateParameter(int A_0, int A_1)
		{
			return A_0 == -1 && A_1 == 0;
		}

		public override double GetRateValue(int A_0)
		{
			if (A_0 == -1)
			{
				return this.GetRate();
			}
			return base.GetRateValue(A_0);
		}

		/// <summary>
		/// The aliases below forward reads to GetLevel or GetRate and writes to SetLevel or
		/// InitializeState.
		/// </summary>
		public double GetTotal() => this.GetLevel();

		public double Total() => this.GetLevel();

		public double GetValue() => this.GetLevel();

		public double GetNumericValue() => this.GetLevel();

		public double GetQuantity() => this.GetLevel();

		public double GetSize() => this.GetLevel();

		public void SetTotal(double A_0) => this.SetLevel(A_0);

		public double Rate() => this.GetRate();

		public double GetHourlyRate() => this.GetRate();

		public void Set(double A_0, double A_1) => this.InitializeState(A_0, A_1);

		public void SetQuantities(double A_0, double A_1) => this.InitializeState(A_0, A_1);

		internal override void ResetState()
		{
			// Evaluates the element state for the parent run space and applies it through
			// SetLevel, so subscribers are notified.
			this.SetLevel(this.GetElementState().EvaluateFor(RunSpace.Parent));
		}
	}
}
