using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Interop;
using App.ListViews;
using App.Model;
using App.Support2;
using Commands;
using Parsing;
using PropertyGrid;
using Dorvetec.Subdermal;
using Timeline;
using TooltipBuilder = Annotations.LogEntryBuilder;

namespace App.Adapters2;

/// <summary>
/// Base controller for gantt-based views.
/// Holds the shared fields, time navigation logic, selection handling and view state persistence.
/// </summary>
internal abstract class GanttControllerBase : ISelectionProvider, IViewPersistable
{
	/// <summary>
	/// Remembers which navigation command positioned the chart last, so ApplyRangeMode can repeat
	/// it against the current date.
	/// </summary>
	public enum TimeRangeMode
	{
		Day,
		Week,
		Month,
		Custom
	}

	private readonly ExperimentRunner runner;
	private TimeRangeMode rangeMode;

	private readonly ProjectController host;

	internal abstract bool IsInteractive { get; }

	public abstract ScheduleGridBase Gantt { get; }

	protected abstract IGanttControl GanttView { get; }

	public abstract DorvetecCommand LabelUpdateCommand { get; }

	public abstract string EmptyNotificationText { get; }

	public abstract string ViewStateXmlElementName { get; }

	protected abstract GanttViewState CreateGanttViewState();

	protected GanttControllerBase(ExperimentRunner runner, ProjectController host)
	{
		this.runner = runner;
		this.host = host;
		// Fallback for SelectedObjects while nothing is selected, so the property grid shows the
		// runner instead of nothing.
		defaultSelection = new List<object> { this.runner };
	}

	public ProjectController Host() { return host; }

	public TimeRangeMode RangeMode() { return rangeMode; }

	private DateTime currentTime = DateTime.MinValue;

	private DateTime customStart;
	#region navigation

	/// <summary>
	/// Keeps the start fixed and halves the visible span. For example, a 4-day window becomes 2
	/// days.
	/// </summary>
	public void ZoomOut()
	{
		if (GanttView == null)
		{
			return;
		}
		GanttView.GetTimeRange(out var timeRangeStart, out var timeRangeEnd);
		TimeSpan t = timeRangeEnd - timeRangeStart;
		t = TimeSpan.FromTicks(t.Ticks / 2);
		GanttView.SetTimeRange(timeRangeStart, timeRangeEnd - t);
	}

	/// <summary>
	/// Keeps the start fixed and adds twice the current span to the end, so the window grows to
	/// three times its width. For example, 2 days becomes 6 days.
	/// </summary>
	public void ZoomIn()
	{

		if (GanttView == null)
		{
			return;
		}
		GanttView.GetTimeRange(out var timeRangeStart, out var timeRangeEnd);
		TimeSpan span = timeRangeEnd - timeRangeStart;
		span = TimeSpan.FromTicks(span.Ticks * 2);
		// Adding to the end throws if the result would pass DateTime.MaxValue. In that case the
		// range is left unchanged.
		try
		{
			timeRangeEnd += span;
			GanttView.SetTimeRange(timeRangeStart, timeRangeEnd);
		}
		catch
		{
			// silently ignore so the view remains usable.
		}
	}

	public void SyncTimeRange()
	{
		if (GanttView == null)
		{
			return;
		}
		Gantt.ComputeTimeRange(out var startDate, out var endDate);
		GanttView.SetTimeRange(startDate, endDate);
	}

	/// <summary>
	/// Keeps the current start and sets a new end. A mode not listed here sets the range to what it
	/// already was.
	/// </summary>
	public void SetTimeScale(SortOrder2 viewMode)
	{
		GanttView.GetTimeRange(out var timeRangeFrom, out var timeRangeTo);

		switch (viewMode)
		{
			case SortOrder2.Hour:
				timeRangeTo = timeRangeFrom.AddHours(1); //1 hour after the start date
				break;
			case SortOrder2.Day:
				timeRangeTo = timeRangeFrom.AddDays(1); //1 day after the start date
				break;
			case SortOrder2.Week:
				timeRangeTo = timeRangeFrom.AddDays(7); //7 days after the start date
				break;
			case SortOrder2.Month:
				timeRangeTo = timeRangeFrom.AddMonths(1); //one month after the start date
				break;
			case SortOrder2.Year:
				timeRangeTo = timeRangeFrom.AddYears(1); //a year later
				break;
		}

		GanttView.SetTimeRange(timeRangeFrom, timeRangeTo);
	}

