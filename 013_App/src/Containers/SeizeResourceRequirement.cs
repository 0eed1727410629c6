/*
 * Holds one resource requirement of a seize or release request: which objects may be taken, how
 * many, how many units of each, and how candidates are filtered, ranked and moved. Configure or
 * ConfigureDirect must run first, since they set the run space context and the settings that every
 * later call reads. During the run, CollectAllocations lists candidate objects, and the selection,
 * efficiency, reservation and move-priority methods evaluate expressions against each candidate.
 * The counting methods keep lazily filled caches and the held-units map built from the node's
 * seizure records. ResetCache clears the counts between evaluations, and Reset clears everything
 * so the instance can be reused.
 */
using App.Bindings;

namespace Containers
{
	internal class SeizeResourceRequirement
	{
		private bool recordResourceCost;

		private Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod perUseCostAccrualMethod;

		private App.Facility.ProcessFlow onCapacityChangedProcess;

		private string resourceLabel;

		private App.Expressions2.ListReference2 resourceList;

		/// <summary>
		/// Read-only view over resourceItemList, created once in the constructor; items added to
		/// the list later by Configure or ConfigureDirect are read through this view.
		/// </summary>
		private readonly Resources.ReadOnlyList<App.Expressions2.ConstraintFilter> resourceItems;

		/// <summary>
		/// List items that passed IsValidListItem, in list order; an object listed twice stays here
		/// twice, unlike in resourceItemsByObject.
		/// </summary>
		private readonly System.Collections.Generic.List<App.Expressions2.ConstraintFilter> resourceItemList = new System.Collections.Generic.List<App.Expressions2.ConstraintFilter>();

		/// <summary>
		/// Cached result of GetRawResourceCount; null means not yet computed. It is cleared by
		/// ResetCache and Reset.
		/// </summary>
		private System.Nullable<int> rawResourceCount;

		/// <summary>
		/// Cached result of GetResourceCount; for Deficient quantities it depends on heldUnits, so
		/// ResetCache clears it together with refreshing those units.
		/// </summary>
		private System.Nullable<int> resourceCount;

		private App.Inventory.ConstraintLogicRunSpace2 seizeStep;

		private AutoCompleteProviders.IRunSpaceContext runSpaceContext;

		private Dorvetec.DorvetecEnums.ObjectSeizeType seizeType;

		private App.Facility.ObjectRunSpace parentObject;

		/// <summary>
		/// Maps each listed object to the first list item that named it, so TryGetResourceItem can
		/// find the item by object.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<App.Facility.ObjectRunSpace, App.Expressions2.ConstraintFilter> resourceItemsByObject = new System.Collections.Generic.Dictionary<App.Facility.ObjectRunSpace, App.Expressions2.ConstraintFilter>();

		/// <summary>
		/// Per-object cache of the floored units-per-resource value before held units are
		/// subtracted. A null resource is never cached.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<App.Facility.ObjectRunSpace, int> unitsPerResourceCache = new System.Collections.Generic.Dictionary<App.Facility.ObjectRunSpace, int>();

		private ResolvedSlot<App.Storage.ExpressionProperty> numberOfResources;

		private ResolvedSlot<App.Storage.ExpressionProperty> unitsPerResource;

		private readonly SeizeRequest request;

		private Dorvetec.DorvetecEnums.SeizeRequestVisitType requestVisitType;

		private App.Containers.TransferNode destinationNode;

		private Dorvetec.DorvetecEnums.SeizeSelectionGoal selectionGoal;

		private int randomStreamNumber;

		private ResolvedSlot<App.Storage.ExpressionProperty> selectionCondition;

		/// <summary>
		/// Tri-state: null means not yet tested, false means the selection condition is absent or
		/// fails with an empty filter, so every candidate passes. The other *Applies fields follow
		/// the same pattern.
		/// </summary>
		private System.Nullable<bool> selectionConditionApplies;

		private ResolvedSlot<App.Storage.ExpressionProperty> selectionValueExpression;

		private int referenceId;

		private ResolvedSlot<App.Storage.ExpressionProperty> resourceEfficiency;

		private System.Nullable<bool> resourceEfficiencyApplies;

		private Dorvetec.DorvetecEnums.ObjectReleaseOrder releaseOrder;

		private ResolvedSlot<App.Storage.ExpressionProperty> keepReservedCondition;

		private ResolvedSlot<App.Storage.ExpressionProperty> reservationTimeout;

		private System.Nullable<bool> reservationTimeoutApplies;

		private App.Facility.ProcessFlow onSeizedProcess;

		private App.Facility.ProcessFlow onReleasedProcess;

		private ResolvedSlot<App.Storage.ExpressionProperty> movePriority;

		private System.Nullable<bool> movePriorityApplies;

		private Dorvetec.Engine.Resources.QuantityType quantity;

		/// <summary>
		/// Units this requirement already holds per target object, summed over the matching seizure
		/// records by RefreshHeldUnits.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<App.Facility.ObjectRunSpace, int> heldUnits = new System.Collections.Generic.Dictionary<App.Facility.ObjectRunSpace, int>();

