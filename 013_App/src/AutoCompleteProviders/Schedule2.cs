using System;
using System.Collections.Generic;
using AgentStatistics;
using App.Experimentation;
using App.Facility;
using App.Tables;
using Parsing;

namespace AutoCompleteProviders
{
	/// <summary>
	/// The run-time form of a work schedule that expressions pass around. Two values name the
	/// same schedule when their Target is the same work schedule.
	/// </summary>
	/// <remarks>
	/// Times are run times in hours from the run's start. A work period exception covers the
	/// time it spans; a work day exception replaces the cycle's periods on its date; elsewhere the
	/// cycle repeats from the schedule's start date. Time outside every period has value 0.
	/// </remarks>
	internal class Schedule2
	{
		private readonly WorkSchedule target;
		private readonly CalendarCore calendar;
		private readonly ElementRunSpaceProxy context;
		private readonly ObjectRunSpace owner;
		private readonly WorkDayException[] dayExceptions;
		private readonly WorkPeriodException[] periodExceptions;
		private ScheduledItem changeItem;
		private double currentValue;
		private EventHandler capacityChanged;
		private EventHandler changed;

		public Schedule2(WorkSchedule target)
		{
			this.target = target;
		}

		public Schedule2(WorkSchedule target, CalendarCore calendar, ElementRunSpaceProxy context, ObjectRunSpace owner, WorkDayException[] dayExceptions, WorkPeriodException[] periodExceptions)
		{
			this.target = target;
			this.calendar = calendar;
			this.context = context;
			this.owner = owner;
			this.dayExceptions = dayExceptions ?? Array.Empty<WorkDayException>();
			this.periodExceptions = periodExceptions ?? Array.Empty<WorkPeriodException>();
			currentValue = GetCurrentValue();
			ScheduleNextChange();
		}

		public WorkSchedule Target() => target;

		public string Name() => target?.Name;

		/// <summary>The value now.</summary>
		public double GetCurrentValue() => ValueAt(Now());

		/// <summary>The time of the next change of value after the time, or infinity.</summary>
		public double GetNextChangeTime(double time)
		{
			DateTime? next = NextChange(ToDateTime(time));
			return next.HasValue ? ToTime(next.Value) : double.PositiveInfinity;
		}

		/// <summary>The walk along the schedule's periods from the time, as the batch time of a simulation reads it.</summary>
		public global::App.Expressions2.TimelineSegment GetTimeline(double time) => new global::App.Expressions2.TimelineSegment(time, GetNextChangeTime, ValueAt);

		/// <summary>The time from the time until the next change of value.</summary>
		public double GetTimeToNextChange(double time) => GetNextChangeTime(time) - time;

		/// <summary>The time from now until the next change of value.</summary>
		public double GetTimeToNextChange() => GetTimeToNextChange(Now());

		/// <summary>The cost multiplier now.</summary>
		public double GetCostMultiplier() => PieceAt(ToDateTime(Now())).CostMultiplier;

		/// <summary>The value at the time.</summary>
		public double GetValueAt(double time) => ValueAt(time);

		/// <summary>The value the schedule changes to next after the time.</summary>
		public double GetNextValue(double time)
		{
			double next = GetNextChangeTime(time);
			return double.IsInfinity(next) ? ValueAt(time) : ValueAt(next);
		}

		/// <summary>The time-weighted average value between the two times.</summary>
		public double GetAverageValue(double start, double end)
		{
			if (end <= start)
			{
				return ValueAt(start);
			}
			double total = 0.0;
			foreach (Piece piece in PiecesBetween(start, end))
			{
				total += piece.Value * (piece.To - piece.From);
			}
			return total / (end - start);
		}

		/// <summary>The lowest value between the two times.</summary>
		public double GetMinimumValue(double start, double end)
		{
			double lowest = double.PositiveInfinity;
			foreach (Piece piece in PiecesBetween(start, end))
			{
				lowest = Math.Min(lowest, piece.Value);
			}
			return lowest;
		}

		/// <summary>The highest value between the two times.</summary>
		public double GetMaximumValue(double start, double end)
		{
			double highest = double.NegativeInfinity;
			foreach (Piece piece in PiecesBetween(start, end))
			{
				highest = Math.Max(highest, piece.Value);
			}
			return highest;
		}

