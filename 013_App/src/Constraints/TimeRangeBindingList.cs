/*
 * Adapts TimeRangeListBase to items that carry their own StartTime, EndTime and WithStartEndTime,
 * passing the ReadMode and the plan list to the base. The parameterless constructor uses
 * ReadMode.Random and a new empty TList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using App.ResourceLocations;
using Logs;
using Resources;

namespace Constraints;

internal class TimeRangeBindingList<TList, TItem>(ReadMode timeChunkings, TList plan) : TimeRangeListBase<TList, TItem>(timeChunkings, plan)
	where TList : IEnumerable<TItem>, ITypedList, new() where TItem : ITimeWindow<TItem>
{
	// Empty ctor needed for bindability
	[Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
	public TimeRangeBindingList() : this(ReadMode.Random, new()) { }

	protected override DateTime GetStartTimeOf(TItem planningRow) => planningRow.StartTime;

	protected override DateTime GetEndTimeOf(TItem planningRow) => planningRow.EndTime;

	protected override TItem WithStartEndTime(TItem planningRow, DateTime startTime, DateTime endTime) => planningRow.WithStartEndTime(startTime, endTime);
}