		/// <summary>
		/// The request supplies the node, holder, selection and filter type that
		/// IsMatchingAllocation compares against, and the resource context used when there is no
		/// seize step.
		/// </summary>
		public SeizeResourceRequirement(SeizeRequest request)
		{
			this.request = request;
			this.resourceItems = Resources.ItemSetFactory.A<App.Expressions2.ConstraintFilter>(this.resourceItemList);
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected SeizeRequest Context()
		{
			return this.request;
		}

		/// <summary>
		/// Rebuilds heldUnits from the seizure records first, so the returned list reflects the
		/// current records; the caller gets a new list, not the dictionary's key view.
		/// </summary>
		public System.Collections.Generic.List<App.Facility.ObjectRunSpace> GetHeldObjects(bool checkCondition = true)
		{
			this.RefreshHeldUnits(checkCondition);
			return new System.Collections.Generic.List<App.Facility.ObjectRunSpace>(this.heldUnits.Keys);
		}

		/// <summary>
		/// Decides whether an existing seizure belongs to this requirement. It checks the seized
		/// node first, then the holder for Token filters and the selection for Task filters, and
		/// then the rule for the seize type. With checkCondition false, the selection condition is
		/// skipped and only identity is compared.
		/// </summary>
		public bool IsMatchingAllocation(ResourceSeizure seizure, bool checkCondition = true)
		{
			if (!object.ReferenceEquals(seizure.SeizedResource(), this.Context().Node))
			{
				return false;
			}
			if (this.Context().FilterType == Dorvetec.DorvetecEnums.ResourcesFilterType.Token && !object.ReferenceEquals(seizure.Queue(), this.Context().Holder))
			{
				return false;
			}
			if (this.Context().FilterType == Dorvetec.DorvetecEnums.ResourcesFilterType.Task && !object.ReferenceEquals(seizure.ValidEntity(), this.Context().Selection))
			{
				return false;
			}
			// A seize type outside these three cases falls through and counts as a match once the
			// node, holder and selection checks pass.
			switch (this.SeizeType())
			{
			case Dorvetec.DorvetecEnums.ObjectSeizeType.ParentObject:
				if (!object.ReferenceEquals(seizure.TargetResource(), this.ParentObject()))
				{
					return false;
				}
				// ParentObject requirements have no list item, so the condition is tested with the
				// empty filter.
				if (checkCondition && !this.PassesSelectionCondition(seizure.TargetResource(), global::App.Expressions2.ConstraintFilter.Empty))
				{
					return false;
				}
				break;
			case Dorvetec.DorvetecEnums.ObjectSeizeType.Specific:
				// A Specific requirement also matches seizures of population members whose
				// population parent is the configured object.
				if (!object.ReferenceEquals(seizure.TargetResource(), this.ParentObject()))
				{
					if (!seizure.TargetResource().IsAgentPopulationMember)
					{
						return false;
					}
					// A population member whose GetHierarchicalDisplayName().A() is not the
					// configured object does not match; only the member's own entry or this
					// population route can succeed.
					if (!object.ReferenceEquals((seizure.TargetResource() as AgentModel.Agent2).GetHierarchicalDisplayName().A(), this.ParentObject()))
					{
						return false;
					}
				}
				if (checkCondition && !this.PassesSelectionCondition(seizure.TargetResource(), global::App.Expressions2.ConstraintFilter.Empty))
				{
					return false;
				}
				break;
			case Dorvetec.DorvetecEnums.ObjectSeizeType.FromList:
			{
				App.Expressions2.ConstraintFilter filter;
				// TryGetResourceItem also accepts population members whose parent is listed, and
				// the item it returns is then used as the filter for the condition test.
				if (!this.TryGetResourceItem(seizure.TargetResource(), out filter))
				{
					return false;
				}
				// When the request waits for capacity, the seizure's state must also equal the
				// configured resource list.
				if (this.Context().WaitsForCapacity && !seizure.State().Equals(this.ResourceList()))
				{
					return false;
				}
				if (checkCondition && !this.PassesSelectionCondition(seizure.TargetResource(), filter))
				{
					return false;
				}
				break;
			}
			}
			return true;
		}

		/// <summary>
		/// Call between evaluations so counts and unit values are re-read from their expressions.
		/// Deficient quantities depend on units already held, so their heldUnits map is rebuilt
		/// with the condition check enabled.
		/// </summary>
		internal void ResetCache()
		{
			this.rawResourceCount = null;
			this.resourceCount = null;
			this.unitsPerResourceCache.Clear();
			if (this.Quantity() == Dorvetec.Engine.Resources.QuantityType.Deficient)
			{
				this.RefreshHeldUnits(true);
			}
		}

		/// <summary>
		/// Fills the caller's list with one candidate per object that could satisfy this
		/// requirement. The list is cleared first, so stale entries from an earlier call never
		/// remain. ParentObject and Specific yield the single configured object, and FromList
		/// yields one entry per valid list item, using that item as the candidate's filter.
		/// </summary>
		internal void CollectAllocations(ref System.Collections.Generic.List<ConstraintCandidate> candidates)
		{
			candidates.Clear();
			switch (this.SeizeType())
			{
			case Dorvetec.DorvetecEnums.ObjectSeizeType.Specific:
			case Dorvetec.DorvetecEnums.ObjectSeizeType.ParentObject:
				this.AddCandidates(ref candidates, this.ParentObject(), global::App.Expressions2.ConstraintFilter.Empty);
				return;
			case Dorvetec.DorvetecEnums.ObjectSeizeType.FromList:
				// Goes through the read-only view in list order, so an object listed twice yields
				// candidates twice.
				using (Resources.ReadOnlyList<App.Expressions2.ConstraintFilter>.ItemEnumerator enumerator = this.ResourceItems().A())
				{
					while (enumerator.MoveNext())
					{
						App.Expressions2.ConstraintFilter item = enumerator.Current;
						this.AddCandidates(ref candidates, item.A(), item);
					}
				}
				return;
			}
		}

		/// <summary>
		/// Adds the resource, or each population member when the resource is a static population
		/// parent, in place of the parent itself. Each candidate's index is the list length at the
		/// moment of adding, so indices run 0, 1, 2 across all calls for one list. For example, a
		/// list item for a population of three members followed by a plain object yields indices
		/// 0–2 for the members and 3 for the object.
		/// </summary>
		private void AddCandidates(ref System.Collections.Generic.List<ConstraintCandidate> candidates, App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter)
		{
			if (resource.IsAgentPopulationStaticParent)
			{
				using (Resources.ReadOnlyList<AgentModel.Agent2>.ItemEnumerator enumerator = (resource as AgentModel.Agent2).GetHierarchicalDisplayName().Members.A())
				{
					while (enumerator.MoveNext())
					{
						AgentModel.Agent2 agent = enumerator.Current;
						candidates.Add(new ConstraintCandidate(agent, filter, double.NaN, false, false, candidates.Count, 0));
					}
					return;
				}
			}
			candidates.Add(new ConstraintCandidate(resource, filter, double.NaN, false, false, candidates.Count, 0));
		}

		/// <summary>
		/// Decides in three steps whether a resource may be chosen. If the condition does not apply
		/// at all (no expression, or false with the empty filter), every resource passes. If a
		/// non-empty filter fails the condition's filter test, the resource also passes. Otherwise
		/// the expression is evaluated for the resource and must be greater than zero. A condition
		/// evaluating to 0.5 passes; 0 or -1 fails.
		/// </summary>
		public bool PassesSelectionCondition(App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter)
		{
			// The chain yields null when the resource is null or no profiler is attached, and then
			// no scope is opened; the finally block disposes the scope whenever one exists.
			System.Nullable<Resources.PerformanceMonitor.ProfilerScope> scope = resource?.GetTimeSource().Profiler?.Begin("Checking selection condition (" + resource.HierarchicalName + ")", resource.Definition);
			bool result;
			try
			{
				if (!this.selectionConditionApplies.HasValue)
				{
					// Evaluated once per configuration and kept until Reset, so a condition that
					// changes during the run is not re-tested at this level.
					this.selectionConditionApplies = new System.Nullable<bool>((this.selectionCondition.HasValue() && this.selectionCondition.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, global::App.Expressions2.ConstraintFilter.Empty, this.referenceId)));
				}
				System.Nullable<bool> applies = this.selectionConditionApplies;
				bool flag = false;
				if (applies.GetValueOrDefault() == flag & applies.HasValue)
				{
					result = true;
				}
				else if (!filter.Equals(global::App.Expressions2.ConstraintFilter.Empty) && !this.selectionCondition.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, filter, this.referenceId))
				{
					result = true;
				}
				else
				{
					result = ((double)this.selectionCondition.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, resource, filter, this.referenceId) > 0.0);
				}
			}
			finally
			{
				if (scope.HasValue)
				{
					scope.GetValueOrDefault().Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a ranking value for a candidate. Value goals evaluate the selection expression,
		/// or use 0 when there is none. Distance goals measure to the destination node or to the
		/// requesting node. Random takes its value from the run's random streams. Largest goals are
		/// negated, so values 5 and 8 become -5 and -8 and their order is reversed. Any other goal,
		/// and any NaN result, yields positive infinity.
		/// </summary>
		public double GetSelectionValue(App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter)
		{
			double num = double.PositiveInfinity;
			Dorvetec.DorvetecEnums.SeizeSelectionGoal seizeSelectionGoal = this.SelectionGoal();
			if (seizeSelectionGoal != Dorvetec.DorvetecEnums.SeizeSelectionGoal.SmallestValue && seizeSelectionGoal != Dorvetec.DorvetecEnums.SeizeSelectionGoal.LargestValue)
			{
				if (seizeSelectionGoal != Dorvetec.DorvetecEnums.SeizeSelectionGoal.SmallestDistance && seizeSelectionGoal != Dorvetec.DorvetecEnums.SeizeSelectionGoal.LargestDistance)
				{
					if (seizeSelectionGoal == Dorvetec.DorvetecEnums.SeizeSelectionGoal.Random)
					{
						// The requesting node is cast to ElementRunSpace to reach the simulation
						// run, whose stream selected by RandomStreamNumber and randomness-disabled
						// flag feed the draw.
						AddInRegistry.SimulationRun run = ((App.Elements.ElementRunSpace)this.Context().Node).GetRunSpaceContext();
						num = run.GetRandomStreams().A(this.RandomStreamNumber()).A(0.0, 1.0, run.GetRandomnessDisabled());
					}
				}
				else
				{
					// DestinationNode falls back to a traveling entity's outgoing node. So the
					// distance is a path distance whenever either a destination was configured or
					// the requester is a traveling entity with an outgoing node.
					num = ((this.DestinationNode() == null) ? resource.DistanceToRunSpace(this.Context().Node) : resource.GetShortestPathDistanceToNode(this.DestinationNode()));
					if (this.SelectionGoal() == Dorvetec.DorvetecEnums.SeizeSelectionGoal.LargestDistance)
					{
						num *= -1.0;
					}
				}
			}
			else
			{
				num = ((!this.selectionValueExpression.HasValue()) ? 0.0 : ((double)this.selectionValueExpression.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, resource, filter, this.referenceId)));
				if (this.SelectionGoal() == Dorvetec.DorvetecEnums.SeizeSelectionGoal.LargestValue)
				{
					num *= -1.0;
				}
			}
			if (double.IsNaN(num))
			{
				num = double.PositiveInfinity;
			}
			return num;
		}

		/// <summary>
		/// Returns NaN when no efficiency applies to this resource: the expression is absent, fails
		/// with the empty filter, or fails the non-empty filter's test. Otherwise it returns the
		/// evaluated value. A negative value is reported through ErrorReporter but still returned
		/// unchanged, so callers can receive, for example, -0.5.
		/// </summary>
		public double GetResourceEfficiency(App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter)
		{
			if (!this.resourceEfficiencyApplies.HasValue)
			{
				this.resourceEfficiencyApplies = new System.Nullable<bool>((this.resourceEfficiency.HasValue() && this.resourceEfficiency.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, global::App.Expressions2.ConstraintFilter.Empty, this.referenceId)));
			}
			System.Nullable<bool> applies = this.resourceEfficiencyApplies;
			bool flag = false;
			if (applies.GetValueOrDefault() == flag && applies.HasValue)
			{
				return double.NaN;
			}
			if (!filter.Equals(global::App.Expressions2.ConstraintFilter.Empty) && !this.resourceEfficiency.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, filter, this.referenceId))
			{
				return double.NaN;
			}
			double num = (double)this.resourceEfficiency.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, resource, filter, this.referenceId);
			if (num < 0.0)
			{
				ErrorReporter.Report(this.runSpaceContext, this.resourceEfficiency.GetValue(), string.Format(AddInContexts.ResourceStrings.ln(), num.ToString(), string.Empty, this.resourceEfficiency.GetValue().bD()));
			}
			return num;
		}

		/// <summary>
		/// Returns false, with an infinite timeout, when the keep-reserved condition is absent or
		/// evaluates to zero or less. If the timeout expression does not apply to this resource,
		/// the reservation is kept with an infinite timeout. Otherwise the timeout is evaluated,
		/// and the result is true only for a positive timeout. So 5 gives true with 5, while 0
		/// gives false with 0.
		/// </summary>
		public bool TryGetReservationTimeout(App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter, out double timeout)
		{
			timeout = double.PositiveInfinity;
			if (!(this.keepReservedCondition.HasValue() && (double)this.keepReservedCondition.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, resource, filter, this.referenceId) > 0.0))
			{
				return false;
			}
			if (!this.reservationTimeoutApplies.HasValue)
			{
				this.reservationTimeoutApplies = new System.Nullable<bool>((this.reservationTimeout.HasValue() && this.reservationTimeout.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, global::App.Expressions2.ConstraintFilter.Empty, this.referenceId)));
			}
			System.Nullable<bool> applies = this.reservationTimeoutApplies;
			bool flag = false;
			if (applies.GetValueOrDefault() == flag && applies.HasValue)
			{
				return true;
			}
			if (!filter.Equals(global::App.Expressions2.ConstraintFilter.Empty) && !this.reservationTimeout.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, filter, this.referenceId))
			{
				return true;
			}
			timeout = (double)this.reservationTimeout.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, resource, filter, this.referenceId);
			if (timeout < 0.0)
			{
				AddInRegistry.SimulationRun run = ((App.Elements.ElementRunSpace)this.Context().Node).GetRunSpaceContext();
				// The negative timeout is shown in the run's time units with the unit label
				// appended, and the out value keeps the raw negative number.
				ErrorReporter.Report(this.runSpaceContext, string.Format(AddInContexts.ResourceStrings.ln(), run.ConvertUnits(timeout, Dorvetec.DorvetecEnums.UnitType.Time).ToString(), run.GetUnitLabel(Dorvetec.DorvetecEnums.UnitType.Time) + " ", this.reservationTimeout.GetValue().bD()));
			}
			return timeout > 0.0;
		}

		/// <summary>
		/// Uses the move-priority expression when it applies to this resource and filter. Otherwise
		/// it falls back to the requesting node's GetNameWithDisplay().GetValue() when that node is
		/// a TravelingEntity, and to 0 for any other node.
		/// </summary>
		public double GetMovePriority(App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter)
		{
			if (!this.movePriorityApplies.HasValue)
			{
				this.movePriorityApplies = new System.Nullable<bool>((this.movePriority.HasValue() && this.movePriority.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, global::App.Expressions2.ConstraintFilter.Empty, this.referenceId)));
			}
			System.Nullable<bool> applies = this.movePriorityApplies;
			bool flag = false;
			if (applies.GetValueOrDefault() == flag && applies.HasValue)
			{
				App.Containers.TravelingEntity entity = this.Context().Node as App.Containers.TravelingEntity;
				if (entity == null)
				{
					return 0.0;
				}
				return entity.GetNameWithDisplay().GetValue();
			}
			else
			{
				if (filter.Equals(global::App.Expressions2.ConstraintFilter.Empty) || this.movePriority.TestConditionWith(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, filter, this.referenceId))
				{
					return (double)this.movePriority.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, resource, filter, this.referenceId);
				}
				App.Containers.TravelingEntity entity2 = this.Context().Node as App.Containers.TravelingEntity;
				if (entity2 == null)
				{
					return 0.0;
				}
				return entity2.GetNameWithDisplay().GetValue();
			}
		}

		/// <summary>
		/// Reads every setting from resolved property slots, evaluated in the step's context with
		/// referenceID. The seize step is stored first because the run space context depends on it,
		/// and the context must exist before any property is evaluated. Expression slots are kept
		/// unevaluated for the per-resource methods; enums, objects, lists and processes are
		/// resolved here once.
		/// </summary>
		internal void Configure(App.Inventory.ConstraintLogicRunSpace2 resource, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> resourceTypePropertyInstance, App.Bindings.ResolvedSlot<App.Properties.ObjectNameProperty> resourceNamePropertyInstance, App.Bindings.ResolvedSlot<App.Expressions2.ViewBinding> resourceListNamePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> quantityTypePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> numberOfResourcesPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> unitsPerResourcePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> selectionGoalPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> selectionValueExpressionPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> selectionConditionPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> resourceEfficiencyPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> moveOrReleaseOrderPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> keepReservedConditionPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> reservationTimeoutPropertyInstance, App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty> onSeizedProcessPropertyInstance, App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty> onReleasedProcessPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> requestMovePropertyInstance, App.Bindings.ResolvedSlot<App.Facility.NodeNameProperty> destinationNodePropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> movePriorityPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> recordResourceCostPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.EnumPropertyItem> perUseCostAccrualMethodPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> randomNumberStreamPropertyInstance, App.Bindings.ResolvedSlot<App.Elements.ObjectReferenceProperty> onCapacityChangedProcessPropertyInstance, int referenceID)
		{
			this.SetSeizeStep(resource);
			if (this.SeizeStep() != null)
			{
				// With a seize step, the context comes from the run space pool, built from the
				// node, its current location parent, the step's ParentObjectRunSpace2 and the
				// resource's table rows. Reset later passes such a proxy back to the pool.
				this.runSpaceContext = ((App.Elements.ElementRunSpace)this.Context().Node).GetRunSpaceContext().GetRunSpacePool().A(this.Context().Node, (App.Elements.ElementRunSpace)this.Context().Node.CurrentLocationParent, this.SeizeStep().ParentObjectRunSpace2, this.Context().Resource.TableRows);
			}
			else
			{
				this.runSpaceContext = this.Context().Resource;
			}
			// Missing properties default to Specific, Specific quantity, PreferredOrder,
			// SameOrder, cost recording on, and Time accrual.
			this.SetSeizeType(resourceTypePropertyInstance.HasValue() ? ((Dorvetec.DorvetecEnums.ObjectSeizeType)resourceTypePropertyInstance.EvaluateEnum(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID)) : Dorvetec.DorvetecEnums.ObjectSeizeType.Specific);
			if (this.SeizeType() == Dorvetec.DorvetecEnums.ObjectSeizeType.ParentObject)
			{
				// ParentObject resolution uses the seize-type property's own EnumPropertyItem as
				// its reference element.
				this.SetParentObject(ElementResolver.ResolveObject<App.Facility.ObjectRunSpace>(this.runSpaceContext, ElementResolver.ObjectType.ParentObject, resourceTypePropertyInstance.GetValue() as App.Storage.EnumPropertyItem, false));
			}
			else if (this.SeizeType() == Dorvetec.DorvetecEnums.ObjectSeizeType.Specific)
			{
				this.SetParentObject(resourceNamePropertyInstance.HasValue() ? ElementResolver.ResolveObjectByProperty<App.Facility.ObjectRunSpace, App.Properties.ObjectNameProperty>(this.runSpaceContext, resourceNamePropertyInstance, referenceID, true) : null);
			}
			else if (this.SeizeType() == Dorvetec.DorvetecEnums.ObjectSeizeType.FromList)
			{
				// An absent list property leaves the list unbound, and then no items are collected
				// and the label is empty.
				this.SetResourceList(resourceListNamePropertyInstance.HasValue() ? ElementResolver.ResolveListByProperty(this.runSpaceContext, resourceListNamePropertyInstance, referenceID, Dorvetec.ListType.Object) : global::App.Expressions2.ListReference2.Empty);
				if (!this.ResourceList().IsUnbound())
				{
					using (App.Expressions2.ListReference2.ColumnEnumerator enumerator = this.ResourceList().EnumerateColumns(this.runSpaceContext, this.ResourceList().Scope()).A())
					{
						while (enumerator.MoveNext())
						{
							App.Expressions2.ConstraintFilter item = enumerator.Current;
							if (this.IsValidListItem(item, resourceListNamePropertyInstance))
							{
								this.resourceItemList.Add(item);
								// Only the first item for each object enters the lookup map, while
								// every valid item is added to resourceItemList, so both a listed
								// object's duplicates and its first filter are kept.
								if (!this.resourceItemsByObject.ContainsKey(item.A()))
								{
									this.resourceItemsByObject.Add(item.A(), item);
								}
							}
						}
					}
				}
			}
			// Same precedence as GetHierarchicalName: the object's hierarchical name, else empty
			// for an unbound list, else the list name.
			string text;
			if (this.ParentObject() != null)
			{
				text = this.ParentObject().HierarchicalName;
			}
			else if (this.ResourceList().IsUnbound())
			{
				text = string.Empty;
			}
			else
			{
				text = this.ResourceList().Name();
			}
			this.SetResourceLabel(text);
			this.SetQuantity(Dorvetec.Engine.Resources.QuantityType.Specific);
			if (quantityTypePropertyInstance.HasValue())
			{
				// The quantity property may evaluate to a seize or a release enum: seize Deficient
				// maps to Deficient, release All maps to All, and every other value, including a
				// property that is absent, leaves Specific.
				System.Enum quantityType = quantityTypePropertyInstance.EvaluateEnum(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID);
				if (quantityType.GetType() == typeof(Dorvetec.DorvetecEnums.SeizeQuantityType) && (Dorvetec.DorvetecEnums.SeizeQuantityType)((object)quantityType) == Dorvetec.DorvetecEnums.SeizeQuantityType.Deficient)
				{
					this.SetQuantity(Dorvetec.Engine.Resources.QuantityType.Deficient);
				}
				else if (quantityType.GetType() == typeof(Dorvetec.DorvetecEnums.ReleaseQuantityType) && (Dorvetec.DorvetecEnums.ReleaseQuantityType)((object)quantityType) == Dorvetec.DorvetecEnums.ReleaseQuantityType.All)
				{
					this.SetQuantity(Dorvetec.Engine.Resources.QuantityType.All);
				}
			}
			this.numberOfResources = numberOfResourcesPropertyInstance;
			this.unitsPerResource = unitsPerResourcePropertyInstance;
			this.SetSelectionGoal(selectionGoalPropertyInstance.HasValue() ? ((Dorvetec.DorvetecEnums.SeizeSelectionGoal)selectionGoalPropertyInstance.EvaluateEnum(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID)) : Dorvetec.DorvetecEnums.SeizeSelectionGoal.PreferredOrder);
			this.selectionValueExpression = selectionValueExpressionPropertyInstance;
			if (this.SelectionGoal() == Dorvetec.DorvetecEnums.SeizeSelectionGoal.Random)
			{
				// Fractional stream numbers are floored, so 2.7 selects stream 2, and an absent
				// property selects stream 0.
				this.SetRandomStreamNumber((randomNumberStreamPropertyInstance.HasValue() ? ((int)System.Math.Floor((double)randomNumberStreamPropertyInstance.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID))) : 0));
				// A negative stream number is reported, and the method returns here, before the
				// release order, conditions, processes, move settings, cost settings and
				// referenceId are assigned.
				if (this.RandomStreamNumber() < 0)
				{
					ErrorReporter.Report(this.runSpaceContext, randomNumberStreamPropertyInstance.GetValue(), string.Format(AddInContexts.ResourceStrings.lN(), this.RandomStreamNumber().ToString()));
					return;
				}
			}
			this.SetReleaseOrder(moveOrReleaseOrderPropertyInstance.HasValue() ? ((Dorvetec.DorvetecEnums.ObjectReleaseOrder)moveOrReleaseOrderPropertyInstance.EvaluateEnum(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID)) : Dorvetec.DorvetecEnums.ObjectReleaseOrder.FirstSeizedFirst);
			this.selectionCondition = selectionConditionPropertyInstance;
			this.resourceEfficiency = resourceEfficiencyPropertyInstance;
			this.keepReservedCondition = keepReservedConditionPropertyInstance;
			this.reservationTimeout = reservationTimeoutPropertyInstance;
			this.SetOnSeizedProcess(onSeizedProcessPropertyInstance.HasValue() ? ElementResolver.ResolveSpecificElementPropertyInParent<App.Facility.ProcessFlow, App.Elements.ObjectReferenceProperty>(this.runSpaceContext, onSeizedProcessPropertyInstance, this.runSpaceContext.ParentObjectRunSpace, referenceID, false, false) : null);
			this.SetOnReleasedProcess(onReleasedProcessPropertyInstance.HasValue() ? ElementResolver.ResolveSpecificElementPropertyInParent<App.Facility.ProcessFlow, App.Elements.ObjectReferenceProperty>(this.runSpaceContext, onReleasedProcessPropertyInstance, this.runSpaceContext.ParentObjectRunSpace, referenceID, false, false) : null);
			if (requestMovePropertyInstance.HasValue())
			{
				this.SetRequestVisitType((Dorvetec.DorvetecEnums.SeizeRequestVisitType)requestMovePropertyInstance.EvaluateEnum(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID));
			}
			else
			{
				// Without an explicit visit-type property, providing a destination node is enough
				// to request ToNode.
				this.SetRequestVisitType((destinationNodePropertyInstance.HasValue() ? Dorvetec.DorvetecEnums.SeizeRequestVisitType.ToNode : Dorvetec.DorvetecEnums.SeizeRequestVisitType.None));
			}
			if (this.RequestVisitType() == Dorvetec.DorvetecEnums.SeizeRequestVisitType.ToNode)
			{
				// The destination is resolved only for ToNode; for other visit types the field
				// keeps its current value, which is null after Reset.
				this.destinationNode = ElementResolver.ResolveChangeoverMatrixByProperty(this.runSpaceContext, destinationNodePropertyInstance, referenceID);
			}
			this.movePriority = movePriorityPropertyInstance;
			// Cost recording is on when the property is absent, and otherwise only when it
			// evaluates to more than zero.
			this.SetRecordResourceCost((!recordResourceCostPropertyInstance.HasValue() || (double)recordResourceCostPropertyInstance.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID) > 0.0));
			this.SetPerUseCostAccrualMethod((perUseCostAccrualMethodPropertyInstance.HasValue() ? ((Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod)perUseCostAccrualMethodPropertyInstance.EvaluateEnum(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, referenceID)) : Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.AtSeize));
			this.SetOnCapacityChangedProcess(onCapacityChangedProcessPropertyInstance.HasValue() ? ElementResolver.ResolveSpecificElementPropertyInParent<App.Facility.ProcessFlow, App.Elements.ObjectReferenceProperty>(this.runSpaceContext, onCapacityChangedProcessPropertyInstance, this.runSpaceContext.ParentObjectRunSpace, referenceID, false, false) : null);
			// Stored last; the lazy per-resource evaluations use this value, while the evaluations
			// above use the parameter directly.
			this.referenceId = referenceID;
		}

		/// <summary>
		/// Sets the same state as Configure from values already resolved by the caller, with no
		/// defaults, no enum translation and no stream check. List items are collected the same
		/// way, and referenceId is fixed at 0 for later evaluations.
		/// </summary>
		internal void ConfigureDirect(App.Inventory.ConstraintLogicRunSpace2 resource, Dorvetec.DorvetecEnums.ObjectSeizeType seizeType, App.Facility.ObjectRunSpace resourceStationParent, App.Bindings.ResolvedSlot<App.Expressions2.ViewBinding> resourceListNamePropertyInstance, Dorvetec.Engine.Resources.QuantityType quantityType, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> numberOfResourcesPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> unitsPerResourcePropertyInstance, Dorvetec.DorvetecEnums.SeizeSelectionGoal seizeSelectionGoal, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> selectionValueExpressionPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> selectionConditionPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> resourceEfficiencyPropertyInstance, Dorvetec.DorvetecEnums.ObjectReleaseOrder releaseOrder, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> keepReservedConditionPropertyInstance, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> reservationTimeoutPropertyInstance, App.Facility.ProcessFlow onSeizedProcess, App.Facility.ProcessFlow onReleasedProcess, Dorvetec.DorvetecEnums.SeizeRequestVisitType visitMove, App.Containers.TransferNode destinationNode, App.Bindings.ResolvedSlot<App.Storage.ExpressionProperty> movePriorityPropertyInstance, bool recordResourceCost, Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod perUseCostAccrualMethod, int seizeRuleStreamID, App.Facility.ProcessFlow onCapacityChangedProcess)
		{
			this.SetSeizeStep(resource);
			if (this.SeizeStep() != null)
			{
				this.runSpaceContext = ((App.Elements.ElementRunSpace)this.Context().Node).GetRunSpaceContext().GetRunSpacePool().A(this.Context().Node, (App.Elements.ElementRunSpace)this.Context().Node.CurrentLocationParent, this.SeizeStep().ParentObjectRunSpace2, this.Context().Resource.TableRows);
			}
			else
			{
				this.runSpaceContext = this.Context().Resource;
			}
			this.SetSeizeType(seizeType);
			this.SetParentObject(resourceStationParent);
			// The list is resolved only for FromList; other seize types keep an unbound list, so
			// the item loop below adds nothing for them.
			this.SetResourceList((this.SeizeType() == Dorvetec.DorvetecEnums.ObjectSeizeType.FromList) ? ElementResolver.ResolveListByProperty(this.runSpaceContext, resourceListNamePropertyInstance, 0, Dorvetec.ListType.Object) : global::App.Expressions2.ListReference2.Empty);
			if (!this.ResourceList().IsUnbound())
			{
				using (App.Expressions2.ListReference2.ColumnEnumerator enumerator = this.ResourceList().EnumerateColumns(this.runSpaceContext, this.ResourceList().Scope()).A())
				{
					while (enumerator.MoveNext())
					{
						App.Expressions2.ConstraintFilter item = enumerator.Current;
						if (this.IsValidListItem(item, resourceListNamePropertyInstance))
						{
							this.resourceItemList.Add(item);
							if (!this.resourceItemsByObject.ContainsKey(item.A()))
							{
								this.resourceItemsByObject.Add(item.A(), item);
							}
						}
					}
				}
			}
			string text;
			if (this.ParentObject() != null)
			{
				text = this.ParentObject().HierarchicalName;
			}
			else if (this.ResourceList().IsUnbound())
			{
				text = string.Empty;
			}
			else
			{
				text = this.ResourceList().Name();
			}
			this.SetResourceLabel(text);
			this.SetQuantity(quantityType);
			this.numberOfResources = numberOfResourcesPropertyInstance;
			this.unitsPerResource = unitsPerResourcePropertyInstance;
			this.SetSelectionGoal(seizeSelectionGoal);
			this.selectionValueExpression = selectionValueExpressionPropertyInstance;
			this.selectionCondition = selectionConditionPropertyInstance;
			this.resourceEfficiency = resourceEfficiencyPropertyInstance;
			this.SetReleaseOrder(releaseOrder);
			this.keepReservedCondition = keepReservedConditionPropertyInstance;
			this.reservationTimeout = reservationTimeoutPropertyInstance;
			this.SetOnSeizedProcess(onSeizedProcess);
			this.SetOnReleasedProcess(onReleasedProcess);
			this.SetRequestVisitType(visitMove);
			this.destinationNode = destinationNode;
			this.movePriority = movePriorityPropertyInstance;
			this.SetRandomStreamNumber(seizeRuleStreamID);
			this.SetRecordResourceCost(recordResourceCost);
			this.SetPerUseCostAccrualMethod(perUseCostAccrualMethod);
			this.SetOnCapacityChangedProcess(onCapacityChangedProcess);
			this.referenceId = 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int RandomStreamNumber()
		{
			return this.randomStreamNumber;
		}

		/// <summary>
		/// Returns how many resources are still needed, caching the answer until ResetCache or
		/// Reset. Specific and All use the raw count. Deficient subtracts each held object whose
		/// remaining units are zero or fewer. For example, a raw count of 3 and two held objects,
		/// one already holding its full units, gives 2. A quantity type outside these three leaves
		/// the cache empty and throws.
		/// </summary>
		public int GetResourceCount()
		{
			if (!this.resourceCount.HasValue)
			{
				Dorvetec.Engine.Resources.QuantityType quantityType = this.Quantity();
				if (quantityType == Dorvetec.Engine.Resources.QuantityType.Specific || quantityType == Dorvetec.Engine.Resources.QuantityType.All)
				{
					this.resourceCount = new System.Nullable<int>(this.GetRawResourceCount());
				}
				else if (quantityType == Dorvetec.Engine.Resources.QuantityType.Deficient)
				{
					int num = 0;
					// heldUnits must be current here; ResetCache rebuilds it for Deficient before
					// this cache is refilled.
					foreach (System.Collections.Generic.KeyValuePair<App.Facility.ObjectRunSpace, int> keyValuePair in this.heldUnits)
					{
						App.Facility.ObjectRunSpace key = keyValuePair.Key;
						App.Expressions2.ConstraintFilter filter;
						// On a miss the filter is the empty filter, which is what non-list
						// requirements use anyway.
						this.TryGetResourceItem(key, out filter);
						if (this.GetUnitsPerResource(key, filter) <= 0)
						{
							num++;
						}
					}
					this.resourceCount = new System.Nullable<int>(this.GetRawResourceCount() - num);
				}
			}
			System.Nullable<int> count = this.resourceCount;
			if (!count.HasValue)
			{
				throw new GalteZa.DorvetecRuntimeException("Could not resolve number of resources for a resource requirement");
			}
			return count.GetValueOrDefault();
		}

		/// <summary>
		/// Returns units wanted from one resource. With no units expression the value is 1.
		/// Otherwise the expression is floored and clamped to the int range, so 3.7 gives 3 and
		/// 1e12 gives int.MaxValue. For Deficient with a known resource, units already held are
		/// subtracted, so 3 wanted with 1 held returns 2, and holding 4 returns -1. All always
		/// returns int.MaxValue.
		/// </summary>
		public int GetUnitsPerResource(App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter)
		{
			int num = 1;
			switch (this.Quantity())
			{
			case Dorvetec.Engine.Resources.QuantityType.Specific:
			case Dorvetec.Engine.Resources.QuantityType.Deficient:
				// A cache hit overwrites num with the stored value and skips evaluation. On a miss
				// TryGetValue sets num to 0, but the evaluation below replaces it. A null resource
				// always re-evaluates and is never cached.
				if (this.unitsPerResource.HasValue() && (resource == null || !this.unitsPerResourceCache.TryGetValue(resource, out num)))
				{
					double num2 = System.Math.Floor((double)this.unitsPerResource.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, resource, filter, this.referenceId));
					if (num2 > 2147483647.0)
					{
						num = int.MaxValue;
					}
					else if (num2 < -2147483648.0)
					{
						num = int.MinValue;
					}
					else
					{
						num = (int)num2;
					}
					if (resource != null)
					{
						this.unitsPerResourceCache.Add(resource, num);
					}
				}
				if (this.Quantity() == Dorvetec.Engine.Resources.QuantityType.Deficient && resource != null)
				{
					int held;
					this.heldUnits.TryGetValue(resource, out held);
					return num - held;
				}
				break;
			case Dorvetec.Engine.Resources.QuantityType.All:
				num = int.MaxValue;
				break;
			}
			return num;
		}

		/// <summary>
		/// Evaluates units per resource with no resource and the empty filter, so there is no
		/// caching and no held-unit subtraction. The error lock is held while any exception from
		/// the evaluation is turned into false with units 0.
		/// </summary>
		public bool TryGetDefaultUnits(out int units)
		{
			using (App.ResourceLocations.UpdateLock.UpdateScope scope = ((App.Elements.ElementRunSpace)this.Context().Node).GetRunSpaceContext().AcquireErrorLock())
			{
				units = 0;
				bool result;
				try
				{
					units = this.GetUnitsPerResource(null, global::App.Expressions2.ConstraintFilter.Empty);
					result = true;
				}
				catch
				{
					result = false;
				}
				return result;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public App.Inventory.ConstraintLogicRunSpace2 SeizeStep()
		{
			return this.seizeStep;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetSeizeStep(App.Inventory.ConstraintLogicRunSpace2 value)
		{
			this.seizeStep = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.DorvetecEnums.ObjectSeizeType SeizeType()
		{
			return this.seizeType;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetSeizeType(Dorvetec.DorvetecEnums.ObjectSeizeType value)
		{
			this.seizeType = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public App.Facility.ObjectRunSpace ParentObject()
		{
			return this.parentObject;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetParentObject(App.Facility.ObjectRunSpace value)
		{
			this.parentObject = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public App.Expressions2.ListReference2 ResourceList()
		{
			return this.resourceList;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetResourceList(App.Expressions2.ListReference2 value)
		{
			this.resourceList = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Resources.ReadOnlyList<App.Expressions2.ConstraintFilter> ResourceItems()
		{
			return this.resourceItems;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string ResourceLabel()
		{
			return this.resourceLabel;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetResourceLabel(string value)
		{
			this.resourceLabel = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.Engine.Resources.QuantityType Quantity()
		{
			return this.quantity;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetQuantity(Dorvetec.Engine.Resources.QuantityType value)
		{
			this.quantity = value;
		}

		/// <summary>
		/// Returns the requested number of resources before held ones are considered. ParentObject
		/// always needs exactly one. Specific and Deficient floor the number expression and clamp
		/// it to the int range, so 2.9 gives 2, or use 1 with no expression. All needs
		/// int.MaxValue. Any other quantity leaves the cache empty and throws.
		/// </summary>
		private int GetRawResourceCount()
		{
			if (!this.rawResourceCount.HasValue)
			{
				if (this.SeizeType() == Dorvetec.DorvetecEnums.ObjectSeizeType.ParentObject)
				{
					this.rawResourceCount = new System.Nullable<int>(1);
				}
				else
				{
					switch (this.Quantity())
					{
					case Dorvetec.Engine.Resources.QuantityType.Specific:
					case Dorvetec.Engine.Resources.QuantityType.Deficient:
					{
						if (!this.numberOfResources.HasValue())
						{
							this.rawResourceCount = new System.Nullable<int>(1);
							break;
						}
						double num = System.Math.Floor((double)this.numberOfResources.Evaluate(this.runSpaceContext, this.runSpaceContext.ParentObjectRunSpace, this.referenceId));
						if (num > 2147483647.0)
						{
							this.rawResourceCount = new System.Nullable<int>(int.MaxValue);
							break;
						}
						if (num < -2147483648.0)
						{
							this.rawResourceCount = new System.Nullable<int>(int.MinValue);
							break;
						}
						this.rawResourceCount = new System.Nullable<int>((int)num);
						break;
					}
					case Dorvetec.Engine.Resources.QuantityType.All:
						this.rawResourceCount = new System.Nullable<int>(int.MaxValue);
						break;
					}
				}
			}
			System.Nullable<int> count = this.rawResourceCount;
			if (!count.HasValue)
			{
				throw new GalteZa.DorvetecRuntimeException("Could not resolve raw number of resources for a resource requirement");
			}
			return count.GetValueOrDefault();
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetRandomStreamNumber(int value)
		{
			this.randomStreamNumber = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.DorvetecEnums.SeizeSelectionGoal SelectionGoal()
		{
			return this.selectionGoal;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetSelectionGoal(Dorvetec.DorvetecEnums.SeizeSelectionGoal value)
		{
			this.selectionGoal = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.DorvetecEnums.ObjectReleaseOrder ReleaseOrder()
		{
			return this.releaseOrder;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetReleaseOrder(Dorvetec.DorvetecEnums.ObjectReleaseOrder value)
		{
			this.releaseOrder = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public App.Facility.ProcessFlow OnSeizedProcess()
		{
			return this.onSeizedProcess;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetOnSeizedProcess(App.Facility.ProcessFlow value)
		{
			this.onSeizedProcess = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public App.Facility.ProcessFlow OnReleasedProcess()
		{
			return this.onReleasedProcess;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetOnReleasedProcess(App.Facility.ProcessFlow value)
		{
			this.onReleasedProcess = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.DorvetecEnums.SeizeRequestVisitType RequestVisitType()
		{
			return this.requestVisitType;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetRequestVisitType(Dorvetec.DorvetecEnums.SeizeRequestVisitType value)
		{
			this.requestVisitType = value;
		}

		/// <summary>
		/// Falls back to the requesting traveling entity's outgoing node when no destination was
		/// configured; for other nodes it returns null.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public App.Containers.TransferNode DestinationNode()
		{
			if (this.destinationNode == null)
			{
				App.Containers.TravelingEntity entity = this.Context().Node as App.Containers.TravelingEntity;
				if (entity != null)
				{
					return entity.OutgoingNode;
				}
			}
			return this.destinationNode;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool RecordResourceCost()
		{
			return this.recordResourceCost;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetRecordResourceCost(bool value)
		{
			this.recordResourceCost = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod PerUseCostAccrualMethod()
		{
			return this.perUseCostAccrualMethod;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetPerUseCostAccrualMethod(Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod value)
		{
			this.perUseCostAccrualMethod = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public App.Facility.ProcessFlow OnCapacityChangedProcess()
		{
			return this.onCapacityChangedProcess;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetOnCapacityChangedProcess(App.Facility.ProcessFlow value)
		{
			this.onCapacityChangedProcess = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string GetHierarchicalName()
		{
			if (this.ParentObject() != null)
			{
				return this.ParentObject().HierarchicalName;
			}
			if (this.ResourceList().IsUnbound())
			{
				return string.Empty;
			}
			return this.ResourceList().Name();
		}

		/// <summary>
		/// Same precedence as GetHierarchicalName, except that a configured object is named by its
		/// hierarchical display name as an ElementRunSpace.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public string GetPopulationName()
		{
			if (this.ParentObject() != null)
			{
				return ((App.Elements.ElementRunSpace)this.ParentObject()).GetHierarchicalDisplayName();
			}
			if (this.ResourceList().IsUnbound())
			{
				return string.Empty;
			}
			return this.ResourceList().Name();
		}

		/// <summary>
		/// For a list, the description is preferred and the type name is used when the description
		/// is empty or whitespace.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public string GetDisplayName()
		{
			if (this.ParentObject() != null)
			{
				return this.ParentObject().GetDisplayTitle();
			}
			if (this.ResourceList().IsUnbound())
			{
				return string.Empty;
			}
			if (!string.IsNullOrWhiteSpace(this.ResourceList().Description()))
			{
				return this.ResourceList().Description();
			}
			return this.ResourceList().TypeName();
		}

		/// <summary>
		/// Clears the configured state so the instance can be configured again. Objects, list
		/// items, expression slots, their *Applies flags, caches and held units are emptied. The
		/// enum and flag settings, such as seize type, quantity, selection goal and cost settings,
		/// keep their values until the next Configure.
		/// </summary>
		internal void Reset()
		{
			this.SetSeizeStep(null);
			this.SetParentObject(null);
			this.SetResourceList(global::App.Expressions2.ListReference2.Empty);
			this.resourceItemList.Clear();
			this.resourceItemsByObject.Clear();
			this.numberOfResources = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.rawResourceCount = null;
			this.resourceCount = null;
			this.unitsPerResource = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.unitsPerResourceCache.Clear();
			this.selectionValueExpression = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.selectionCondition = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.selectionConditionApplies = null;
			this.resourceEfficiency = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.resourceEfficiencyApplies = null;
			this.keepReservedCondition = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.reservationTimeout = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.reservationTimeoutApplies = null;
			this.SetOnSeizedProcess(null);
			this.SetOnReleasedProcess(null);
			this.SetOnCapacityChangedProcess(null);
			this.destinationNode = null;
			this.movePriority = ResolvedSlot<App.Storage.ExpressionProperty>.Empty;
			this.movePriorityApplies = null;
			this.heldUnits.Clear();
			// Only a pooled proxy is passed to the pool; a plain resource context taken from the
			// request is simply dropped.
			App.Tables.ElementRunSpaceProxy proxy = this.runSpaceContext as App.Tables.ElementRunSpaceProxy;
			if (proxy != null)
			{
				((App.Elements.ElementRunSpace)this.Context().Node).GetRunSpaceContext().GetRunSpacePool().A(proxy);
			}
			this.runSpaceContext = null;
		}

		/// <summary>
		/// Accepts a list item only if it yields an object that has a resource state and is not an
		/// agent with an empty GetHierarchicalDisplayName(). The last two failures are reported
		/// with the object and list names, while an item with no object is skipped silently.
		/// </summary>
		private bool IsValidListItem(App.Expressions2.ConstraintFilter item, App.Bindings.ResolvedSlot<App.Expressions2.ViewBinding> resourceListNamePropertyInstance)
		{
			App.Facility.ObjectRunSpace resource = item.A();
			if (resource == null)
			{
				return false;
			}
			if (resource.GetResourceState() == null)
			{
				ErrorReporter.Report(this.runSpaceContext, resourceListNamePropertyInstance.GetValue(), string.Format(AddInContexts.ResourceStrings.MP(), resource.HierarchicalName, this.ResourceList().Name()));
				return false;
			}
			AgentModel.Agent2 agent = resource as AgentModel.Agent2;
			if (agent != null && agent.GetHierarchicalDisplayName().IsEmpty())
			{
				ErrorReporter.Report(this.runSpaceContext, resourceListNamePropertyInstance.GetValue(), string.Format(AddInContexts.ResourceStrings.Mp(), resource.HierarchicalName, this.ResourceList().Name()));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Looks the object up directly, then, for a population member, through
		/// GetHierarchicalDisplayName().A(). This lets a listed population cover its members. On
		/// failure the item is set to the empty filter.
		/// </summary>
		public bool TryGetResourceItem(App.Facility.ObjectRunSpace resource, out App.Expressions2.ConstraintFilter item)
		{
			if (this.resourceItemsByObject.TryGetValue(resource, out item))
			{
				return true;
			}
			if (resource.IsAgentPopulationMember)
			{
				AgentModel.Agent2 parent = (resource as AgentModel.Agent2).GetHierarchicalDisplayName().A();
				if (this.resourceItemsByObject.TryGetValue(parent, out item))
				{
					return true;
				}
			}
			item = global::App.Expressions2.ConstraintFilter.Empty;
			return false;
		}

		/// <summary>
		/// Rebuilds the held-units map from scratch over the node's seizure records, summing units
		/// per target object for records that IsMatchingAllocation accepts. Two matching seizures
		/// of one object with 1 and 2 units give 3. Passing false counts records whose resources no
		/// longer meet the selection condition.
		/// </summary>
		private void RefreshHeldUnits(bool checkCondition = true)
		{
			this.heldUnits.Clear();
			for (int i = 0; i < this.Context().Node.SeizeRecordsView.Count; i++)
			{
				ResourceSeizure seizure = this.Context().Node.SeizeRecordsView[i];
				if (this.IsMatchingAllocation(seizure, checkCondition))
				{
					int units;
					if (this.heldUnits.TryGetValue(seizure.TargetResource(), out units))
					{
						this.heldUnits[seizure.TargetResource()] = units + seizure.Units();
					}
					else
					{
						this.heldUnits.Add(seizure.TargetResource(), seizure.Units());
					}
				}
			}
		}
	}
}