		/// <summary>Adds a handler told when the value changes.</summary>
		public void AddValueChangedHandler(EventHandler handler) => capacityChanged += handler;

		/// <summary>Removes a handler told when the value changes.</summary>
		public void RemoveValueChangedHandler(EventHandler handler) => capacityChanged -= handler;

		/// <summary>Adds a handler told at each change of period.</summary>
		public void AddPeriodChangedHandler(EventHandler handler) => changed += handler;

		/// <summary>Removes a handler told at each change of period.</summary>
		public void RemovePeriodChangedHandler(EventHandler handler) => changed -= handler;

		private double Now() => calendar?.d() ?? 0.0;

		private DateTime RunStart() => calendar?.f() ?? target.GetStartDate(context, owner);

		private DateTime ToDateTime(double time) => RunStart().AddHours(time);

		private double ToTime(DateTime time) => (time - RunStart()).TotalHours;

		private double ValueAt(double time) => PieceAt(ToDateTime(time)).Value;

		private void ScheduleNextChange()
		{
			if (calendar == null)
			{
				return;
			}
			double next = GetNextChangeTime(Now());
			if (double.IsInfinity(next))
			{
				return;
			}
			if (changeItem == null)
			{
				changeItem = calendar.a().A();
				changeItem.Handler(new BreakpointHandler(OnChange));
			}
			changeItem.DueTime(next);
			calendar.A(changeItem);
		}

		private void OnChange(ScheduledItem item)
		{
			double value = GetCurrentValue();
			bool valueChanged = value != currentValue;
			currentValue = value;
			if (valueChanged)
			{
				capacityChanged?.Invoke(this, EventArgs.Empty);
			}
			changed?.Invoke(this, EventArgs.Empty);
			ScheduleNextChange();
		}

		/// <summary>
		/// The pieces of constant value that cover the span, each cut to it, in time order.
		/// </summary>
		private IEnumerable<Piece> PiecesBetween(double start, double end)
		{
			DateTime time = ToDateTime(start);
			DateTime last = ToDateTime(end);
			do
			{
				Piece piece = PieceAt(time);
				double from = ToTime(time);
				double to = piece.End.HasValue && piece.End.Value < last ? ToTime(piece.End.Value) : end;
				yield return new Piece(piece.Value, piece.CostMultiplier, piece.End, from, to);
				if (!piece.End.HasValue)
				{
					yield break;
				}
				time = piece.End.Value;
			}
			while (time < last);
		}

		/// <summary>
		/// The first time after the time when the value differs from the value at the time; none
		/// when the value stays the same beyond every exception and two whole cycles.
		/// </summary>
		private DateTime? NextChange(DateTime time)
		{
			Piece piece = PieceAt(time);
			DateTime horizon = Horizon(time);
			while (piece.End.HasValue && piece.End.Value <= horizon)
			{
				Piece next = PieceAt(piece.End.Value);
				if (next.Value != piece.Value)
				{
					return piece.End.Value;
				}
				piece = new Piece(piece.Value, piece.CostMultiplier, next.End, 0.0, 0.0);
			}
			return null;
		}

		private DateTime Horizon(DateTime time)
		{
			DateTime horizon = time;
			foreach (WorkPeriodException exception in periodExceptions)
			{
				if (exception.End > horizon)
				{
					horizon = exception.End;
				}
			}
			foreach (WorkDayException exception in dayExceptions)
			{
				if (exception.Date.Date.AddDays(1) > horizon)
				{
					horizon = exception.Date.Date.AddDays(1);
				}
			}
			TimeSpan cycle = target.GetCycleLength(context, owner);
			return cycle > TimeSpan.Zero ? horizon + cycle + cycle : horizon;
		}