	/// <summary>
	/// "Now" for the chart is the grid's freeze time, not the wall clock.
	/// </summary>
	public DateTime GetNow()
	{
		return Gantt.GetFreezeTime();
	}

	/// <summary>
	/// Repeats the last navigation command, so Day, Week and Month follow the real date when called
	/// again later. Custom returns to the stored date.
	/// </summary>
	internal void ApplyRangeMode()
	{
		switch (rangeMode)
		{
			case TimeRangeMode.Day://last selection was today
				ShowToday();
				break;
			case TimeRangeMode.Week:
				ShowThisWeek();
				break;
			case TimeRangeMode.Month:
				ShowThisMonth();
				break;
			case TimeRangeMode.Custom:
				ScrollToDate(customStart);
				break;
		}
	}

	/// <summary>
	/// Keeps the width of the visible window and moves its start to midnight today.
	/// </summary>
	internal void ShowToday()
	{
		rangeMode = TimeRangeMode.Day;//today

		//grab how long of a period we were looking at

		GanttView.GetVisibleBounds(out var start, out var end);

		TimeSpan timeSpan = end - start;

		//grab today
		start = DateTime.Today.Date;
		end = start + timeSpan;

		//set to today
		GanttView.SetVisibleBounds(start, end);
	}

	internal void ShowThisWeek()
	{
		rangeMode = TimeRangeMode.Week;//this week (based on today)

		//grab how long of a period we were looking at
		GanttView.GetVisibleBounds(out var start, out var end);

		TimeSpan timeSpan = end - start;

		//grab today
		start = DateTime.Today.Date;

		//calculate the offset into this week
		int offset = (int)start.DayOfWeek - 1;

		if (offset == -1)//sunday
		{
			offset = 6;
		}

		start = start.AddDays(-offset);

		//add the appropriate amount to recreate the visible time span
		end = start + timeSpan;

		GanttView.SetVisibleBounds(start, end);
	}

	/// <summary>
	/// Moves the window to start on the first of the current month and keeps its width, so the end
	/// does not line up with the end of the month.
	/// </summary>
	internal void ShowThisMonth()
	{
		rangeMode = TimeRangeMode.Month;//this month
		//grab how long of a period we were looking at

		GanttView.GetVisibleBounds(out var start, out var end);

		TimeSpan timeSpan = end - start;

		//grab today
		start = DateTime.Today.Date;
		//reset to the first of this month

		start = new DateTime(start.Year, start.Month, 1);

		//add the appropriate amount to recreate the visible time span
		end = start + timeSpan;

		GanttView.SetVisibleBounds(start, end);
	}

	/// <summary>
	/// Also records the date, so ApplyRangeMode can return to it in Custom mode.
	/// </summary>
	internal void ScrollToDate(DateTime startOfPeriod)
	{
		rangeMode = TimeRangeMode.Custom;//just some date
		customStart = startOfPeriod;
		//grab how long of a period we were looking at

		GanttView.GetVisibleBounds(out var start, out var end);

		TimeSpan span = end - start;

		start = customStart = startOfPeriod;

		//add the appropriate amount to recreate the visible time span
		end = start + span;

		GanttView.SetVisibleBounds(start, end);
	}

	internal void PromptForStartDate()
	{
		GanttView.GetVisibleBounds(out var start, out var end);

		DateTime newTarget = host.GetHostWindow().PromptForDateTime(LocalizedStrings.GanttHomeDateDialogTitle(), LocalizedStrings.GanttHomeDateDialogPrompt(), start);

		// DateTime.MinValue is treated as a cancelled dialog, and nothing changes.
		if (newTarget == DateTime.MinValue)
		{
			return;
		}

		// Moves a date that was already picked to the front of the list instead of adding it
		// twice, so the newest pick comes first.
		recentDates.Remove(newTarget);
		recentDates.Insert(0, newTarget);

		ScrollToDate(newTarget);
	}

