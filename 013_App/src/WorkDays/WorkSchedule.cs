using System;
using System.Collections.Generic;
using App.Experimentation;
using App.Facility;
using AutoCompleteProviders;
using Parsing;

namespace WorkDays
{
	/// <summary>
	/// A schedule of work: the day patterns of its cycle, the start date and cycle length, the
	/// exceptions to single days and to work periods, and the non-overlapping work periods these
	/// give for a run. The model's work schedules and the table-driven schedules derive from it.
	/// </summary>
	internal abstract class WorkSchedule
	{
		public abstract string GetName();

		public abstract DateTime GetStartDate(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace);

		public abstract TimeSpan GetCycleLength(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace);

		public abstract IEnumerable<DayPatternEntry> GetDayPatternReferences();

		public abstract IEnumerable<WorkDayException> GetWorkDayExceptions(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace);

		public abstract IEnumerable<ICostWindow> GetWorkPeriodExceptions(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace);

		public abstract NonOverlappingPeriod[] GetNonOverlappingWorkPeriods(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace);

		public abstract CyclePeriod[] GetNonOverlappingWorkCyclePeriods(IRunSpaceContext tokenRunSpace, ObjectRunSpace runSpace);

		/// <summary>
		/// The model the schedule belongs to.
		/// </summary>
		public abstract FacilityModel Definition { get; }

		/// <summary>
		/// The model that holds the schedule; a schedule read from a table names its own.
		/// </summary>
		public virtual FacilityModel Parent => Definition;

		/// <summary>
		/// True when the day patterns and exceptions it refers to are all valid.
		/// </summary>
		public abstract bool AreAllReferencesValid { get; }

		/// <summary>
		/// True when the schedule's periods are fixed before the run; a schedule whose values are
		/// read during the run is not.
		/// </summary>
		public virtual bool IsStatic => true;
	}
}
