/*
 * Exposes a planning table's lists as TimeRangeBindingList wrappers, each tied to one ReadMode.
 * GetInteractive and GetPlanning cast the inner store's list to TList, wrap it and cache the
 * wrapper. Once a wrapper exists, later calls return it unchanged and ignore their location
 * argument. AddViews registers three such wrappers next to an existing table, all sharing that
 * table's inner store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using App.ResourceLocations;
using Constraints;
using Logs;

namespace App.FunctionBases;

internal class GroupedTimeViews<TList, TItem> : ICacheStore where TList : IEnumerable<TItem>, ITypedList, new() where TItem : ITimeWindow<TItem>
{
	readonly ICacheStore inner;
	readonly ReadMode readMode;
	object interactive;
	object planning;
	string displayName;
	string description;

	ICacheStore GetInner() => this.inner;
	ReadMode GetReadMode() => this.readMode;

	GroupedTimeViews(ICacheStore store, ReadMode mode)
	{
		this.inner = store;
		this.readMode = mode;
	}

	object Wrap(TList pt)
	{
		return new TimeRangeBindingList<TList, TItem>(this.GetReadMode(), pt);
	}

	public object GetInteractive(object location)
	{
		if (interactive is null)
		{
			// While the inner store returns null nothing is cached, so the inner store is asked
			// again on the next call.
			var innerList = (TList)this.GetInner().GetInteractive(location);
			if (innerList is not null)
				interactive = this.Wrap(innerList);
		}
		return interactive;
	}

	public object GetPlanning(object location)
	{
		if (planning is null)
		{
			var innerList = (TList)this.GetInner().GetPlanning(location);
			if (innerList is not null)
				planning = this.Wrap(innerList);
		}
		return planning;
	}

	public Type TheType => typeof(TimeRangeBindingList<TList, TItem>);

	public Type CacheValueType => TheType;

	public string InteractiveCacheInfo { get; set; }

	public string PlanningCacheInfo { get; set; }

	public string DisplayName { get => this.displayName; set => this.displayName = value; }
	public string Description { get => this.description; set => this.description = value; }

	public static IEnumerable<(string, GroupedTimeViews<TList, TItem>)> EnumerateViews(string baseName, ICacheStore planTable)
	{
		// The suffixes map to ReadModes in order: By Hour uses Default, By Day uses Sequential, By
		// Week uses Random.
		yield return (baseName + " By Hour", new (planTable, ReadMode.Default));
		yield return (baseName + " By Day", new (planTable, ReadMode.Sequential));
		yield return (baseName + " By Week", new (planTable, ReadMode.Random));
	}

	public static void AddViews(Dictionary<string, ICacheStore> planningTableModels, string tableName)
	{
		// Does nothing when tableName is absent; otherwise adds or overwrites three keys, e.g.
		// "Orders" yields "Orders By Hour", "Orders By Day" and "Orders By Week".
		if (planningTableModels.ContainsKey(tableName))
		{
			foreach ((var n, var v) in GroupedTimeViews<TList, TItem>.EnumerateViews(tableName, planningTableModels[tableName]))
			{
				planningTableModels[n] = v;
			}
		}
	}
}
