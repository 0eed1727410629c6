/*
 * Holds the timeline rows of a resource Gantt view and the items drawn on them. ResourceTimeline
 * and its ChildTimeline children wrap usage, transporter, constraint and goal records as drawable
 * items. They widen a summary time range and hand each item to an IGanttRenderer layer when that
 * layer is set, storing the returned handle on the item. ResourceRow does the same for a row of an
 * IResourceGanttView and also tracks state, named state and capacity blocks. Layers are plain
 * objects assigned from outside, items added while their layer is null are not drawn, and only the
 * two goal layers are redrawn from their lists here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using App.EditHelpers;
using App.Experimentation;
using App.Interop;
using Csv;
using GalteZa;
using TooltipBuilder = Annotations.LogEntryBuilder;

namespace Timeline;

/// <summary>
/// Timeline for one resource of one owner; it owns its ChildTimeline rows, disposes them with
/// itself and merges their ranges into its own summary.
/// </summary>
internal class ResourceTimeline : IDisposable, ISummaryRangeProvider
{
	private readonly string ownerName;

	private readonly string resourceName;

	private readonly IModelResults modelResults;

	private readonly IGanttRenderer renderer;

	private readonly OwnerGantt ownerGantt;

	private IEnumerable<IResultTarget> goals;

	/// <summary>
	/// Starts empty and is widened only by AddUsage and AddTransporterUsage; constraints and goals
	/// leave it unchanged.
	/// </summary>
	private TimeRange summaryRange = TimeRange.Empty;

	/// <summary>
	/// Items land here only when added with addToCollection true, and the Find methods search only
	/// these lists.
	/// </summary>
	public List<UsageItem> resourceUsages = new List<UsageItem>();

	public List<TransporterUsageItem> transporterUsages = new List<TransporterUsageItem>();

	public List<ConstraintItem> constraintUsages = new List<ConstraintItem>();

	/// <summary>
	/// Goal items are kept so RefreshPrimaryLayer and RefreshSecondaryLayer can redraw them when a
	/// layer is replaced; SetGoals empties both lists.
	/// </summary>
	private readonly List<RiskItem> primaryRiskItems = new List<RiskItem>();

	private readonly List<RiskItem> secondaryRiskItems = new List<RiskItem>();

	/// <summary>
	/// Layer handed to ownerGantt.SetUsageCell by ApplyRisk; it is assigned from outside this
	/// class.
	/// </summary>
	internal object riskLayer;

	internal object usageLayer;

	/// <summary>
	/// Name lookup for child timelines; a later AddChildTimeline with the same name replaces the
	/// entry here while childTimelines keeps both.
	/// </summary>
	private Dictionary<string, ChildTimeline> childTimelinesByName = new Dictionary<string, ChildTimeline>();

	internal object stateLayer;

	internal object constraintLayer;

	public readonly List<ChildTimeline> childTimelines = new List<ChildTimeline>();

	public readonly List<ItemCollection> disposables = new List<ItemCollection>();

	internal object transporterLayer;

	/// <summary>
	/// The goal layers are set through SetPrimaryLayer and SetSecondaryLayer so that a change
	/// triggers a redraw of the stored goal items.
	/// </summary>
	private object primaryLayer;

	private object secondaryLayer;

	internal ScheduleGridBase.GridRowNode ganttStyle;

	private bool disposed;

	internal ResourceTimeline(string ownerName, string resourceName, IModelResults modelResults, IGanttRenderer renderer, OwnerGantt ownerGantt)
	{
		this.ownerName = ownerName;
		this.resourceName = resourceName;
		this.modelResults = modelResults;
		this.renderer = renderer;
		this.ownerGantt = ownerGantt;
	}

	public string GetOwnerName()
	{
		return ownerName;
	}

	public string GetResourceName()
	{
		return resourceName;
	}

	/// <summary>
	/// Skips records whose owner and resource names match by NameComparer. Otherwise the item
	/// widens summaryRange even when addToCollection is false, and it is drawn only if usageLayer
	/// is set, keeping the renderer handle on the item.
	/// </summary>
	internal void AddUsage(IResourceUsageRecord record, IEnumerable<TimeRange> subRanges, bool addToCollection)
	{
		if (!NameComparer.AreEqual(record.OwnerName, record.ResourceName))
		{
			UsageItem usage = new UsageItem(record, modelResults, GanttItemKind.Default, subRanges);
			summaryRange = summaryRange.Extend(usage.StartTime).Extend(usage.EndTime);
			if (addToCollection)
			{
				resourceUsages.Add(usage);
			}
			if (usageLayer != null)
			{
				usage.SetUserReference(renderer.AddTimeItemToLayer(usageLayer, usage, usage.StartTime, usage.EndTime));
			}
		}
	}

	/// <summary>
	/// Returns the first stored usage whose GetUserReference() is the same reference as record, or
	/// null when none matches or the list is empty.
	/// </summary>
	internal UsageItem FindUsage(IResourceUsageRecord record)
	{
		return resourceUsages.FirstOrDefault((UsageItem item) => item.GetUserReference() == record);
	}

	/// <summary>
	/// Returns null rather than throwing when no child is registered under the name.
	/// </summary>
	internal ChildTimeline FindChildTimeline(string name)
	{
		if (childTimelinesByName.TryGetValue(name, out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Adding to childTimelines directly would leave FindChildTimeline unaware of the child, so
	/// both structures are updated together here.
	/// </summary>
	internal void AddChildTimeline(string name, ChildTimeline child)
	{
		childTimelines.Add(child);
		childTimelinesByName[name] = child;
	}

	/// <summary>
	/// Transporter items are created hidden and drawn on usageLayer, not transporterLayer; they
	/// widen summaryRange whether or not they are stored.
	/// </summary>
	internal void AddTransporterUsage(ITransporterUsageRecord record, bool addToCollection)
	{
		TransporterUsageItem transporter = new TransporterUsageItem(record, modelResults, GanttVisibility.Hidden);
		summaryRange = summaryRange.Extend(transporter.StartTime).Extend(transporter.EndTime);
		if (addToCollection)
		{
			transporterUsages.Add(transporter);
		}
		if (usageLayer != null)
		{
			transporter.SetUserReference(renderer.AddTimeItemToLayer(usageLayer, transporter, transporter.StartTime, transporter.EndTime));
		}
	}

	internal TransporterUsageItem FindTransporterUsage(ITransporterUsageRecord record)
	{
		return transporterUsages.FirstOrDefault((TransporterUsageItem item) => item.GetRecord() == record);
	}

	/// <summary>
	/// Constraints here use GanttRangeMode.On, while ResourceRow uses Off; they are drawn only when
	/// constraintLayer is set and leave the summary range unchanged.
	/// </summary>
	internal void AddConstraint(IConstraintRecord record, bool addToCollection)
	{
		ConstraintItem constraint = new ConstraintItem(record, modelResults, GanttRangeMode.On, false);
		if (addToCollection)
		{
			constraintUsages.Add(constraint);
		}
		if (constraintLayer != null)
		{
			constraint.SetUserReference(renderer.AddTimeItemToLayer(constraintLayer, constraint, constraint.StartTime, constraint.EndTime));
		}
	}

	internal ConstraintItem FindConstraint(IConstraintRecord record)
	{
		return constraintUsages.FirstOrDefault((ConstraintItem item) => item.GetRecord() == record);
	}

	/// <summary>
	/// Clears the primary layer and re-adds every stored primary goal item, replacing each item's
	/// handle with the new one; it does nothing while no primary layer is set.
	/// </summary>
	private void RefreshPrimaryLayer()
	{
		if (GetPrimaryLayer() == null)
		{
			return;
		}
		renderer.ClearLayer(GetPrimaryLayer());
		foreach (RiskItem item in primaryRiskItems)
		{
			item.SetUserReference(renderer.AddTimeItemToLayer(GetPrimaryLayer(), item, item.StartTime, item.EndTime));
		}
	}

	private void RefreshSecondaryLayer()
	{
		if (GetSecondaryLayer() == null)
		{
			return;
		}
		renderer.ClearLayer(GetSecondaryLayer());
		foreach (RiskItem item in secondaryRiskItems)
		{
			item.SetUserReference(renderer.AddTimeItemToLayer(GetSecondaryLayer(), item, item.StartTime, item.EndTime));
		}
	}

	/// <summary>
	/// Union of this timeline's own range with each child's range; with no children it is just
	/// summaryRange.
	/// </summary>
	public TimeRange GetSummaryTimeRange()
	{
		TimeRange range = summaryRange;
		foreach (ChildTimeline item in childTimelines)
		{
			range = range.Union(item.GetSummaryTimeRange());
		}
		return range;
	}

	/// <summary>
	/// Replaces all goal items: both lists and layers are cleared, each target is re-added, and
	/// targets is kept so RefreshLayers can reapply risk. Only the reference is stored, so
	/// RefreshLayers enumerates the same sequence again.
	/// </summary>
	internal void SetGoals(IEnumerable<IResultTarget> targets)
	{
		primaryRiskItems.Clear();
		renderer.ClearLayer(GetPrimaryLayer());
		secondaryRiskItems.Clear();
		renderer.ClearLayer(GetSecondaryLayer());
		foreach (IResultTarget item in targets)
		{
			AddGoal(item);
		}
		goals = targets;
	}

	/// <summary>
	/// Builds goal items for one target. Targets that are not ok or have a NaN plan value add
	/// nothing and get no risk cell. Only date-time targets produce drawn items; every other target
	/// that passes goes straight to ApplyRisk.
	/// </summary>
	private void AddGoal(IResultTarget target)
	{
		if (!target.IsOk)
		{
			return;
		}
		if (double.IsNaN(target.PlanValue))
		{
			return;
		}
		// Example: a date-time target with a finite lower bound and an infinite upper bound yields
		// two primary items (plan and lower marker) and one secondary item.
		if (target.IsDateTimeTarget)
		{
			// The plan marker is added for every date-time target, whatever its bounds.
			RiskItem planItem = new RiskItem(target, ResultRiskLevel.None, ownerName, resourceName, modelResults);
			primaryRiskItems.Add(planItem);
			if (GetPrimaryLayer() != null)
			{
				planItem.SetUserReference(renderer.AddTimeItemToLayer(GetPrimaryLayer(), planItem, planItem.StartTime, planItem.EndTime));
			}
			// NaN or infinite bounds count as absent, so no bound markers are made for them; the
			// upper-bound branch below mirrors this one.
			if (!double.IsNaN(target.LowerBound) && !double.IsInfinity(target.LowerBound))
			{
				RiskItem lowerItem = new RiskItem(target, ResultRiskLevel.Upper, ownerName, resourceName, modelResults);
				primaryRiskItems.Add(lowerItem);
				if (GetPrimaryLayer() != null)
				{
					lowerItem.SetUserReference(renderer.AddTimeItemToLayer(GetPrimaryLayer(), lowerItem, lowerItem.StartTime, lowerItem.EndTime));
				}
				RiskItem lowerRangeItem = new RiskItem(target, ResultRiskLevel.All, ownerName, resourceName, modelResults);
				secondaryRiskItems.Add(lowerRangeItem);
				if (GetSecondaryLayer() != null)
				{
					lowerRangeItem.SetUserReference(renderer.AddTimeItemToLayer(GetSecondaryLayer(), lowerRangeItem, lowerRangeItem.StartTime, lowerRangeItem.EndTime));
				}
			}
			if (!double.IsNaN(target.UpperBound) && !double.IsInfinity(target.UpperBound))
			{
				RiskItem upperItem = new RiskItem(target, ResultRiskLevel.Lower, ownerName, resourceName, modelResults);
				primaryRiskItems.Add(upperItem);
				if (GetPrimaryLayer() != null)
				{
					upperItem.SetUserReference(renderer.AddTimeItemToLayer(GetPrimaryLayer(), upperItem, upperItem.StartTime, upperItem.EndTime));
				}
				RiskItem upperRangeItem = new RiskItem(target, ResultRiskLevel.Middle, ownerName, resourceName, modelResults);
				secondaryRiskItems.Add(upperRangeItem);
				if (GetSecondaryLayer() != null)
				{
					upperRangeItem.SetUserReference(renderer.AddTimeItemToLayer(GetSecondaryLayer(), upperRangeItem, upperRangeItem.StartTime, upperRangeItem.EndTime));
				}
			}
		}
		// Risk is applied for every target that passed the two checks above, whether or not it is
		// a date-time target.
		ApplyRisk(target);
	}

	/// <summary>
	/// Writes the target's within-bounds probability and its colour to a usage cell on riskLayer
	/// through ownerGantt; a NaN probability leaves the cell untouched.
	/// </summary>
	private void ApplyRisk(IResultTarget target)
	{
		double riskWithinBoundsProbability = target.RiskWithinBoundsProbability;
		if (!double.IsNaN(riskWithinBoundsProbability))
		{
			Color riskWithinBoundsProbabilityColor = target.RiskWithinBoundsProbabilityColor;
			ownerGantt.SetUsageCell(riskLayer, target, riskWithinBoundsProbability, riskWithinBoundsProbabilityColor);
		}
	}

	/// <summary>
	/// Redraws both goal layers from the stored items, then reapplies risk for every target from
	/// the last SetGoals; before any SetGoals, only the redraw happens.
	/// </summary>
	internal void RefreshLayers()
	{
		RefreshPrimaryLayer();
		RefreshSecondaryLayer();
		if (goals == null)
		{
			return;
		}
		foreach (IResultTarget item in goals)
		{
			ApplyRisk(item);
		}
	}

	internal object GetPrimaryLayer()
	{
		return primaryLayer;
	}

	/// <summary>
	/// Redraws only when a different layer object is assigned, so setting the same layer again does
	/// nothing. Setting null drops the reference, and the refresh then returns early without
	/// touching the old layer.
	/// </summary>
	internal void SetPrimaryLayer(object layer)
	{
		bool flag = primaryLayer != layer;
		primaryLayer = layer;
		if (flag)
		{
			RefreshPrimaryLayer();
		}
	}

	internal object GetSecondaryLayer()
	{
		return secondaryLayer;
	}

	internal void SetSecondaryLayer(object layer)
	{
		bool flag = secondaryLayer != layer;
		secondaryLayer = layer;
		if (flag)
		{
			RefreshSecondaryLayer();
		}
	}

	/// <summary>
	/// On the finalizer path, Dispose(false) only marks the instance disposed and touches no
	/// managed objects.
	/// </summary>
	~ResourceTimeline()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Explicit disposal clears the usage and constraint layers, empties the item lists and the
	/// name lookup, and disposes every child timeline and item collection; a second call does
	/// nothing.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				renderer.ClearLayer(usageLayer);
				usageLayer = null;
				renderer.ClearLayer(constraintLayer);
				constraintLayer = null;
				resourceUsages.Clear();
				transporterUsages.Clear();
				constraintUsages.Clear();
				childTimelinesByName.Clear();
				foreach (ChildTimeline item in childTimelines)
				{
					item.Dispose();
				}
				foreach (ItemCollection item2 in disposables)
				{
					item2.Dispose();
				}
			}
			disposed = true;
		}
	}
}
/// <summary>
/// Sub-row under a ResourceTimeline with its own usages, constraints and transporters and its own
/// summary range, which the parent merges in GetSummaryTimeRange.
/// </summary>
internal class ChildTimeline : IDisposable, ISummaryRangeProvider, DerivedDataSource
{
	private readonly string resourceName;

	private readonly IModelResults modelResults;

	private readonly IGanttRenderer renderer;

	private readonly ResourceTimeline parent;

	public readonly List<UsageItem> usages = new List<UsageItem>();

	public readonly List<ConstraintItem> constraints = new List<ConstraintItem>();

	public readonly List<ItemCollection> disposables = new List<ItemCollection>();

	public readonly List<TransporterUsageItem> transporters = new List<TransporterUsageItem>();

	internal object capacityLayer;

	internal object usageLayer;

	internal object transporterLayer;

	internal object constraintLayer;

	private bool disposed;

	private TimeRange summaryRange = TimeRange.Empty;

	internal ChildTimeline(string resourceName, IModelResults modelResults, IGanttRenderer renderer, ResourceTimeline parent)
	{
		this.resourceName = resourceName;
		this.modelResults = modelResults;
		this.renderer = renderer;
		this.parent = parent;
	}

	/// <summary>
	/// Same filtering, storing and drawing as ResourceTimeline.AddUsage, but it widens this child's
	/// own range.
	/// </summary>
	internal void AddUsage(IResourceUsageRecord record, IEnumerable<TimeRange> subRanges, bool addToCollection)
	{
		if (!NameComparer.AreEqual(record.OwnerName, record.ResourceName))
		{
			UsageItem usage = new UsageItem(record, modelResults, GanttItemKind.Default, subRanges);
			summaryRange = summaryRange.Extend(usage.StartTime).Extend(usage.EndTime);
			if (addToCollection)
			{
				usages.Add(usage);
			}
			if (usageLayer != null)
			{
				usage.SetUserReference(renderer.AddTimeItemToLayer(usageLayer, usage, usage.StartTime, usage.EndTime));
			}
		}
	}

	internal UsageItem FindUsage(IResourceUsageRecord record)
	{
		return usages.FirstOrDefault((UsageItem item) => item.GetUserReference() == record);
	}

	/// <summary>
	/// Unlike the parent's AddConstraint, this widens summaryRange with the constraint's start and
	/// end.
	/// </summary>
	internal void AddConstraint(IConstraintRecord record, bool addToCollection)
	{
		ConstraintItem constraint = new ConstraintItem(record, modelResults, GanttRangeMode.On, false);
		summaryRange = summaryRange.Extend(constraint.StartTime).Extend(constraint.EndTime);
		if (addToCollection)
		{
			constraints.Add(constraint);
		}
		if (constraintLayer != null)
		{
			constraint.SetUserReference(renderer.AddTimeItemToLayer(constraintLayer, constraint, constraint.StartTime, constraint.EndTime));
		}
	}

	/// <summary>
	/// Created hidden and drawn on usageLayer when that layer is set; transporterLayer is not used
	/// here.
	/// </summary>
	internal void AddTransporter(ITransporterUsageRecord record, bool addToCollection)
	{
		TransporterUsageItem transporter = new TransporterUsageItem(record, modelResults, GanttVisibility.Hidden);
		summaryRange = summaryRange.Extend(transporter.StartTime).Extend(transporter.EndTime);
		if (addToCollection)
		{
			transporters.Add(transporter);
		}
		if (usageLayer != null)
		{
			transporter.SetUserReference(renderer.AddTimeItemToLayer(usageLayer, transporter, transporter.StartTime, transporter.EndTime));
		}
	}

	public TimeRange GetSummaryTimeRange()
	{
		return summaryRange;
	}

	~ChildTimeline()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Explicit disposal clears the usage and constraint layers and empties usages; the finalizer
	/// path only sets the flag.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}
		if (disposing)
		{
			renderer.ClearLayer(usageLayer);
			usageLayer = null;
			renderer.ClearLayer(constraintLayer);
			constraintLayer = null;
			usages.Clear();
		}
		disposed = true;
	}
}
/// <summary>
/// Drawable item for one capacity record of a ResourceRow; it carries a utilization value fixed at
/// construction and reads the row's maximum capacity on each call.
/// </summary>
internal class CapacityBlock : ScheduleItemBase
{
	private readonly IResourceCapacityRecord record;

	private readonly ResourceRow row;

	private readonly IModelResults modelResults;

	/// <summary>
	/// Set by ResourceRow.AddCapacityBlock from the CapacityUtilized of the previously drawn block,
	/// so it is NaN for the first block after a reset.
	/// </summary>
	private readonly double utilization;

	internal CapacityBlock(IResourceCapacityRecord record, ResourceRow row, IModelResults modelResults, double utilization)
		: base(record)
	{
		this.record = record;
		this.row = row;
		this.modelResults = modelResults;
		this.utilization = utilization;
	}

	/// <summary>
	/// Returns the utilization passed to the constructor.
	/// </summary>
	public double GetRecord()
	{
		return utilization;
	}

	/// <summary>
	/// Returns the capacity record this block was built from.
	/// </summary>
	public IResourceCapacityRecord GetUserReference()
	{
		return record;
	}

	/// <summary>
	/// Reads the row field on each call, so the value reflects capacity records added after this
	/// block; ClearAllLayers resets it to 0.
	/// </summary>
	public double GetMaxCapacity()
	{
		return row.maxCapacity;
	}

	[Obfuscation(Exclude = true)]
	public DateTime StartTime => record.StartTime;

	/// <summary>
	/// Records whose EndTime is DateTime.MaxValue are still open; they are drawn up to the model
	/// end time.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public DateTime EndTime
	{
		get
		{
			if (record.EndTime == DateTime.MaxValue)
			{
				return modelResults.ModelEndTime;
			}
			return record.EndTime;
		}
	}

	/// <summary>
	/// False exactly for the open-ended records whose end EndTime replaces with the model end time.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[Browsable(false)]
	public override bool IsCompleted => record.EndTime != DateTime.MaxValue;

	internal override TooltipBuilder GetTooltipInfo()
	{
		return new TooltipBuilder(record, modelResults);
	}

	[Obfuscation(Exclude = true)]
	public override Color Color => Color.Bisque;
}
/// <summary>
/// One row of the resource Gantt view, either for a schedule object or a named row over a static
/// instance. It re-raises resource renames as Label changes, owns the work day and work period
/// exception sources, and draws its items through ganttView.
/// </summary>
internal class ResourceRow : INotifyPropertyChanged, IDisposable, ISummaryRangeProvider
{
	private readonly ResourceGanttView ownerView;

	private readonly string rowName;

	internal bool isExpanded;

	/// <summary>
	/// Utilization of the last capacity block drawn; NaN until one is drawn and again after
	/// ClearAllLayers, and passed to the next CapacityBlock.
	/// </summary>
	private double lastCapacityUtilized = double.NaN;

	private TimeRange summaryRange = TimeRange.Empty;

	public readonly List<UsageItem> usages = new List<UsageItem>();

	public readonly List<StateBlock> stateBlocks = new List<StateBlock>();

	public readonly List<NamedStateBlock> namedStateBlocks = new List<NamedStateBlock>();

	public readonly List<CapacityBlock> capacityBlocks = new List<CapacityBlock>();

	public readonly List<ConstraintItem> constraints = new List<ConstraintItem>();

	public readonly List<TransporterUsageItem> transporters = new List<TransporterUsageItem>();

	public readonly List<ItemCollection> disposables = new List<ItemCollection>();

	private readonly IScheduleObject resource;

	internal bool isCollapsed;

	private bool? workScheduleFlag;

	private ResourceGanttView.GanttViewTransporterRidersVisibility ridersVisibility;

	private readonly IModelResults modelResults;

	internal bool hasTransporterUsages;

	private bool isHighlighted;

	internal CompositeBindingList<object> workDayExceptions;

	private IResourceGanttView ganttView;

	internal CompositeBindingList<object> workPeriodExceptions;

	internal object workDayLayer;

	internal bool hasUsages;

	internal object resourceLayer;

	internal object usageLayer;

	internal object riderLayer;

	internal object transporterLayer;

	internal object workPeriodLayer;

	internal object transporterRidersLayer;

	internal object namedStateLayer;

	internal object stateLayer;

	internal object capacityLayer;

	internal object scheduleLayer;

	internal object constraintLayer;

	internal object calendarLayer;

	internal object goalLayer;

	internal object utilizationLayer;

	internal object detailLayer;

	internal object summaryLayer;

	internal object riskLayer;

	internal object timeRangeLayer;

	internal object rangeLayer;

	internal string displayCategory;

	internal string displayName;

	/// <summary>
	/// Running maximum of CapacityScheduled over the capacity blocks added since the last
	/// ClearAllLayers.
	/// </summary>
	internal double maxCapacity;

	private readonly List<ResourceRow> childRows = new List<ResourceRow>();

	internal ScheduleGridBase.GridRowNode ganttStyle;

	private readonly List<TimelineRow> rowLinks = new List<TimelineRow>();

	private bool disposed;

	/// <summary>
	/// The chained constructor runs first, so this.modelResults is already set when the exception
	/// data sources are created. It subscribes to resource renames, which Dispose undoes; rowName
	/// stays null, so Label comes from the resource's ObjectName.
	/// </summary>
	internal ResourceRow(IScheduleObject resource, IModelResults modelResults, IResourceGanttView ganttView, ResourceGanttView ownerView)
		: this(modelResults, ganttView, ownerView)
	{
		this.resource = resource;
		if (this.resource is INotifyPropertyChanged iNotifyPropertyChanged)
		{
			iNotifyPropertyChanged.PropertyChanged += OnResourcePropertyChanged;
		}
		workDayExceptions = this.modelResults.CreateWorkDayExceptionsDataSource(resource.WorkDayExceptions);
		workPeriodExceptions = this.modelResults.CreateWorkPeriodExceptionsDataSource(resource.WorkPeriodExceptions);
		displayCategory = resource.DisplayCategory;
		displayName = resource.StaticDisplayName;
	}

	/// <summary>
	/// Named row: Label shows rowName instead of the resource name, and no rename subscription or
	/// exception data sources are set up here.
	/// </summary>
	internal ResourceRow(string rowName, IScheduleObject staticInstance, IModelResults modelResults, IResourceGanttView ganttView, ResourceGanttView ownerView)
		: this(modelResults, ganttView, ownerView)
	{
		this.rowName = rowName;
		resource = staticInstance;
	}

	private ResourceRow(IModelResults modelResults, IResourceGanttView ganttView, ResourceGanttView ownerView)
	{
		this.modelResults = modelResults;
		this.ganttView = ganttView;
		this.ownerView = ownerView;
	}

	internal bool? GetWorkScheduleFlag()
	{
		return workScheduleFlag;
	}

	internal void SetWorkScheduleFlag(bool? val)
	{
		workScheduleFlag = val;
	}

	internal ResourceGanttView.GanttViewTransporterRidersVisibility GetRidersVisibility()
	{
		return ridersVisibility;
	}

	internal void SetRidersVisibility(ResourceGanttView.GanttViewTransporterRidersVisibility value)
	{
		ridersVisibility = value;
	}

	[DisplayName("Resource")]
	public string Label => rowName ?? resource?.ObjectName;

	public IScheduleObject GetResource()
	{
		return resource;
	}

	/// <summary>
	/// Reverses Label's precedence: the resource's ObjectName wins and rowName is the fallback.
	/// </summary>
	public string GetObjectName()
	{
		return resource?.ObjectName ?? rowName;
	}

	/// <summary>
	/// A Name change on the resource is re-raised as a Label change so that bound views refresh the
	/// row caption.
	/// </summary>
	private void OnResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (NameComparer.AreEqual(e.PropertyName, "Name"))
		{
			OnPropertyChanged(nameof(Label));
		}
	}

	/// <summary>
	/// Null layers are skipped, so callers can clear layers that were never assigned.
	/// </summary>
	internal void ClearLayer(object layer)
	{
		if (layer != null)
		{
			ganttView.ClearLayer(layer);
		}
	}

	/// <summary>
	/// Resets the row for a reload. It clears each drawing layer and empties every item list, then
	/// resets the flags, summary range, utilization carry-over and maxCapacity. The item
	/// collections are cleared and then dropped without being disposed.
	/// </summary>
	internal void ClearAllLayers()
	{
		ClearLayer(usageLayer);
		ClearLayer(stateLayer);
		ClearLayer(namedStateLayer);
		ClearLayer(capacityLayer);
		lastCapacityUtilized = double.NaN;
		ClearLayer(constraintLayer);
		ClearLayer(transporterLayer);
		ClearLayer(transporterRidersLayer);
		foreach (ItemCollection item in disposables)
		{
			item.ClearAll();
		}
		summaryRange = TimeRange.Empty;
		usages.Clear();
		hasUsages = false;
		stateBlocks.Clear();
		namedStateBlocks.Clear();
		capacityBlocks.Clear();
		constraints.Clear();
		hasTransporterUsages = false;
		transporters.Clear();
		maxCapacity = 0.0;
		disposables.Clear();
	}

	/// <summary>
	/// Items added with addToCollection false are still drawn when stateLayer is set, but they are
	/// not kept in stateBlocks.
	/// </summary>
	internal void AddStateBlock(IResourceStateRecord stateRecord, bool addToCollection)
	{
		StateBlock item = new StateBlock(stateRecord, modelResults);
		if (addToCollection)
		{
			stateBlocks.Add(item);
		}
		if (stateLayer != null)
		{
			item.SetUserReference(ganttView.AddTimeItemToLayer(stateLayer, item, item.StartTime, item.EndTime));
		}
	}

	internal void AddNamedStateBlock(IResourceStateRecord stateRecord, bool addToCollection)
	{
		NamedStateBlock block = new NamedStateBlock(stateRecord, modelResults);
		if (addToCollection)
		{
			namedStateBlocks.Add(block);
		}
		if (namedStateLayer != null)
		{
			block.SetUserReference(ganttView.AddTimeItemToLayer(namedStateLayer, block, block.StartTime, block.EndTime));
		}
	}

	/// <summary>
	/// maxCapacity is updated before the block is built, so the maximum already includes this
	/// record. Example: scheduled capacities 2, 5, 3 leave maxCapacity at 5, which every block then
	/// reports. Each block receives the utilization of the previously drawn block, and
	/// lastCapacityUtilized advances only when capacityLayer is set.
	/// </summary>
	internal void AddCapacityBlock(IResourceCapacityRecord capacityRecord, bool addToCollection)
	{
		if (capacityRecord.CapacityScheduled > maxCapacity)
		{
			maxCapacity = capacityRecord.CapacityScheduled;
		}
		CapacityBlock block = new CapacityBlock(capacityRecord, this, modelResults, lastCapacityUtilized);
		if (addToCollection)
		{
			capacityBlocks.Add(block);
		}
		if (capacityLayer != null)
		{
			block.SetUserReference(ganttView.AddTimeItemToLayer(capacityLayer, block, block.StartTime, block.EndTime));
			lastCapacityUtilized = block.GetUserReference().CapacityUtilized;
		}
	}

	/// <summary>
	/// Row usages are built as summary items; they widen the range and set hasUsages even when they
	/// are not stored.
	/// </summary>
	internal void AddUsage(IResourceUsageRecord record, IEnumerable<TimeRange> subRanges, bool addToCollection)
	{
		if (!NameComparer.AreEqual(record.OwnerName, record.ResourceName))
		{
			UsageItem usage = new UsageItem(record, modelResults, GanttItemKind.Summary, subRanges);
			summaryRange = summaryRange.Extend(usage.StartTime).Extend(usage.EndTime);
			hasUsages = true;
			if (addToCollection)
			{
				usages.Add(usage);
			}
			if (usageLayer != null)
			{
				usage.SetUserReference(ganttView.AddTimeItemToLayer(usageLayer, usage, usage.StartTime, usage.EndTime));
			}
		}
	}

	internal UsageItem FindUsage(IResourceUsageRecord record)
	{
		return usages.FirstOrDefault((UsageItem item) => item.GetUserReference() == record);
	}

	/// <summary>
	/// Row constraints use GanttRangeMode.Off and do not widen the summary range.
	/// </summary>
	internal void AddConstraint(IConstraintRecord record, bool addToCollection)
	{
		ConstraintItem constraint = new ConstraintItem(record, modelResults, GanttRangeMode.Off, false);
		if (addToCollection)
		{
			constraints.Add(constraint);
		}
		if (constraintLayer != null)
		{
			constraint.SetUserReference(ganttView.AddTimeItemToLayer(constraintLayer, constraint, constraint.StartTime, constraint.EndTime));
		}
	}

	internal ConstraintItem FindConstraint(IConstraintRecord record)
	{
		return constraints.FirstOrDefault((ConstraintItem item) => item.GetRecord() == record);
	}

	/// <summary>
	/// Transporters here are visible and widen the range. Drawing depends on transporterLayer being
	/// set, but the item goes to transporterRidersLayer unless riders visibility is Hidden.
	/// </summary>
	internal void AddTransporter(ITransporterUsageRecord record, bool addToCollection)
	{
		TransporterUsageItem transporter = new TransporterUsageItem(record, modelResults, GanttVisibility.Visible);
		summaryRange = summaryRange.Extend(transporter.StartTime).Extend(transporter.EndTime);
		hasTransporterUsages = true;
		if (addToCollection)
		{
			transporters.Add(transporter);
		}
		if (transporterLayer != null)
		{
			object layer = ((GetRidersVisibility() != ResourceGanttView.GanttViewTransporterRidersVisibility.Hidden) ? transporterRidersLayer : transporterLayer);
			transporter.SetUserReference(ganttView.AddTimeItemToLayer(layer, transporter, transporter.StartTime, transporter.EndTime));
		}
	}

	internal TransporterUsageItem FindTransporter(ITransporterUsageRecord record)
	{
		return transporters.FirstOrDefault((TransporterUsageItem item) => item.GetRecord() == record);
	}

	/// <summary>
	/// Clears the range layer, then draws one TimeRangeReport from start to end only when both are
	/// given; a missing bound leaves the layer empty. Without a range layer it does nothing.
	/// </summary>
	internal void RefreshRangeLayer(DateTime? start, DateTime? end)
	{
		if (rangeLayer != null)
		{
			ganttView.ClearLayer(rangeLayer);
			if (start.HasValue && end.HasValue)
			{
				TimeRangeReport report = new TimeRangeReport(null)
				{
					StartTime = start.Value,
					EndTime = end.Value
				};
				ganttView.AddTimeItemToLayer(rangeLayer, report, report.StartTime, report.EndTime);
			}
		}
	}

	/// <summary>
	/// Null when the row has no resource.
	/// </summary>
	internal bool? GetIsWorkSchedule()
	{
		return resource?.CapacityTypeIsWorkSchedule;
	}

	internal bool GetIsHighlighted()
	{
		return isHighlighted;
	}

	internal void SetIsHighlighted(bool value)
	{
		isHighlighted = value;
	}

	/// <summary>
	/// Named rows show risk only while highlighted; other rows show it whenever a risk layer is
	/// assigned.
	/// </summary>
	internal bool ShowsRisk()
	{
		if (rowName != null && !GetIsHighlighted())
		{
			return false;
		}
		return riskLayer != null;
	}

	public TimeRange GetSummaryTimeRange()
	{
		return summaryRange;
	}

	internal List<ResourceRow> GetChildRows()
	{
		return childRows;
	}

	internal List<TimelineRow> GetRowLinks()
	{
		return rowLinks;
	}

	public event PropertyChangedEventHandler PropertyChanged;

	private void OnPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	~ResourceRow()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Explicit disposal unsubscribes from resource renames, empties the item lists, disposes and
	/// nulls the two exception sources, and disposes each item collection. The finalizer path only
	/// sets the flag.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}
		if (disposing)
		{
			if (resource is INotifyPropertyChanged iNotifyPropertyChanged)
			{
				iNotifyPropertyChanged.PropertyChanged -= OnResourcePropertyChanged;
			}
			usages.Clear();
			hasUsages = false;
			stateBlocks.Clear();
			namedStateBlocks.Clear();
			capacityBlocks.Clear();
			constraints.Clear();
			hasTransporterUsages = false;
			transporters.Clear();
			if (workPeriodExceptions != null)
			{
				workPeriodExceptions.Dispose();
				workPeriodExceptions = null;
			}
			if (workDayExceptions != null)
			{
				workDayExceptions.Dispose();
				workDayExceptions = null;
			}
			foreach (ItemCollection item in disposables)
			{
				item.Dispose();
			}
		}
		disposed = true;
	}
}
/// <summary>
/// Drawable item for one resource state record, coloured by a light variant of its automatic state
/// name; open-ended records are drawn to the model end time.
/// </summary>
internal class StateBlock : ScheduleItemBase
{
	private readonly IResourceStateRecord record;

	private readonly IModelResults modelResults;

	internal StateBlock(IResourceStateRecord record, IModelResults modelResults)
		: base(record)
	{
		this.record = record;
		this.modelResults = modelResults;
	}

	public IResourceStateRecord GetRecord()
	{
		return record;
	}

	[Obfuscation(Exclude = true)]
	public DateTime StartTime => record.StartTime;

	[Obfuscation(Exclude = true)]
	public DateTime EndTime
	{
		get
		{
			if (record.EndTime == DateTime.MaxValue)
			{
				return modelResults.ModelEndTime;
			}
			return record.EndTime;
		}
	}

	[Obfuscation(Exclude = true)]
	[Browsable(false)]
	public override bool IsCompleted => record.EndTime != DateTime.MaxValue;

	internal override TooltipBuilder GetTooltipInfo()
	{
		return new TooltipBuilder(record, modelResults);
	}

	[Obfuscation(Exclude = true)]
	public override Color Color => StateColors.LightStateColor(record.AutoStateName);
}