		/// <summary>
		/// The value and cost multiplier at the time, and when they next may change (none when
		/// they hold for ever).
		/// </summary>
		private Piece PieceAt(DateTime time)
		{
			DateTime? limit = null;
			foreach (WorkPeriodException exception in periodExceptions)
			{
				if (exception.Start <= time && time < exception.End)
				{
					return new Piece(exception.GetValue(context, owner), exception.GetCostMultiplier(context, owner), exception.End, 0.0, 0.0);
				}
				if (exception.Start > time)
				{
					limit = Earlier(limit, exception.Start);
				}
			}
			WorkDayException dayException = null;
			foreach (WorkDayException exception in dayExceptions)
			{
				if (exception.Date.Date == time.Date)
				{
					dayException = exception;
				}
				else if (exception.Date.Date > time)
				{
					limit = Earlier(limit, exception.Date.Date);
				}
			}
			Piece piece = dayException != null ? DayPieceAt(dayException, time) : CyclePieceAt(time);
			DateTime? end = piece.End.HasValue ? Earlier(limit, piece.End.Value) : limit;
			return new Piece(piece.Value, piece.CostMultiplier, end, 0.0, 0.0);
		}

		private static Piece DayPieceAt(WorkDayException exception, DateTime time)
		{
			DateTime day = time.Date;
			DateTime end = day.AddDays(1);
			if (exception.Pattern != null)
			{
				foreach (WorkPeriod period in exception.Pattern.WorkPeriods)
				{
					DateTime from = day + period.Start;
					DateTime to = day + period.End;
					if (from <= time && time < to)
					{
						return new Piece(period.Value, 1.0, to, 0.0, 0.0);
					}
					if (from > time && from < end)
					{
						end = from;
					}
				}
			}
			return new Piece(0.0, 1.0, end, 0.0, 0.0);
		}

		private Piece CyclePieceAt(DateTime time)
		{
			TimeSpan cycle = target.GetCycleLength(context, owner);
			List<CyclePeriod> periods = CyclePeriods();
			if (cycle <= TimeSpan.Zero || periods.Count == 0)
			{
				return new Piece(0.0, 1.0, null, 0.0, 0.0);
			}
			TimeSpan sinceStart = time - target.GetStartDate(context, owner);
			long cycles = sinceStart.Ticks / cycle.Ticks;
			if (sinceStart.Ticks % cycle.Ticks < 0)
			{
				cycles--;
			}
			DateTime cycleStart = target.GetStartDate(context, owner) + TimeSpan.FromTicks(cycles * cycle.Ticks);
			TimeSpan offset = time - cycleStart;
			TimeSpan end = cycle;
			foreach (CyclePeriod period in periods)
			{
				if (period.StartTime() <= offset && offset < period.EndTime())
				{
					return new Piece(period.Value(), period.CostMultiplier(), cycleStart + period.EndTime(), 0.0, 0.0);
				}
				if (period.StartTime() > offset && period.StartTime() < end)
				{
					end = period.StartTime();
				}
			}
			return new Piece(0.0, 1.0, cycleStart + end, 0.0, 0.0);
		}

		/// <summary>
		/// The schedule's merged cycle periods; where it gives none, the work periods of its day
		/// patterns, each day of the cycle in turn.
		/// </summary>
		private List<CyclePeriod> CyclePeriods()
		{
			List<CyclePeriod> periods = new List<CyclePeriod>(target.GetNonOverlappingWorkCyclePeriods(context, owner));
			if (periods.Count > 0)
			{
				return periods;
			}
			int day = 0;
			foreach (DayPatternEntry entry in target.GetDayPatternReferences())
			{
				if (entry.DayPattern != null)
				{
					foreach (WorkPeriod period in entry.DayPattern.WorkPeriods)
					{
						periods.Add(new CyclePeriod(TimeSpan.FromDays(day) + period.Start, TimeSpan.FromDays(day) + period.End, period.Value, 1.0, periods.Count));
					}
				}
				day++;
			}
			return periods;
		}

		private static DateTime? Earlier(DateTime? first, DateTime second)
		{
			return !first.HasValue || second < first.Value ? second : first;
		}

		private readonly struct Piece
		{
			public Piece(double value, double costMultiplier, DateTime? end, double from, double to)
			{
				Value = value;
				CostMultiplier = costMultiplier;
				End = end;
				From = from;
				To = to;
			}

			public double Value { get; }

			public double CostMultiplier { get; }

			public DateTime? End { get; }

			public double From { get; }

			public double To { get; }
		}
	}
}