	/// <summary>
	/// Returns a copy, so callers cannot change the list this class keeps.
	/// </summary>
	internal List<DateTime> GetRecentDates()
	{
		return new List<DateTime>(recentDates);
	}

	#endregion navigation

	private List<DateTime> recentDates = new();
	#region delegating methods

	public void LinkObjects(object obj, object dataSource)
	{
		Gantt.SetUserReference(obj, dataSource);
	}

	public virtual Color GetObjectColor(object obj)
	{
		return Gantt.ColorFor(obj);
	}

	public virtual Color GetTextColor(object obj)
	{
		return Gantt.BorderColorFor(obj);
	}

	public virtual string GetObjectText(object obj)
	{
		return Gantt.TextFor(obj);
	}

	public virtual bool IsObjectVisible(object obj)
	{
		return Gantt.IsCompletedFor(obj);
	}

	public virtual TooltipBuilder GetTooltip(object obj)
	{
		return Gantt.GetTooltipInfoFor(obj);
	}

	public DateTime GetCurrentTime() { return currentTime; }

	public void SetCurrentTime(DateTime value) { currentTime = value; }

	public virtual bool CanBeginCreating(object type)
	{
		return false;
	}

	public virtual void BeginCreatingCompleted(object type, DateTime beginningAt, DateTime endingAt)
	{
	}

	public virtual void RemoveObjects(IEnumerable<object> objs)
	{
	}

	private readonly List<object> defaultSelection;
	#endregion delegating methods

	#region selection

	private List<object> selection = new();
	public IEnumerable<object> SelectedObjects
	{
		get
		{
			// An empty selection falls back to the runner.
			if ((selection?.Count > 0))
			{
				return selection;
			}

			return defaultSelection;
		}
	}

	public PropertyGridContext SelectionContext => runner.GetPropertyGridContext();

	public virtual string Description => null;

	#endregion selection

	public virtual bool OwnsObject(object o)
	{
		return false;
	}

	public bool SelectObject(object obj, string text)
	{
		// Returns false and leaves the view and property grid alone when this single object is
		// already selected.
		if (selection.Count == 1 && selection[0] == obj)
		{
			return false;
		}

		selection.Clear();
		selection.Add(obj);

		GanttView.SelectRowItem(obj);

		host.ShowProperties((IGridObject)(obj as TableRow), SelectionContext, text);

		return true;
	}

	private GanttViewState pendingViewState;

	/// <summary>
	/// A state read from XML that has not yet been applied is written back as it was read.
	/// Otherwise the state comes from the live view. Without a view, nothing is written.
	/// </summary>
	public void WriteToXml(XmlWriter writer, XmlWriteContext context)
	{
		if (pendingViewState != null)
		{
			WriteViewState(writer, context, pendingViewState);
			return;
		}

		if ((GanttView != null))
		{
			GanttViewState state = CreateGanttViewState();
			(GanttView as IViewStateful)?.GetViewState(state);
			WriteViewState(writer, context, state);
		}
	}

	private void WriteViewState(XmlWriter writer, XmlWriteContext context, GanttViewState state)
	{
		if (state.HasData)
		{
			writer.WriteStartElement(ViewStateXmlElementName);
			state.WriteViewStateEntry(writer, context);
			writer.WriteEndElement();
		}
	}

