/*
 * Wraps one facility model for the add-in host: it builds the rows a property grid shows for it,
 * reports run state, time and progress from the active model's run clock, and imports tables into
 * this runner and the other runners of the same model. Almost every member reaches the model
 * through GetFacility(), so that object and its ParentFacility and ParentElement are the shared
 * state behind the grid rows, the edit checks and the imports. ImportTables holds the
 * inputCollection lock for its whole run, and IsRunLocked reads that same lock. The events keep
 * their handlers in private delegate fields that the Raise methods invoke, and each Raise method
 * does nothing while no handler is attached.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using AddInContexts;
using AgentModel;
using App.Collections;
using App.Containers;
using App.Diagnostics;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.ResourceLocations;
using App.Tables;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.Engine.Expressions.Instructions;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using ValueProviders;

namespace AddInRegistry;

internal sealed partial class ExperimentRunner : IGridObject, IReselectNotifier, IItemDescriptor, IUnitContext, INotifyPropertyChanged, IDisposable
{
	/// <summary>
	/// Handlers are stored in reselectHandlers, which RaiseReselected invokes with this runner as
	/// the argument.
	/// </summary>
	public event Action<IGridObject> Reselect
	{
		add
		{
			this.reselectHandlers += value;
		}
		remove
		{
			this.reselectHandlers -= value;
		}
	}

	/// <summary>
	/// The accessors store handlers in the changedHandlers field, so the AddReplacementRequested
	/// overload that takes an EventHandler&lt;IntValueEventArgs&gt; ends up there too.
	/// </summary>
	public event EventHandler<IntValueEventArgs> ReplacementRequested
	{
		add
		{
			this.changedHandlers += value;
		}
		remove
		{
			this.changedHandlers -= value;
		}
	}

	/// <summary>
	/// Fills the given list in place and returns that same list. The categories come first because
	/// every row needs a parent item. Risk Analysis, Compatibility and Portal Info are created with
	/// Advanced (ls3) as their parent, so they appear nested under Advanced. The model rows are
	/// added only when ShowModelProperties is on. The project saver's callback at the end runs in
	/// every case and sees the finished list.
	/// </summary>
	public GridItemList GetGridPropertyItemList(GridItemList propertyItems, PropertyGridContext propertyBagDefinition)
	{
		// The literal text "null" is what the read-only parent-name row shows when the facility
		// has no parent; otherwise that row shows the parent's name.
		string category = "null";
		if (this.GetFacility().ParentFacility != null)
		{
			category = this.GetFacility().ParentFacility.Name;
		}
		propertyItems.AddCategory(ResourceStrings.CategoryCommon());
		propertyItems.AddCategory(ResourceStrings.CategoryRuntime()).SetExpanded(false);
		PropertyGridItem ls = propertyItems.AddCategory(ResourceStrings.CategoryGeneral());
		PropertyGridItem ls2 = propertyItems.AddCategory(ResourceStrings.CategoryDetails());
		PropertyGridItem ls3 = propertyItems.AddCategory(ResourceStrings.CategoryAdvanced());
		ls3.SetExpanded(false);
		PropertyGridItem ls4 = PropertyGridItem.CreateCategory("Risk Analysis", null, ls3, null, false);
		propertyItems.Add(ls4);
		PropertyGridItem ls5 = PropertyGridItem.CreateCategory("Compatibility", null, ls3, null, false);
		ls5.SetExpanded(false);
		propertyItems.Add(ls5);
		PropertyGridItem ls6 = propertyItems.AddCategory(ResourceStrings.CategoryRunOptions());
		ls6.SetExpanded(false);
		PropertyGridItem ls7 = PropertyGridItem.CreateCategory("Portal Info", null, ls3, null, false);
		ls7.SetExpanded(false);
		propertyItems.Add(ls7);
		// The rows that can't be edited use an ignoring setter from DelegateCache and are then
		// marked read-only through propertyItems[Count - 1]. That index relies on Add appending at
		// the end, so each SetReadOnly call must stay directly after its own Add.
		if (this.GetOptions().ShowModelProperties())
		{
			propertyItems.Add(new PropertyGridItem(ResourceStrings.ModelNameLabel(), ls, this.GetFacility().Name, null, PropertyGridFeel.none, ResourceStrings.ModelNameHelp(), new GridPropertyBase<string>(() => this.GetModelName(), new Action<string>(this.SetModelName), new PropertyValidator<string>(this.CanRenameTo), null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.PortalLinkLabel(), ls7, null, string.Empty, PropertyGridFeel.none, ResourceStrings.PortalLinkLabel(), new GridPropertyBase<string>(() => this.GetPortalLink(), new Action<string>(DelegateCache.Instance.IgnoreName), null, null, null, null, null, null, null)));
			propertyItems[propertyItems.Count - 1].SetReadOnly(true);
			propertyItems.Add(new PropertyGridItem(ResourceStrings.PortalDescriptionLabel(), ls7, null, string.Empty, PropertyGridFeel.none, ResourceStrings.PortalDescriptionLabel(), new GridPropertyBase<string>(() => this.GetPortalDescription(), new Action<string>(DelegateCache.Instance.IgnoreLabel), null, null, null, null, null, null, null)));
			propertyItems[propertyItems.Count - 1].SetReadOnly(true);
			propertyItems.Add(new PropertyGridItem(ResourceStrings.ObjectClassLabel(), ls3, this.GetFacility().MyObjectClass, this.GetFacility().MyObjectClass, PropertyGridFeel.none, ResourceStrings.ObjectClassHelp(), new GridPropertyBase<ObjectClass>(() => this.GetObjectClass(), new Action<ObjectClass>(DelegateCache.Instance.IgnoreClass), null, null, null, null, null, null, null)));
			propertyItems[propertyItems.Count - 1].SetReadOnly(true);
			propertyItems.Add(new PropertyGridItem(ResourceStrings.ParentNameLabel(), ls3, category, category, PropertyGridFeel.none, ResourceStrings.ParentNameHelp(), new GridPropertyBase<string>(() => this.GetParentName(), new Action<string>(DelegateCache.Instance.IgnoreText), null, null, null, null, null, null, null)));
			propertyItems[propertyItems.Count - 1].SetReadOnly(true);
			propertyItems.Add(new PropertyGridItem(ResourceStrings.IconLabel(), ls2, this.Icon, this.GetIcon(this.GetFacility().MyObjectClass), PropertyGridFeel.none, ResourceStrings.IconHelp(), new GridPropertyBase<Image>(() => this.GetIconValue(), new Action<Image>(this.SetIcon), null, null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.AuthorLabel(), ls, this.GetFacility().Author, string.Empty, PropertyGridFeel.none, ResourceStrings.AuthorHelp(), new GridPropertyBase<string>(() => this.GetAuthor(), new Action<string>(this.SetAuthor), null, null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.VersionLabel(), ls2, this.GetFacility().Version, 0.0, PropertyGridFeel.none, ResourceStrings.VersionHelp(), new GridPropertyBase<double>(() => this.GetVersion(), new Action<double>(this.SetVersion), null, null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.UpdateCountLabel(), ls2, this.GetFacility().GetUpdateCount(), this.GetFacility().GetUpdateCount(), PropertyGridFeel.none, ResourceStrings.UpdateCountHelp(), new GridPropertyBase<int>(() => this.GetUpdateCountValue(), new Action<int>(DelegateCache.Instance.IgnoreCount), null, null, null, null, null, null, null)));
			propertyItems[propertyItems.Count - 1].SetReadOnly(true);
			propertyItems.Add(new PropertyGridItem(ResourceStrings.DescriptionLabel(), ls, this.GetFacility().Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.DescriptionHelp(), new GridPropertyBase<string>(() => this.GetDescription(), new Action<string>(this.SetDescription), null, null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.SecondaryNameLabel(), ls3, this.GetFacility().Name6(), string.Empty, PropertyGridFeel.none, ResourceStrings.SecondaryNameHelp(), new GridPropertyBase<string>(() => this.GetSecondaryName(), new Action<string>(this.SetSecondaryName), null, null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.SecondaryDescriptionLabel(), ls3, this.GetFacility().Description(), string.Empty, PropertyGridFeel.none, ResourceStrings.SecondaryDescriptionHelp(), new GridPropertyBase<string>(() => this.GetSecondaryDescription(), new Action<string>(this.SetSecondaryDescription), null, null, null, null, null, null, null)));
			// With no parent facility, the second value given to the Resource Logic row is false.
			// The row is editable only while CanEditResourceLogic returns true.
			bool vh = this.GetFacility().ParentFacility?.ResourceLogic ?? false;
			propertyItems.Add(new PropertyGridItem(ResourceStrings.ResourceLogicLabel(), ls3, this.GetFacility().ResourceLogic, vh, PropertyGridFeel.none, ResourceStrings.ResourceLogicHelp(), new GridPropertyBase<bool>(() => this.GetResourceLogic(), new Action<bool>(this.SetResourceLogic), null, null, null, null, () => this.CanEditResourceLogic(), null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.RunnableLabel(), ls3, this.IsEnabled(), this.GetFacility().DefaultRunnable, PropertyGridFeel.none, ResourceStrings.RunnableHelp(), new GridPropertyBase<bool>(() => this.GetRunnable(), new Action<bool>(this.SetRunnable), null, null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.LibraryVisibilityLabel(), ls3, this.GetFacility().GetVisibility(), LibraryVisibility.Always, PropertyGridFeel.list, ResourceStrings.LibraryVisibilityHelp(), new GridPropertyBase<LibraryVisibility>(() => this.GetLibraryVisibility(), new Action<LibraryVisibility>(this.SetLibraryVisibility), null, null, null, null, null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.LockedLabel(), ls3, this.GetFacility().IsLocked(), this.GetFacility().IsLocked(), PropertyGridFeel.none, ResourceStrings.LockedHelp(), new GridPropertyBase<bool>(() => this.GetModelLocked(), new Action<bool>(this.SetModelLocked), null, null, null, null, null, null, null)));
			// This row appears only when the facility is an AgentDefinition and the options allow
			// it. Other facility kinds never show it.
			if (this.GetFacility() is AgentDefinition && this.GetOptions().ShowFacilityViewOption())
			{
				propertyItems.Add(new PropertyGridItem("Has Facility View", ls3, this.SupportsFacilityView(), false, PropertyGridFeel.none, "Indicates whether an entity has a Facility view or not.", new GridPropertyBase<bool>(() => this.GetHasFacilityView(), new Action<bool>(this.SetHasFacilityView), null, null, null, null, null, null, null)));
			}
			propertyItems.Add(new PropertyGridItem(ResourceStrings.LoadActionLabel(), ls3, this.GetSettings().LoadAction, ModelLoadAction.None, PropertyGridFeel.list, ResourceStrings.LoadActionHelp(), new GridPropertyBase<ModelLoadAction>(() => this.GetLoadAction(), new Action<ModelLoadAction>(this.SetLoadAction), null, null, null, () => this.IsLoadActionVisible(), () => this.IsLoadActionEnabled(), null, null)));
			// The key is "UpdateInterval", but the grid shows "Update Interval" through
			// DisplayName. The time-units row below uses this item as its parent, so the units sit
			// under the interval.
			PropertyGridItem item = new PropertyGridItem("UpdateInterval", ls3, this.GetSettings().GetUpdateInterval(), 1.0, PropertyGridFeel.edit, ResourceStrings.UpdateIntervalHelp(), new GridPropertyBase<double>(() => this.GetUpdateIntervalValue(), new Action<double>(this.SetUpdateInterval), null, null, null, null, null, null, null))
			{
				DisplayName = "Update Interval"
			};
			propertyItems.Add(item);
			// The list of choices comes from GetTimeUnitNames. The current choice is the unit name
			// at the settings' time-unit index, and index 0 gives the second value.
			PropertyGridItem item2 = new PropertyGridItem("TimeUnits", item, UnitConverter.GetUnitName(UnitType.Time, this.GetSettings().GetTimeUnitIndex()), UnitConverter.GetUnitName(UnitType.Time, 0), PropertyGridFeel.list, ResourceStrings.TimeUnitsHelp(), new GridPropertyBase<string>(() => this.GetTimeUnits(), new Action<string>(this.SetTimeUnits), null, () => this.GetTimeUnitNames(), null, null, null, null, null))
			{
				DisplayName = "Units"
			};
			propertyItems.Add(item2);
			PropertyGridItem item3 = new PropertyGridItem(ResourceStrings.UpdateEnabledLabel(), ls3, this.GetSettings().IsUpdateEnabled(), true, PropertyGridFeel.none, ResourceStrings.UpdateEnabledHelp(), new GridPropertyBase<bool>(() => this.GetUpdateEnabled(), new Action<bool>(this.SetUpdateEnabled), null, null, null, null, null, null, null));
			propertyItems.Add(item3);
			if (this.GetOptions().ShowRiskAnalysis())
			{
				// DelegateCache.ValidateCount checks the entered count. According to the help
				// text, 0 leaves the limit to be chosen automatically.
				propertyItems.Add(new PropertyGridItem("Concurrent Replication Limit", ls4, this.GetSettings().GetReplicationLimit(), 0, PropertyGridFeel.none, "Specifies the maximum number of replications that will be run simultaneously.  The default value of 0 allows Dorvetec to determine this value.", new GridPropertyBase<int>(() => this.GetReplicationLimit(), new Action<int>(this.SetReplicationLimit), new PropertyValidator<int>(DelegateCache.Instance.ValidateCount), null, null, null, null, null, null)));
			}
			PropertyGridItem item4 = new PropertyGridItem(ResourceStrings.ReadOnlyLabel(), ls5, this.GetFacility().IsReadOnly(), true, PropertyGridFeel.list, ResourceStrings.ReadOnlyHelp(), new GridPropertyBase<bool>(() => this.GetReadOnlyFlag(), new Action<bool>(this.SetReadOnlyFlag), null, null, null, null, null, null, null));
			propertyItems.Add(item4);
			PropertyGridItem item5 = new PropertyGridItem(ResourceStrings.HiddenLabel(), ls5, this.GetFacility().IsHidden(), true, PropertyGridFeel.list, ResourceStrings.HiddenHelp(), new GridPropertyBase<bool>(() => this.GetHiddenFlag(), new Action<bool>(this.SetHiddenFlag), null, null, null, null, null, null, null));
			propertyItems.Add(item5);
			PropertyGridItem item6 = new PropertyGridItem(ResourceStrings.PinnedLabel(), ls5, this.GetFacility().IsPinned(), true, PropertyGridFeel.list, ResourceStrings.PinnedHelp(), new GridPropertyBase<bool>(() => this.GetPinnedFlag(), new Action<bool>(this.SetPinnedFlag), null, null, null, null, null, null, null));
			propertyItems.Add(item6);
			PropertyGridItem item7 = new PropertyGridItem(ResourceStrings.SealedLabel(), ls5, this.GetFacility().IsSealed(), false, PropertyGridFeel.list, ResourceStrings.SealedHelp(), new GridPropertyBase<bool>(() => this.GetSealedFlag(), new Action<bool>(this.SetSealedFlag), null, null, null, null, null, null, null));
			propertyItems.Add(item7);
			if (this.GetOptions().ShowEnabledOption())
			{
				PropertyGridItem item8 = new PropertyGridItem(ResourceStrings.EnabledLabel(), ls5, this.GetFacility().IsEnabled(), false, PropertyGridFeel.list, ResourceStrings.EnabledHelp(), new GridPropertyBase<bool>(() => this.GetEnabledFlag(), new Action<bool>(this.SetEnabledFlag), null, null, null, null, null, null, null));
				propertyItems.Add(item8);
			}
			// The Tolerance and Epsilon rows take this item as their parent. Whether each one
			// shows is decided by IsToleranceVisible and IsEpsilonVisible, so they can appear or
			// hide depending on the mode selected here.
			PropertyGridItem item9 = new PropertyGridItem(ResourceStrings.ComparisonModeLabel(), ls3, this.GetFacility().GetComparisonMode(), FloatingPointComparisonMode.Exact, PropertyGridFeel.list, ResourceStrings.ComparisonModeHelp(), new GridPropertyBase<FloatingPointComparisonMode>(() => this.GetComparisonMode(), new Action<FloatingPointComparisonMode>(this.SetComparisonMode), null, null, null, null, null, null, null));
			propertyItems.Add(item9);
			propertyItems.Add(new PropertyGridItem(ResourceStrings.ToleranceLabel(), item9, this.GetFacility().GetTolerance(), 1E-09, PropertyGridFeel.edit, ResourceStrings.ToleranceHelp(), new GridPropertyBase<double>(() => this.GetTolerance(), new Action<double>(this.SetTolerance), null, null, null, () => this.IsToleranceVisible(), null, null, null)));
			propertyItems.Add(new PropertyGridItem(ResourceStrings.EpsilonLabel(), item9, this.GetFacility().GetEpsilon(), 1E-12, PropertyGridFeel.edit, ResourceStrings.EpsilonHelp(), new GridPropertyBase<double>(() => this.GetEpsilon(), new Action<double>(this.SetEpsilon), null, null, null, () => this.IsEpsilonVisible(), null, null, null)));
		}
		// The parent element adds its own rows after the model rows, whatever ShowModelProperties
		// says. This needs ParentElement to exist already, which InitializeModelInstance arranges.
		if (this.IsEnabled())
		{
			this.GetFacility().ParentElement.GetGridPropertyItemList(propertyItems, propertyBagDefinition);
		}
		if (this.GetOptions().ShowModelProperties())
		{
			this.GetFacility().GetAdditionalProperties(propertyItems, propertyBagDefinition);
			if (this.GetOptions().ShowFrozenOption())
			{
				propertyItems.Add(new PropertyGridItem(ResourceStrings.FrozenLabel(), ls3, this.GetFacility().IsFrozen(), false, PropertyGridFeel.none, ResourceStrings.FrozenHelp(), new GridPropertyBase<bool>(() => this.GetFrozenFlag(), new Action<bool>(this.SetFrozenFlag), null, null, null, null, null, null, null)));
			}
			if (this.GetOptions().ShowStartOffset())
			{
				propertyItems.Add(new PropertyGridItem(ResourceStrings.StartOffsetLabel(), ls3, this.GetSettings().GetStartOffset(), 0.0, PropertyGridFeel.none, ResourceStrings.StartOffsetHelp(), new GridPropertyBase<double>(() => this.GetStartOffset(), new Action<double>(this.SetStartOffset), null, null, null, null, null, null, null)));
			}
			if (this.GetOptions().ShowRunOptions())
			{
				// Each of the three run-option rows shows the negation of its getter: interaction
				// enabled true is shown as false. Each row is read-only while IsLocked2 is true.
				PropertyGridItem item10 = new PropertyGridItem(ResourceStrings.InteractionLabel(), ls6, !this.GetInteractionEnabled(), true, PropertyGridFeel.none, ResourceStrings.InteractionHelp(), new GridPropertyBase<bool>(() => this.IsInteractionDisabled(), new Action<bool>(this.SetAnimationPaused), null, null, null, null, null, null, null));
				item10.SetReadOnly(this.IsLocked2());
				propertyItems.Add(item10);
				PropertyGridItem item11 = new PropertyGridItem(ResourceStrings.VerboseLabel(), ls6, !this.GetVerboseMode(), true, PropertyGridFeel.none, ResourceStrings.VerboseHelp(), new GridPropertyBase<bool>(() => this.IsNotSimulating(), new Action<bool>(this.SetStatisticsHidden), null, null, null, null, null, null, null));
				item11.SetReadOnly(this.IsLocked2());
				propertyItems.Add(item11);
				PropertyGridItem item12 = new PropertyGridItem(ResourceStrings.AutoRunLabel(), ls6, !this.GetAutoRun(), true, PropertyGridFeel.none, ResourceStrings.AutoRunHelp(), new GridPropertyBase<bool>(() => this.IsNotSuspended(), new Action<bool>(this.SetTraceDisabled), null, null, null, null, null, null, null));
				item12.SetReadOnly(this.IsLocked2());
				propertyItems.Add(item12);
			}
			// This free-text row appears only while the options report ProcessState.Cancelled. It
			// shows the label field and writes through SetModelNote.
			if (this.GetOptions().GetState() == ProcessState.Cancelled)
			{
				propertyItems.Add(new PropertyGridItem("Scheduler ViewConfig", ls3, this.label, string.Empty, PropertyGridFeel.multilineedit, "This is very dangerous. Do not type anything in here.", new GridPropertyBase<string>(() => this.GetModelNote(), new Action<string>(this.SetModelNote), null, null, null, null, null, null, null)));
			}
		}
		this.GetFacility().GetProjectSaver().AfterBuildGridPropertyItemsCallback(propertyItems);
		return propertyItems;
	}

	/// <summary>
	/// Passes the environment to the project saver's EnteringModelCallback and does nothing else
	/// here.
	/// </summary>
	public void RegisterEnvironment(ModelAddInEnvironment environment)
	{
		this.GetFacility().GetProjectSaver().EnteringModelCallback(environment);
	}

	/// <summary>
	/// Creates the parent element only once. It is built from the facility's name and cast to
	/// AttachedObjectType, so the cast throws if CreateInstance returns another type. Later calls
	/// leave the existing element and its property group as they are.
	/// </summary>
	public void InitializeModelInstance()
	{
		if (this.GetFacility().ParentElement == null)
		{
			this.GetFacility().ParentElement = (AttachedObjectType)this.GetFacility().CreateInstance(this.GetFacility().Name);
			this.GetFacility().ParentElement.propertyGroup.Initialize();
		}
	}

	/// <summary>
	/// Both overloads return false when there is no edit target or no parent facility, whatever the
	/// compatibility check would say. Otherwise the parent facility decides.
	/// </summary>
	public bool CanEdit(FacilityModel entity, ExportChoice direction = ExportChoice.Member0)
	{
		return this.editTarget != null && this.GetFacility().ParentFacility != null && this.GetFacility().ParentFacility.IsCompatibleWith(entity, direction);
	}

	public bool CanEdit(Guid sourceId, int sourceOutputConnectorIndex, ExportChoice direction = ExportChoice.Member0)
	{
		return this.editTarget != null && this.GetFacility().ParentFacility != null && this.GetFacility().ParentFacility.IsCompatibleScope(sourceId, sourceOutputConnectorIndex, direction);
	}

	/// <summary>
	/// Subscribes the entity as a child only when CanEdit allows it. When it doesn't, the call does
	/// nothing and reports nothing to the caller.
	/// </summary>
	public void ApplyChange(FacilityModel entity, ExportChoice direction = ExportChoice.Member0)
	{
		if (this.CanEdit(entity, direction))
		{
			this.GetFacility().SubscribeChild(entity);
		}
	}

	/// <summary>
	/// Points each connector at the definition the registry resolves for it. If that differs from
	/// the current one, the connector is switched over. If it is the same, the node is added to
	/// that definition's instances, unless it is already listed (so there are no duplicates) or the
	/// definition IsJustAFactory. The casts throw InvalidCastException when the types don't match.
	/// </summary>
	public void SyncEntries()
	{
		foreach (FacilityNode node in this.GetFacility().Connectors)
		{
			NodeObject nodeObject = (NodeObject)this.GetFacility().GetDefinitionRegistry().Resolve((FacilityModel)node.definition);
			if (node.definition != nodeObject)
			{
				node.ChangeDefinition(nodeObject);
			}
			else if (!nodeObject.GetInstances().Contains(node) && !nodeObject.IsJustAFactory)
			{
				nodeObject.GetInstances().Add(node);
			}
		}
	}

	public string GetGridObjectClassName()
	{
		// The object class's ToString result is put into the format string taken from resources.
		return string.Format(ResourceStrings.ClassNameFormat(), this.GetFacility().MyObjectClass.ToString());
	}

	public string GetGridObjectDescription()
	{
		return ResourceStrings.ObjectDescription();
	}

	public string GetGridObjectInstanceName()
	{
		return this.Name;
	}

	private void RaiseReselected()
	{
		if (this.reselectHandlers != null)
		{
			this.reselectHandlers(this);
		}
	}

	/// <summary>
	/// The checks run in a fixed order and the first match wins. A held closeGate beats everything.
	/// Running gives Member1. A finished clock gives Member5 even if IsRunEnding would also be
	/// true. An initialized runner whose clock hasn't started gives Member2. Everything else gives
	/// Member3.
	/// </summary>
	public ReplicationState GetRunState()
	{
		if (this.closeGate.IsHeld())
		{
			return ReplicationState.Member0;
		}
		if (this.IsRunning2())
		{
			return ReplicationState.Member1;
		}
		if (!this.IsInitialized())
		{
			return ReplicationState.Member4;
		}
		// A null ActiveModel counts as not finished here and as not started below.
		if (this.ActiveModel?.GetRunClock().IsFinished() ?? false)
		{
			return ReplicationState.Member5;
		}
		if (this.IsRunEnding())
		{
			return ReplicationState.Member1;
		}
		if (!(this.ActiveModel?.GetRunClock().HasStarted() ?? false))
		{
			return ReplicationState.Member2;
		}
		return ReplicationState.Member3;
	}

	/// <summary>
	/// Returns NaN while there is no active model or IsRunning2 is true, so callers must test with
	/// double.IsNaN instead of comparing with ==.
	/// </summary>
	public double GetSimulatedTime()
	{
		if (this.ActiveModel == null || this.IsRunning2())
		{
			return double.NaN;
		}
		return this.ActiveModel.GetRunClock().CurrentTime();
	}

	/// <summary>
	/// Uses DateTime.MinValue as the no-value result under the same conditions as GetSimulatedTime.
	/// Otherwise it returns the clock's current date and time.
	/// </summary>
	public DateTime GetRunStartTime()
	{
		if (this.ActiveModel == null || this.IsRunning2())
		{
			return DateTime.MinValue;
		}
		return this.ActiveModel.GetRunClock().CurrentDateTime();
	}

	/// <summary>
	/// In neural-network training-data mode the percent is scaled down: a percent of 40 gives 0.4.
	/// While IsRunning2 is true, GetProgress is returned. With no active model the result is NaN,
	/// and with an infinite clock it is +Infinity. Otherwise it is current time over end time: 30
	/// over 120 gives 0.25. An end time of 0 gives infinity, or NaN when the current time is also
	/// 0.
	/// </summary>
	public float GetProgressRatio()
	{
		if (this.ActiveModel?.GetRunMode() == RunMode.GenerateNeuralNetworkTrainingData)
		{
			return (float)NumericUtils.GetPercent(this) / 100f;
		}
		if (this.IsRunning2())
		{
			return this.GetProgress();
		}
		if (this.ActiveModel == null)
		{
			return float.NaN;
		}
		if (this.ActiveModel.GetRunClock().IsInfinite())
		{
			return float.PositiveInfinity;
		}
		return (float)this.ActiveModel.GetRunClock().CurrentTime() / (float)this.ActiveModel.GetRunClock().EndTime();
	}

	/// <summary>
	/// Passes the change kind to the edit target. With no edit target the change is dropped without
	/// any notice.
	/// </summary>
	public void AddItemFilter(FacilityModel.ChangeKind change)
	{
		if (this.editTarget != null)
		{
			this.editTarget.Update(change);
		}
	}

	/// <summary>
	/// The settings are the DateParser held in the itemDescriptor field, and GetRunSetup returns
	/// this same object.
	/// </summary>
	public DateParser GetSettings()
	{
		return this.itemDescriptor;
	}

	/// <summary>The run setup (start time, run length, units) under the name the status charts read it by.</summary>
	public DateParser GetRunSetup() => GetSettings();

	/// <summary>
	/// This reports the lock that ImportTables enters, so it reads as held while an import is under
	/// way.
	/// </summary>
	public bool IsRunLocked()
	{
		return this.inputCollection.IsHeld();
	}

	/// <summary>
	/// Returns Loaded without importing anything while IsRunning2 is true. Otherwise it runs this
	/// facility, then every other runner that passes IsOtherUnlocked, with each run inside its own
	/// execution guard. A failure doesn't stop the loop: with three runners where the second fails,
	/// the third still runs and the result is Failed.
	/// </summary>
	public LoadState ImportTables(Table2.ColumnRole columnRole, int replicationNumber = 1, RunMode? usingRunMode = null, bool verifyProject = true, Action<Table2> onTableImportStarted = null, Action<Table2, LoadState> onTableImportCompleted = null)
	{
		LoadState result = LoadState.Loaded;
		if (this.IsRunning2())
		{
			return result;
		}
		// The inputCollection scope covers this runner and all the other runners, so IsRunLocked
		// stays true until every import has finished.
		using (UpdateLock.UpdateScope scope = this.inputCollection.Enter())
		{
			using (this.GetFacility().GetExecutionGuardScope())
			{
				if (this.GetFacility().RunModel(columnRole, replicationNumber, usingRunMode, verifyProject, onTableImportStarted, onTableImportCompleted) == LoadState.Failed)
				{
					result = LoadState.Failed;
				}
			}
			if (this.Model != null && this.Model.Runners != null)
			{
				foreach (ExperimentRunner runner in this.Model.Runners.Where(this.IsOtherUnlocked))
				{
					using (runner.GetFacility().GetExecutionGuardScope())
					{
						if (runner.GetFacility().RunModel(columnRole, replicationNumber, usingRunMode, verifyProject, onTableImportStarted, onTableImportCompleted) == LoadState.Failed)
						{
							result = LoadState.Failed;
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// A message is logged only when the export reports Complete and the message isn't blank. An
	/// incomplete export logs nothing here, and the same holds in ExportAfterRun.
	/// </summary>
	private void ExportBeforeRun()
	{
		ExportResult exportResult = this.GetFacility().ExportTables((TableExportReason)3, null, null, null, null, null, null, null, null, null, null, null);
		if (exportResult.Complete && !string.IsNullOrWhiteSpace(exportResult.Message))
		{
			this.RaiseLogged(exportResult.Message);
		}
	}

	private void ExportAfterRun()
	{
		ExportResult exportResult = this.GetFacility().ExportTables((TableExportReason)4, null, null, null, null, null, null, null, null, null, null, null);
		if (exportResult.Complete && !string.IsNullOrWhiteSpace(exportResult.Message))
		{
			this.RaiseLogged(exportResult.Message);
		}
	}

	/// <summary>
	/// Asks the runStarting handlers first. They share one CancelEventArgs that starts as false,
	/// and the run is refused if Cancel is true after they all return. Only for the two
	/// operational-planning modes does the autosave callback run next, and a false result from it
	/// also refuses the run. A cancelled run therefore never reaches the autosave callback.
	/// </summary>
	private bool ConfirmRun(RunMode requestedRunMode)
	{
		if (this.runStarting != null)
		{
			CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
			this.runStarting(this, cancelEventArgs);
			if (cancelEventArgs.Cancel)
			{
				return false;
			}
		}
		if ((requestedRunMode == RunMode.OperationalPlanningMode || requestedRunMode == RunMode.OperationalPlanningModeWithAnimation) && !this.GetFacility().GetProjectSaver().AutosavingStartingCallback((IDravoTra)this.Model, (IModel)this.GetFacility()))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Adds a handler told each time a new run has been built and reset.
	/// </summary>
	public void AddReplacementRequested(EventHandler value)
	{
		// This overload goes to the runFinished field, and RaiseRunCompleted invokes that field
		// with EventArgs.Empty.
		this.runFinished += value;
	}

	public void RemoveReplacementRequested(EventHandler value)
	{
		this.runFinished -= value;
	}

	/// <summary>
	/// Goes through the ReplacementRequested event accessor, so the handler lands in
	/// changedHandlers.
	/// </summary>
	public void AddReplacementRequested(EventHandler<IntValueEventArgs> value)
	{
		this.ReplacementRequested += value;
	}

	public void RemoveReplacementRequested(EventHandler<IntValueEventArgs> value)
	{
		this.ReplacementRequested -= value;
	}

	/// <summary>
	/// Adds a handler told of each warning a run of this model reports.
	/// </summary>
	public void AddCompleted(ExperimentHandler value)
	{
		// Handlers go into warningReported. RaiseCompleted passes them the SimulationRun and the
		// WarningEventArgs unchanged.
		this.warningReported += value;
	}

	internal void RaiseCompleted(SimulationRun run, WarningEventArgs args)
	{
		if (this.warningReported != null)
		{
			this.warningReported(run, args);
		}
	}

	private void RaiseRunCompleted()
	{
		if (this.runFinished != null)
		{
			this.runFinished(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A plain flag that only SetLocked changes. It is separate from IsLocked2, which is what the
	/// run-option rows check.
	/// </summary>
	public bool IsLocked()
	{
		return this.isLocked;
	}

	public void SetLocked(bool locked)
	{
		this.isLocked = locked;
	}

	/// <summary>
	/// Readonly, so one instance lasts as long as the runner does, and every caller of
	/// GetImportState shares it across imports.
	/// </summary>
	private readonly ImportState importState = new ImportState();

	/// <summary>The import state the runner keeps between imports; DataImporter resets it before each import.</summary>
	public ImportState GetImportState() => this.importState;

	/// <summary>
	/// The import progress kept between imports. Nothing in the tree records progress into it
	/// yet, so Reset has nothing to clear.
	/// </summary>
	public class ImportState
	{
		public void Reset()
		{
		}
	}
}