	public bool ReadFromXml(XmlReader reader, LoadContext formatvars, object extra)
	{
		GanttViewState state = CreateGanttViewState();

		// Returns true whenever the element is present, even if it held nothing worth applying.
		if (XmlHelper.ReadElement(reader, ViewStateXmlElementName, null, content => state.ReadViewStateFile(content, formatvars)))
		{
			if (state.HasData)
			{
				pendingViewState = state;
				UpdateDisplayToViewState();
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Applies the view state loaded from XML to the live view, if both exist, and then clears it.
	/// </summary>
	protected virtual void UpdateDisplayToViewState()
	{
		if ((GanttView != null) && (pendingViewState != null))
		{
			(GanttView as IViewStateful)?.RestoreViewState(pendingViewState);

			// The flag for filtered-out items is stored on the state as well as restored on the
			// view, so it is applied to the grid separately.
			Gantt.IsEnabled = pendingViewState.ShowFilteredOutItems();

			// Cleared so a later write takes the state from the live view.
			pendingViewState = null;
		}
	}

	/// <summary>
	/// Refreshes the view, e.g. after its filters changed; subclasses refresh their grid in UpdateDisplayToViewState.
	/// </summary>
	public void RefreshView()
	{
		UpdateDisplayToViewState();
	}

	#region code gen
	/// <summary>
	/// Selects a list of objects.
	/// </summary>
	public void SelectObjects(IEnumerable<object> objs)
	{
		selection.Clear();
		selection.AddRange(objs);

		GanttView.SelectRowItems(objs);
		host.ShowProperties(SelectedObjects, SelectionContext);
	}

	/// <summary>
	/// Replaces the selection with the underlying objects of the given rows rather than the rows themselves.
	/// </summary>
	public void ReplaceSelection(IEnumerable<object> objs)
	{
		var selected = new List<object>();

		foreach (object obj in objs)
		{
			ScheduleItemBase row = obj as ScheduleItemBase;

			ResourceRow resourceRow = obj as ResourceRow;
			if (row != null && row.GetRecord() != null)
			{
				selected.Add(row.GetRecord());
			}
			else if (resourceRow != null)
			{
				ObjectDescriptor descriptor = resourceRow.GetResource() as ObjectDescriptor;
				if (descriptor != null)
				{
					selected.Add(descriptor);
				}
			}
			else
			{
				selected.Add(obj);
			}
		}

		// Unlike SelectObjects, this does not change the row selection in the view.
		selection = selected;
		host.ShowProperties(SelectedObjects, SelectionContext);
	}

	public virtual void ItemDoubleClicked(object o)
	{
	}

	protected object GetUserReference(object refObj, ScheduleItemBase e)
	{
		// Falls back to the object itself when there is no grid or it has no mapping.
		return Gantt?.GetUserReferenceForObject(refObj, e) ?? refObj;
	}

	private readonly List<(DateTime start, DateTime end, object obj, ScheduleItemBase row)> deferredRanges = new();
	/// <summary>
	/// Called when the gantt view finally exists and is ready to be positioned.
	/// </summary>
	protected void FlushDeferredRanges()
	{
		if (deferredRanges.Count == 0) return;

		//avoid collection modified exceptions
		List<(DateTime start, DateTime end, object obj, ScheduleItemBase row)> bookmarkedPositions = deferredRanges.ToList();
		deferredRanges.Clear();
		foreach ((DateTime start, DateTime end, object obj, ScheduleItemBase row) in bookmarkedPositions)
		{
			ApplyDeferredRange(start, end, obj, row);
		}
	}

	/// <summary>
	/// Without a view, the request is queued until FlushDeferredRanges runs.
	/// </summary>
	internal void ApplyDeferredRange(DateTime start, DateTime end, object obj, ScheduleItemBase row)
	{
		if (GanttView == null)
		{
			deferredRanges.Add((start, end, obj, row));
			return;
		}

		GanttView.SetTimeRange(start, end);

		//try to map that back to a new ref
		object reference = GetUserReference(obj, row);

		GanttView.SelectRowItem(reference);

		if (reference != null)
		{
			// The row is selected now and again when the countdown of 50 elapses.
			Host()?.GetHostWindow()?.StartCountdown(50, null, _ => GanttView.SelectRowItem(reference));
		}
	}

	public event Action ViewUpdated;

	public void RaiseViewUpdated()
	{
		ViewUpdated?.Invoke();
	}
	#endregion code gen
}
