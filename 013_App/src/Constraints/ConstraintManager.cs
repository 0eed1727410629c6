/*
 * Builds and checks the execution constraints that gate a token's request: material availability,
 * resource availability and condition-expression constraints read from constraint-logic repeat
 * groups and an optional material repeat group. Create decides whether any constraint source
 * exists and, if so, rents a manager; BuildConstraints fills it, putting each constraint into
 * either the Request-scope list or the list for the other scope. Checks run the Request-scope list
 * first, then a cached per-object subset of the others, after clearing scope state on the shared
 * stock buffers. ApplyConstraints reserves in the same order. Reset empties the manager but keeps
 * its constraint objects and lists for reuse.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Containers;
using Logs;
using Resources;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using BomGroupAllocation = Allocation.AllocationBatch;
using AllocationRequest = Allocation.AllocationLine;

#nullable enable
namespace Constraints
{
  internal sealed class ConstraintManager
  {
    /// <summary>
    /// Simulation run that supplies the pools, trackers, profiler and logging switches used
    /// throughout.
    /// </summary>
    private readonly SimulationRun context;
    /// <summary>
    /// Reusable material constraint objects. Only the first materialConstraintCount entries are
    /// live; Reset zeroes the count but keeps the objects, so the next build reinitializes them
    /// from index 0.
    /// </summary>
    private readonly List<MaterialAvailabilityConstraint> materialConstraintPool = [];
    /// <summary>
    /// Reusable resource constraint objects, indexed by resourceConstraintCount in the same way as
    /// the material pool.
    /// </summary>
    private readonly List<ResourceAvailabilityConstraint> resourceConstraintPool = [];
    /// <summary>
    /// Reusable condition-expression constraint objects, indexed by conditionConstraintCount.
    /// </summary>
    private readonly List<ExpressionConstraint> conditionConstraintPool = [];
    /// <summary>
    /// Every live constraint in creation order. Cancel, NotifyWaiting and Clear go through this
    /// list, so it must hold both scopes.
    /// </summary>
    private readonly List<ConstraintBase> allConstraints = [];
    /// <summary>
    /// Live constraints whose scope is Request. They are checked by ArePrimaryConstraintsSatisfied
    /// and reserved first by ApplyConstraints.
    /// </summary>
    private readonly List<ConstraintBase> runConstraints = [];
    /// <summary>
    /// Live constraints of any scope other than Request. GetConstraintsFor filters these per owner
    /// object.
    /// </summary>
    private readonly List<ConstraintBase> initializationConstraints = [];

    /// <summary>All run-time execution constraint logic.</summary>
    private readonly ReadOnlyList<ConstraintBase> allConstraintsView;

    /// <summary>The execution constraint logic which has a constraint scope of <see cref="F:Dorvetec.DorvetecEnums.ConstraintScope.Request" />.</summary>
    private readonly ReadOnlyList<ConstraintBase> primaryConstraintsView;

    /// <summary>The execution constraint logic which has a constraint scope of <see cref="F:Dorvetec.DorvetecEnums.ConstraintScope.RequestedItem" />.</summary>
    private readonly ReadOnlyList<ConstraintBase> secondaryConstraintsView;
    /// <summary>
    /// Each distinct stock buffer a material constraint uses. A set, so a buffer shared by several
    /// constraints is cleared only once per ClearScope.
    /// </summary>
    private readonly HashSet<StockBuffer> stockBuffers = [];
    /// <summary>
    /// Per-object running totals for Request scope, changed by AddScopeCount and emptied by
    /// ClearScope(Request).
    /// </summary>
    private readonly Dictionary<ObjectRunSpace, int> runScopeCounts = [];
    /// <summary>
    /// Per-object running totals for every other scope, emptied by ClearScope(RequestedItem).
    /// </summary>
    private readonly Dictionary<ObjectRunSpace, int> initializationScopeCounts = [];
    /// <summary>
    /// Cache of the filtered non-Request constraints for each owner object. It is built on first
    /// use and kept until Reset.
    /// </summary>
    private readonly Dictionary<ObjectRunSpace, List<ConstraintBase>> constraintsByObject = [];
    /// <summary>
    /// Emptied lists that Reset hands back, so GetConstraintsFor can reuse them instead of
    /// allocating.
    /// </summary>
    private readonly Stack<List<ConstraintBase>> listPool = new();
    /// <summary>
    /// Maps a constraint-logic element and its repeat-group row index to the row's allocation.
    /// Dictionary.Add throws if the same pair is requested twice before Reset.
    /// </summary>
    private readonly Dictionary<(ConstraintLogicRunSpace2?, int), BomGroupAllocation> materialRequests = [];
    /// <summary>
    /// Token run space being built for. Set at the start of BuildConstraints and set back to null
    /// by Reset.
    /// </summary>
    private TokenRunSpace? ownerRunSpace;
    /// <summary>
    /// One seize request shared by every resource constraint of this manager. It is created lazily
    /// and disposed in Reset.
    /// </summary>
    private SeizeRequest? seizeRequest;
    /// <summary>
    /// Number of live entries at the front of materialConstraintPool. It is also the index of the
    /// next entry to reuse.
    /// </summary>
    private int materialConstraintCount;
    private int resourceConstraintCount;
    private int conditionConstraintCount;

    /// <summary>
    /// The three lists are never replaced, only cleared and refilled, so the read-only views are
    /// built once here over the same list objects.
    /// </summary>
    public ConstraintManager(SimulationRun context)
    {
      this.context = context;
      this.allConstraintsView = ItemSetFactory.Create(allConstraints);
      this.primaryConstraintsView = ItemSetFactory.Create(runConstraints);
      this.secondaryConstraintsView = ItemSetFactory.Create(initializationConstraints);
    }

    /// <summary>
    /// Returns null when there is nothing to constrain. Otherwise it rents a manager from the
    /// run-space context's reservation pool and passes it the resolved constraint logic and the
    /// material repeat group.
    /// </summary>
    internal static ConstraintManager? Create(TokenRunSpace tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, RepeatGroup constraintLogicRepeatGroup, RepeatGroup? materialAvailabilityConstraintsRepeatingPropertyInstance = null)
    {
      List<ConstraintLogicRunSpace2>? constraintLogicRunSpaces = null;
      // Number of constraint-logic rows, read in the token's context. Zero or less skips the loop,
      // and the list stays null.
      int repeatGroup = constraintLogicRepeatGroup.GetRowCount(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, (ElementRunSpace?) null);
      if (repeatGroup > 0)
      {
        constraintLogicRunSpaces = [];
        for (int index = 0; index < repeatGroup; ++index)
        {
          using (TableCellCursor cursor = constraintLogicRepeatGroup.OpenRow(index, tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, (ElementRunSpace?) null, DefinitionKind.Instance))
          {
            ResolvedSlot<ObjectReferenceProperty> data = cursor.GetSlot<ObjectReferenceProperty>(0);
            // Each row's first column references a constraint-logic element. A reference that does
            // not resolve is left out instead of failing.
            ConstraintLogicRunSpace2? constraintLogicRunSpace = ElementResolver.ResolveSpecificElementProperty<ConstraintLogicRunSpace2, ObjectReferenceProperty>(tokenRunSpace, data, index, false, false);
            if (constraintLogicRunSpace != null)
              constraintLogicRunSpaces.Add(constraintLogicRunSpace);
          }
        }
      }
      // Null is returned only when both sources are empty: no constraint logic resolved, and the
      // material repeat group is missing or has no rows. Either source alone is enough to rent a
      // manager.
      if ((constraintLogicRunSpaces == null || constraintLogicRunSpaces.Count == 0) && (materialAvailabilityConstraintsRepeatingPropertyInstance == null || materialAvailabilityConstraintsRepeatingPropertyInstance.GetRowCount(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, (ElementRunSpace?) null) == 0))
        return null;
      return ((ElementRunSpace) tokenRunSpace).GetRunSpaceContext().GetReservationPool().Rent(tokenRunSpace, ownerObjectRunSpace, constraintLogicRunSpaces, materialAvailabilityConstraintsRepeatingPropertyInstance);
    }

    public SimulationRun Context => this.context;

    /// <summary>
    /// Fills this manager from both sources. Constraint-logic rows come first, then the plain
    /// material rows, so allConstraints keeps that order.
    /// </summary>
    internal void BuildConstraints(TokenRunSpace tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, List<ConstraintLogicRunSpace2>? constraintLogicRunSpaces, RepeatGroup? materialAvailabilityConstraintsRepeatingPropertyInstance)
    {
      // Set first: the helpers below read OwnerRunSpace for table rows, trace settings and
      // allocation ownership, and would fail while it is null.
      this.OwnerRunSpace = tokenRunSpace;
      if (constraintLogicRunSpaces != null)
      {
        for (int index = 0; index < constraintLogicRunSpaces.Count; ++index)
        {
          // The proxy lets the logic's definition be evaluated in the owner object's context, at
          // its current location, against the logic's parent object.
          using (ElementRunSpaceProxy proxy = this.Context.GetRunSpacePool().CreateProxy(ownerObjectRunSpace, (ElementRunSpace) ownerObjectRunSpace.CurrentLocationParent, constraintLogicRunSpaces[index].ParentObjectRunSpace2, this.OwnerRunSpace!.TableRows))
          {
            ConstraintElement definition = (ConstraintElement) constraintLogicRunSpaces[index].Definition;
            // The object that owns the constraints is resolved from the definition's Capacity and
            // Availability properties. It may differ from the object passed in.
            ObjectRunSpace constraintOwner = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(proxy, definition.Capacity(), (PropertyInstance) definition.Availability(), false, false);
            this.AddConstraintsFromLogic(constraintLogicRunSpaces[index], constraintOwner);
          }
        }
      }
      if (materialAvailabilityConstraintsRepeatingPropertyInstance == null)
        return;
      // Material rows are read in the owner token's own context, with no element run space.
      int repeatGroup = materialAvailabilityConstraintsRepeatingPropertyInstance.GetRowCount(this.OwnerRunSpace!, this.OwnerRunSpace!.ParentObjectRunSpace2, (ElementRunSpace?) null);
      if (repeatGroup <= 0)
        return;
      for (int index = 0; index < repeatGroup; ++index)
      {
        // Columns are read by fixed position: consumption type, material, site type, site object,
        // quantity and lot ID.
        using (TableCellCursor cursor = materialAvailabilityConstraintsRepeatingPropertyInstance.OpenRow(index, this.OwnerRunSpace!, this.OwnerRunSpace!.ParentObjectRunSpace2, (ElementRunSpace?) null, DefinitionKind.Instance))
        {
          ResolvedSlot<EnumPropertyItem> consumptionType = cursor.GetSlot<EnumPropertyItem>(0);
          ResolvedSlot<ObjectReferenceProperty> materialName = cursor.GetSlot<ObjectReferenceProperty>(1);
          ResolvedSlot<EnumPropertyItem> inventorySiteType = cursor.GetSlot<EnumPropertyItem>(2);
          ResolvedSlot<ObjectNameProperty> siteObjectName = cursor.GetSlot<ObjectNameProperty>(3);
          ResolvedSlot<ExpressionProperty> quantity = cursor.GetSlot<ExpressionProperty>(4);
          ResolvedSlot<ExpressionProperty> lotID = cursor.GetSlot<ExpressionProperty>(5);
          // These rows have no constraint logic: the logic is null, the row index is -1, and the
          // BOM, logging, scope and requested-item slots are passed as Empty.
          this.AddMaterialConstraints(this.OwnerRunSpace!, (ConstraintLogicRunSpace2?) null, ownerObjectRunSpace, consumptionType, materialName, inventorySiteType, siteObjectName, ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, quantity, lotID, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<ExpressionProperty>.Empty, -1);
        }
      }
    }

    /// <summary>
    /// The setter is private, so only BuildConstraints and Reset change it.
    /// </summary>
    public TokenRunSpace? OwnerRunSpace
    {
      get => this.ownerRunSpace;
      private set => this.ownerRunSpace = value;
    }

    /// <summary>All run-time execution constraint logic.</summary>
    public ReadOnlyList<ConstraintBase> AllConstraints => this.allConstraintsView;

    /// <summary>The execution constraint logic which has a constraint scope of <see cref="F:Dorvetec.DorvetecEnums.ConstraintScope.Request" />.</summary>
    public ReadOnlyList<ConstraintBase> PrimaryConstraints => this.primaryConstraintsView;

    /// <summary>The execution constraint logic which has a constraint scope of <see cref="F:Dorvetec.DorvetecEnums.ConstraintScope.RequestedItem" />.</summary>
    public ReadOnlyList<ConstraintBase> SecondaryConstraints => this.secondaryConstraintsView;

    /// <summary>
    /// Clears the Request scope and resets the cached stock result on every Request constraint,
    /// then evaluates them all. It returns true only when each one passes, and true when there are
    /// none.
    /// </summary>
    internal bool ArePrimaryConstraintsSatisfied()
    {
      using (this.Context.GetProfileTimer()?.StartScope("Check Constraint Logic"))
      {
        // Cleared first so that stock marks and counts left by an earlier check do not count
        // against this one.
        this.ClearScope(ConstraintScope.Request);
        this.ResetStockChecks((ObjectRunSpace?) null);
        bool flag = true;
        for (int index = 0; index < this.runConstraints.Count; ++index)
        {
          // On the first failure the result becomes false. Evaluation goes on through the rest
          // only when a usage log exists and reports are enabled; in every other case the loop
          // stops there.
          if (!this.runConstraints[index].EvaluateConstraint())
          {
            flag = false;
            if (this.Context.HasUsageLog())
            {
              if (this.Context.GetReportsEnabled())
                continue;
              break;
            }
            break;
          }
        }
        return flag;
      }
    }

    /// <summary>
    /// Checks the non-Request constraints that apply to one owner object. It is meant to follow
    /// ArePrimaryConstraintsSatisfied, whose Request-scope state it keeps.
    /// </summary>
    internal bool AreConstraintsSatisfied(ObjectRunSpace ownerObjectRunSpace, ConstraintFilter filter)
    {
      using (this.Context.GetProfileTimer()?.StartScope("Check Constraint Logic"))
      {
        // With no Request constraints there is no earlier state to keep, so both scopes are
        // cleared. Otherwise only RequestedItem is cleared, and the primary check's Request state
        // stays in place.
        if (this.runConstraints.Count == 0)
          this.ClearAllScopes();
        else
          this.ClearScope(ConstraintScope.RequestedItem);
        // Fetched before ResetStockChecks because that method only resets an object's list once it
        // is cached; calling it first would reset nothing the first time.
        List<ConstraintBase> constraintList = this.GetConstraintsFor(ownerObjectRunSpace, filter);
        this.ResetStockChecks(ownerObjectRunSpace);
        bool flag = true;
        for (int index = 0; index < constraintList.Count; ++index)
        {
          // Same stopping rule as the primary check: after a failure the loop goes on only when a
          // usage log exists and reports are enabled.
          if (!constraintList[index].EvaluateConstraint())
          {
            flag = false;
            if (this.Context.HasUsageLog())
            {
              if (this.Context.GetReportsEnabled())
                continue;
              break;
            }
            break;
          }
        }
        return flag;
      }
    }

    /// <summary>
    /// Handlers get this manager as sender plus the constraint and its changed flag. Nothing
    /// happens when no handler is attached.
    /// </summary>
    internal void RaiseStatusChanged(ConstraintBase constraint, bool isChanged)
    {
      // Copied to a local so that a handler removed between the null check and the call cannot
      // cause a null invocation.
      EventHandler<ConstraintEventArgs>? handler = this.StatusChanged;
      if (handler == null)
        return;
      handler((object) this, new ConstraintEventArgs(constraint, isChanged));
    }

    public event EventHandler<ConstraintEventArgs>? StatusChanged;

    /// <summary>
    /// Adds a handler to StatusChanged. Reset removes every handler at once.
    /// </summary>
    internal void A(EventHandler<ConstraintEventArgs> handler) => this.StatusChanged += handler;

    /// <summary>
    /// Removes a handler previously added to StatusChanged.
    /// </summary>
    internal void a(EventHandler<ConstraintEventArgs> handler) => this.StatusChanged -= handler;

    /// <summary>
    /// The key must be unique until Reset. A second request for the same row index of the same
    /// constraint-logic element throws from Dictionary.Add.
    /// </summary>
    internal BomGroupAllocation CreateMaterialRequest(ConstraintLogicRunSpace2? constraintLogicRunSpace, int repeatGroupIndex, TokenRunSpace tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, BillOfMaterialsGroupRunSpace? billOfMaterialsGroupRunSpace, string lotID)
    {
      // The allocation is rented from the run's location tracker. Reset returns every stored
      // allocation to the same tracker.
      BomGroupAllocation allocation = this.Context.GetLocationTracker().Rent(tokenRunSpace, ownerObjectRunSpace, billOfMaterialsGroupRunSpace, lotID);
      this.materialRequests.Add((constraintLogicRunSpace, repeatGroupIndex), allocation);
      return allocation;
    }

    /// <summary>
    /// Returns null when no request was created for this logic and row, including after Reset.
    /// </summary>
    internal BomGroupAllocation? GetMaterialRequest(ConstraintLogicRunSpace2? constraintLogicRunSpace, int repeatGroupIndex)
    {
      BomGroupAllocation? allocation;
      this.materialRequests.TryGetValue((constraintLogicRunSpace, repeatGroupIndex), out allocation);
      return allocation;
    }

    /// <summary>
    /// Adds count to the object's running total for the scope. Request uses the run totals and any
    /// other scope uses the other dictionary. Example: adding 3 and then 2 for one object leaves 5.
    /// </summary>
    internal void AddScopeCount(ConstraintScope scope, ObjectRunSpace ownerObjectRunSpace, int count)
    {
      Dictionary<ObjectRunSpace, int> dictionary = scope == ConstraintScope.Request ? this.runScopeCounts : this.initializationScopeCounts;
      int num;
      if (dictionary.TryGetValue(ownerObjectRunSpace, out num))
        dictionary[ownerObjectRunSpace] = num + count;
      else
        dictionary.Add(ownerObjectRunSpace, count);
    }

    /// <summary>
    /// A missing object yields 0, since TryGetValue leaves the out value at its default.
    /// </summary>
    internal int GetScopeCount(ConstraintScope scope, ObjectRunSpace ownerObjectRunSpace)
    {
      int num;
      (scope == ConstraintScope.Request ? this.runScopeCounts : this.initializationScopeCounts).TryGetValue(ownerObjectRunSpace, out num);
      return num;
    }

    /// <summary>
    /// Reserves in the same order as the checks: all Request constraints first, then the object's
    /// filtered list. Both scopes are cleared first, so the reservation counts start from zero.
    /// </summary>
    internal void ApplyConstraints(ObjectRunSpace ownerObjectRunSpace, ConstraintFilter filter)
    {
      this.ClearAllScopes();
      for (int index = 0; index < this.runConstraints.Count; ++index)
        this.runConstraints[index].Reserve();
      // Returns the list cached by the check for this object when there is one; the filter only
      // matters when the list is built here.
      List<ConstraintBase> constraintList = this.GetConstraintsFor(ownerObjectRunSpace, filter);
      for (int index = 0; index < constraintList.Count; ++index)
        constraintList[index].Reserve();
    }

    /// <summary>
    /// Cancels every live constraint in both scopes. The lists stay as they are, so Reset is still
    /// needed to reuse the manager.
    /// </summary>
    internal void ReleaseAllConstraints()
    {
      for (int index = 0; index < this.allConstraints.Count; ++index)
        this.allConstraints[index].Cancel();
    }

    /// <summary>
    /// Passes a waiting notice to every live constraint in creation order, whatever its scope.
    /// </summary>
    internal void NotifyAllConstraints()
    {
      for (int index = 0; index < this.allConstraints.Count; ++index)
        this.allConstraints[index].NotifyWaiting();
    }

    /// <summary>
    /// A request that could not go on at once waits on its constraints: each one not yet met is
    /// told that it is waited for.
    /// </summary>
    internal void Resume() => NotifyAllConstraints();

    /// <summary>
    /// Returns the manager to an empty state for reuse. Constraint objects stay in the pools,
    /// cleared; per-object lists go to listPool; allocations go back to the location tracker.
    /// </summary>
    internal void Reset()
    {
      // Each constraint is cleared before the lists are emptied, because afterwards there is
      // nothing left to reach it through.
      for (int index = 0; index < this.allConstraints.Count; ++index)
        this.allConstraints[index].Clear();
      this.allConstraints.Clear();
      this.runConstraints.Clear();
      this.initializationConstraints.Clear();
      foreach (List<ConstraintBase> constraintList in this.constraintsByObject.Values)
      {
        // Emptied before being pooled, since GetConstraintsFor appends to a popped list without
        // clearing it.
        constraintList.Clear();
        this.listPool.Push(constraintList);
      }
      this.constraintsByObject.Clear();
      // Zeroing the counts makes the next build reuse pooled objects from the start instead of
      // adding new ones.
      this.materialConstraintCount = 0;
      this.resourceConstraintCount = 0;
      this.conditionConstraintCount = 0;
      this.stockBuffers.Clear();
      if (this.seizeRequest != null)
      {
        this.seizeRequest.Dispose();
        this.seizeRequest = null;
      }
      // Every allocation from CreateMaterialRequest goes back to the tracker before the map is
      // cleared, so the same keys can be added again on the next build.
      foreach (BomGroupAllocation allocation in this.materialRequests.Values)
        this.Context.GetLocationTracker().Return(allocation);
      this.materialRequests.Clear();
      this.OwnerRunSpace = null;
      // Drops every subscriber, so a reused manager starts with no handlers.
      this.StatusChanged = null;
    }

    /// <summary>
    /// Adds one constraint for each row of the logic's constraints table. Rows are read in the
    /// constraint owner's context, with the logic element as the element run space.
    /// </summary>
    private void AddConstraintsFromLogic(ConstraintLogicRunSpace2 constraintLogicRunSpace, ObjectRunSpace ownerObjectRunSpace)
    {
      using (ElementRunSpaceProxy proxy = this.Context.GetRunSpacePool().CreateProxy(ownerObjectRunSpace, (ElementRunSpace) ownerObjectRunSpace.CurrentLocationParent, constraintLogicRunSpace.ParentObjectRunSpace2, this.OwnerRunSpace!.TableRows))
      {
        ConstraintElement definition = (ConstraintElement) constraintLogicRunSpace.Definition;
        // Row count is evaluated through the proxy. Zero rows adds nothing.
        int repeatGroup = definition.Constraints().GetRowCount(proxy, proxy.ParentRunSpace, (ElementRunSpace) constraintLogicRunSpace);
        for (int index = 0; index < repeatGroup; ++index)
        {
          using (TableCellCursor cursor = definition.Constraints().OpenRow(index, proxy, proxy.ParentRunSpace, (ElementRunSpace) constraintLogicRunSpace, DefinitionKind.Instance))
          {
            // Twenty-five columns are read by fixed position, 0 through 24. Every slot is passed
            // on, even those the chosen constraint type never reads.
            ResolvedSlot<EnumPropertyItem> constraintType = cursor.GetSlot<EnumPropertyItem>(0);
            ResolvedSlot<EnumPropertyItem> materialConsumptionType = cursor.GetSlot<EnumPropertyItem>(1);
            ResolvedSlot<ObjectReferenceProperty> materialName = cursor.GetSlot<ObjectReferenceProperty>(2);
            ResolvedSlot<EnumPropertyItem> inventorySiteType = cursor.GetSlot<EnumPropertyItem>(3);
            ResolvedSlot<ObjectNameProperty> inventorySiteObjectName = cursor.GetSlot<ObjectNameProperty>(4);
            ResolvedSlot<ObjectReferenceProperty> bomName = cursor.GetSlot<ObjectReferenceProperty>(5);
            ResolvedSlot<ObjectReferenceProperty> bomGroupName = cursor.GetSlot<ObjectReferenceProperty>(6);
            ResolvedSlot<ExpressionProperty> materialQuantity = cursor.GetSlot<ExpressionProperty>(7);
            ResolvedSlot<ExpressionProperty> materialLotID = cursor.GetSlot<ExpressionProperty>(8);
            ResolvedSlot<EnumPropertyItem> resourceType = cursor.GetSlot<EnumPropertyItem>(9);
            ResolvedSlot<ObjectNameProperty> resourceName = cursor.GetSlot<ObjectNameProperty>(10);
            ResolvedSlot<ViewBinding> resourceListName = cursor.GetSlot<ViewBinding>(11);
            ResolvedSlot<EnumPropertyItem> resourceSelectionGoal = cursor.GetSlot<EnumPropertyItem>(12);
            ResolvedSlot<ExpressionProperty> resourceSelectionValueExpression = cursor.GetSlot<ExpressionProperty>(13);
            ResolvedSlot<ExpressionProperty> numberOfResources = cursor.GetSlot<ExpressionProperty>(14);
            ResolvedSlot<ExpressionProperty> unitsPerResource = cursor.GetSlot<ExpressionProperty>(15);
            ResolvedSlot<ExpressionProperty> resourceSelectionCondition = cursor.GetSlot<ExpressionProperty>(16);
            ResolvedSlot<ExpressionProperty> conditionExpression = cursor.GetSlot<ExpressionProperty>(17);
            ResolvedSlot<EventNameProperty> monitoringEventName = cursor.GetSlot<EventNameProperty>(18);
            ResolvedSlot<ExpressionProperty> loggingConstraintType = cursor.GetSlot<ExpressionProperty>(19);
            ResolvedSlot<ExpressionProperty> loggingConstraintItem = cursor.GetSlot<ExpressionProperty>(20);
            ResolvedSlot<ExpressionProperty> loggingConstraintDescription = cursor.GetSlot<ExpressionProperty>(21);
            ResolvedSlot<EnumPropertyItem> constraintScope = cursor.GetSlot<EnumPropertyItem>(22);
            ResolvedSlot<ExpressionProperty> requestedItemCondition = cursor.GetSlot<ExpressionProperty>(23);
            ResolvedSlot<ExpressionProperty> skipConstraintCondition = cursor.GetSlot<ExpressionProperty>(24);
            // The row index is passed down so that expressions evaluate against this row and
            // material requests are keyed by it.
            this.AddConstraint(proxy, constraintLogicRunSpace, ownerObjectRunSpace, constraintType, materialConsumptionType, materialName, inventorySiteType, inventorySiteObjectName, bomName, bomGroupName, materialQuantity, materialLotID, resourceType, resourceName, resourceListName, resourceSelectionGoal, resourceSelectionValueExpression, numberOfResources, unitsPerResource, resourceSelectionCondition, conditionExpression, monitoringEventName, loggingConstraintType, loggingConstraintItem, loggingConstraintDescription, constraintScope, requestedItemCondition, skipConstraintCondition, index);
          }
        }
      }
    }

    /// <summary>
    /// Picks the builder from the row's constraint type. A row with any other type value adds
    /// nothing.
    /// </summary>
    private void AddConstraint(
      IRunSpaceContext context,
      ConstraintLogicRunSpace2 constraintLogicRunSpace,
      ObjectRunSpace ownerObjectRunSpace,
      ResolvedSlot<EnumPropertyItem> constraintTypePropertyInstance,
      ResolvedSlot<EnumPropertyItem> materialConsumptionTypePropertyInstance,
      ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance,
      ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance,
      ResolvedSlot<ObjectNameProperty> inventorySiteObjectNamePropertyInstance,
      ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance,
      ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance,
      ResolvedSlot<ExpressionProperty> materialQuantityPropertyInstance,
      ResolvedSlot<ExpressionProperty> materialLotIDPropertyInstance,
      ResolvedSlot<EnumPropertyItem> resourceTypePropertyInstance,
      ResolvedSlot<ObjectNameProperty> resourceNamePropertyInstance,
      ResolvedSlot<ViewBinding> resourceListNamePropertyInstance,
      ResolvedSlot<EnumPropertyItem> resourceSelectionGoalPropertyInstance,
      ResolvedSlot<ExpressionProperty> resourceSelectionValueExpressionPropertyInstance,
      ResolvedSlot<ExpressionProperty> numberOfResourcesPropertyInstance,
      ResolvedSlot<ExpressionProperty> unitsPerResourcePropertyInstance,
      ResolvedSlot<ExpressionProperty> resourceSelectionConditionPropertyInstance,
      ResolvedSlot<ExpressionProperty> conditionExpressionPropertyInstance,
      ResolvedSlot<EventNameProperty> monitoringEventNamePropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstance,
      ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstance,
      ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstance,
      ResolvedSlot<ExpressionProperty> skipConstraintConditionPropertyInstance,
      int repeatGroupIndex)
    {
      // A skip condition that evaluates above zero leaves the row out entirely. For example, 1
      // skips the row, while 0 or a negative value keeps it.
      if (skipConstraintConditionPropertyInstance.HasValue() && (double) skipConstraintConditionPropertyInstance.Evaluate(context, context.ParentObjectRunSpace, repeatGroupIndex) > 0.0)
        return;
      switch ((ConstraintType) constraintTypePropertyInstance.EvaluateEnum(context, context.ParentObjectRunSpace, repeatGroupIndex))
      {
        case ConstraintType.MaterialAvailability:
          this.AddMaterialConstraints(context, constraintLogicRunSpace, ownerObjectRunSpace, materialConsumptionTypePropertyInstance, materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, bomNamePropertyInstance, bomGroupNamePropertyInstance, materialQuantityPropertyInstance, materialLotIDPropertyInstance, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
          break;
        case ConstraintType.ResourceAvailability:
          // The resource builder takes no evaluation context; it works from the logic element and
          // the shared seize request.
          this.AddResourceConstraint(constraintLogicRunSpace, ownerObjectRunSpace, resourceTypePropertyInstance, resourceNamePropertyInstance, resourceListNamePropertyInstance, resourceSelectionGoalPropertyInstance, resourceSelectionValueExpressionPropertyInstance, numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance, resourceSelectionConditionPropertyInstance, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
          break;
        case ConstraintType.ConditionExpression:
          this.AddConditionConstraint(context, constraintLogicRunSpace, ownerObjectRunSpace, conditionExpressionPropertyInstance, monitoringEventNamePropertyInstance, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
          break;
      }
    }

    /// <summary>
    /// Consumption type None adds nothing. Only Material, BillOfMaterials and
    /// BillOfMaterialsGroup create constraints.
    /// </summary>
    private void AddMaterialConstraints(
      IRunSpaceContext context,
      ConstraintLogicRunSpace2? constraintLogicRunSpace,
      ObjectRunSpace ownerObjectRunSpace,
      ResolvedSlot<EnumPropertyItem> consumptionTypePropertyInstance,
      ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance,
      ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance,
      ResolvedSlot<ObjectNameProperty> siteObjectNamePropertyInstance,
      ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance,
      ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance,
      ResolvedSlot<ExpressionProperty> quantityPropertyInstance,
      ResolvedSlot<ExpressionProperty> lotIDPropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstance,
      ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstance,
      ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstance,
      int repeatGroupIndex)
    {
      // Consumption type NA returns before anything is resolved or evaluated.
      BOMActionRules bomActionRules = (BOMActionRules) consumptionTypePropertyInstance.EvaluateEnum(context, context.ParentObjectRunSpace, repeatGroupIndex);
      if (bomActionRules == BOMActionRules.NA)
        return;
      // The single material is resolved for Material, or for BillOfMaterials when no group
      // name is set or the BOM name condition tests false. In every other case it stays null, and
      // the BillOfMaterials supplier-link loop below then adds nothing.
      InventoryElementRunSpace? inventoryElement = bomActionRules == BOMActionRules.Material || bomActionRules == BOMActionRules.BillOfMaterials && (!bomGroupNamePropertyInstance.HasValue() || !bomNamePropertyInstance.TestCondition(context, context.ParentObjectRunSpace, repeatGroupIndex)) ? (!materialNamePropertyInstance.HasValue() ? (InventoryElementRunSpace?) null : ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(context, materialNamePropertyInstance, repeatGroupIndex, false, false)) : (InventoryElementRunSpace?) null;
      // A BOM is resolved only for the BillOfMaterials type when a BOM name is given. Otherwise it
      // stays null and no component constraints are built.
      BillOfMaterialsRunSpace? billOfMaterials = bomActionRules != BOMActionRules.BillOfMaterials || !bomNamePropertyInstance.HasValue() ? (BillOfMaterialsRunSpace?) null : ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsRunSpace, ObjectReferenceProperty>(context, bomNamePropertyInstance, repeatGroupIndex, false, false);
      // A BOM group is resolved only for the BillOfMaterialsGroup type when a group name is given.
      BillOfMaterialsGroupRunSpace? billOfMaterialsGroup = bomActionRules != BOMActionRules.BillOfMaterialsGroup || !bomGroupNamePropertyInstance.HasValue() ? (BillOfMaterialsGroupRunSpace?) null : ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsGroupRunSpace, ObjectReferenceProperty>(context, bomGroupNamePropertyInstance, repeatGroupIndex, false, false);
      // An unset site type counts as None, which falls to the default case and leaves the site
      // null.
      InventorySiteType type = !inventorySiteTypePropertyInstance.HasValue() ? InventorySiteType.None : (InventorySiteType) inventorySiteTypePropertyInstance.EvaluateEnum(context, context.ParentObjectRunSpace, repeatGroupIndex);
      BreakpointRunSpace? resolvedSite;
      switch (type)
      {
        case InventorySiteType.AssociatedObject:
          resolvedSite = ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(context, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, repeatGroupIndex, false, false);
          break;
        case InventorySiteType.ParentObject:
          resolvedSite = ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(context, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, repeatGroupIndex, false, false);
          break;
        case InventorySiteType.SpecificObject:
          resolvedSite = ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(context, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, repeatGroupIndex, false, false);
          break;
        default:
          resolvedSite = (BreakpointRunSpace?) null;
          break;
      }
      BreakpointRunSpace? inventorySite = resolvedSite;
      // Unset quantity is 0. For a plain material or a Fixed component quantity this gives 0, and
      // AddMaterialConstraint then skips the constraint.
      double num = quantityPropertyInstance.HasValue() ? (double) quantityPropertyInstance.Evaluate(context, context.ParentObjectRunSpace, repeatGroupIndex) : 0.0;
      string str;
      if (!lotIDPropertyInstance.HasValue())
      {
        // Unset lot ID is the empty string, never null.
        str = string.Empty;
      }
      else
      {
        PropertyInstance.PropertyValue value = lotIDPropertyInstance.Evaluate(context, context.ParentObjectRunSpace, repeatGroupIndex);
        str = value.ToString();
      }
      string lotID = str;
      switch (bomActionRules)
      {
        case BOMActionRules.Material:
          this.AddMaterialConstraint(context, constraintLogicRunSpace, ownerObjectRunSpace, inventoryElement, inventorySite, (QuantityRangeRequirement?) null, (ComponentRequirement?) null, lotID, num, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
          break;
        case BOMActionRules.BillOfMaterials:
          if (billOfMaterials != null)
          {
            // One allocation request for the BOM's default entry. Each component constraint that
            // is actually created is added to it as a piece; skipped components are not.
            AllocationRequest request = this.CreateMaterialRequest(constraintLogicRunSpace, repeatGroupIndex, this.OwnerRunSpace!, ownerObjectRunSpace, (BillOfMaterialsGroupRunSpace?) null, lotID).AddRequest(billOfMaterials.GetDefaultEntry());
            using (ReadOnlyList<ComponentRequirement>.ItemEnumerator enumerator = billOfMaterials.Boms.GetEnumerator())
            {
              while (enumerator.MoveNext())
              {
                ComponentRequirement current = enumerator.Current;
                // Fixed components scale with the row quantity and other quantity types use the
                // component's own amount. For example, Fixed 2 with a row quantity of 5 gives 10,
                // while a non-Fixed 2 stays 2.
                MaterialAvailabilityConstraint? constraint = this.AddMaterialConstraint(context, constraintLogicRunSpace, ownerObjectRunSpace, current.GetSourceRunSpace(), current.SiteRunSpace, (QuantityRangeRequirement?) null, current, lotID, current.GetQuantityType() == ComponentQuantityType.Fixed ? current.GetQuantity() * num : current.GetQuantity(), loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
                if (constraint != null)
                  request.AddPiece((IMaterialRequirement) constraint);
              }
            }
          }
          // The supplier-link constraints are added as well when the single material was resolved.
          // They can run in the same row as the BOM components above.
          if (inventoryElement == null)
            break;
          // Each link's factor is multiplied by the row quantity. For example, a factor of 0.5
          // with a quantity of 4 asks for 2 of the linked material, at the row's own site.
          for (int index = 0; index < inventoryElement.SupplierLinks.Count; ++index)
            this.AddMaterialConstraint(context, constraintLogicRunSpace, ownerObjectRunSpace, inventoryElement.SupplierLinks[index].Item1, inventorySite, (QuantityRangeRequirement?) null, (ComponentRequirement?) null, lotID, inventoryElement.SupplierLinks[index].Item2 * num, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
          break;
        case BOMActionRules.BillOfMaterialsGroup:
          if (billOfMaterialsGroup == null)
            break;
          {
            // One allocation for the whole group, keyed by this logic and row. The BillOfMaterials
            // and group branches exclude each other, so a row creates at most one request.
            BomGroupAllocation allocation = this.CreateMaterialRequest(constraintLogicRunSpace, repeatGroupIndex, this.OwnerRunSpace!, ownerObjectRunSpace, billOfMaterialsGroup, lotID);
            using (ReadOnlyList<QuantityRangeRequirement>.ItemEnumerator groupEnumerator = billOfMaterialsGroup.Groups.GetEnumerator())
            {
              while (groupEnumerator.MoveNext())
              {
                QuantityRangeRequirement groupRequirement = groupEnumerator.Current;
                // One request for each group requirement. It collects the constraints built for
                // that requirement's components.
                AllocationRequest request = allocation.AddRequest(groupRequirement);
                using (ReadOnlyList<ComponentRequirement>.ItemEnumerator enumerator = groupRequirement.Component.Boms.GetEnumerator())
                {
                  while (enumerator.MoveNext())
                  {
                    ComponentRequirement current = enumerator.Current;
                    // Same quantity rule as for a single BOM. The group requirement is passed too,
                    // so the constraint knows which range it belongs to.
                    MaterialAvailabilityConstraint? constraint = this.AddMaterialConstraint(context, constraintLogicRunSpace, ownerObjectRunSpace, current.GetSourceRunSpace(), current.SiteRunSpace, groupRequirement, current, lotID, current.GetQuantityType() == ComponentQuantityType.Fixed ? current.GetQuantity() * num : current.GetQuantity(), loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
                    if (constraint != null)
                      request.AddPiece((IMaterialRequirement) constraint);
                  }
                }
              }
            }
          }
          break;
      }
    }

    /// <summary>
    /// Returns null when the quantity is zero or negative, or when no stock buffer resolves. Null
    /// results are not added to any list or allocation request.
    /// </summary>
    private MaterialAvailabilityConstraint? AddMaterialConstraint(
      IRunSpaceContext tokenRunSpaceContext,
      ConstraintLogicRunSpace2? constraintLogicRunSpace,
      ObjectRunSpace ownerObjectRunSpace,
      InventoryElementRunSpace? inventoryElement,
      BreakpointRunSpace? inventorySite,
      QuantityRangeRequirement? bomGroupRequirement,
      ComponentRequirement? componentRequirement,
      string lotID,
      double quantity,
      ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstance,
      ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstance,
      ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstance,
      int repeatGroupIndex)
    {
      // A non-positive quantity never creates a constraint. When tracing is on, the owner,
      // quantity, material, lot, site, component and group are written out first.
      if (quantity <= 0.0)
      {
        if (this.OwnerRunSpace!.TraceFlag)
        {
          string format = ResourceStrings.NotCreatingMaterialConstraint();
          object obj1 = (object) ownerObjectRunSpace.HierarchicalName;
          object obj2 = (object) quantity;
          string str1 = (inventoryElement != null ? inventoryElement.HierarchicalName : (string?) null) ?? "<none>";
          string str2 = !string.IsNullOrEmpty(lotID) ? lotID : "<unspecified>";
          string str3 = (inventorySite != null ? inventorySite.HierarchicalName : (string?) null) ?? "<none>";
          string? componentName = componentRequirement?.GetComponentName();
          string? str4 = !string.IsNullOrEmpty(componentName) ? componentName : "<unspecified>";
          string str5 = componentRequirement?.GetComponent()?.HierarchicalName ?? "<none>";
          string str6 = bomGroupRequirement?.GetBomGroupRunSpace()?.HierarchicalName ?? "<none>";
          string message = string.Format(format, obj1, obj2, str1, str2, str3, str4, str5, str6);
          this.OwnerRunSpace.traceMethod(this.OwnerRunSpace, ExperimentPhase.Member0, message);
        }
        return (MaterialAvailabilityConstraint?) null;
      }
      // The stock buffer is resolved in the logic element's context when there is one, and in the
      // caller's context for plain material rows. A missing material means no buffer.
      StockBuffer? stockBuffer = inventoryElement != null ? inventoryElement.ResolveRunLogic((IRunSpaceContext?) constraintLogicRunSpace ?? tokenRunSpaceContext, inventorySite) : (StockBuffer?) null;
      if (stockBuffer == null)
        return (MaterialAvailabilityConstraint?) null;
      // Recorded so that ClearScope can clear this buffer's marks. A buffer that is already
      // recorded is kept only once.
      this.stockBuffers.Add(stockBuffer);
      MaterialAvailabilityConstraint constraint;
      // Reuses the next pooled object when one exists; otherwise a new one is created and kept for
      // later builds.
      if (this.materialConstraintCount < this.materialConstraintPool.Count)
      {
        constraint = this.materialConstraintPool[this.materialConstraintCount];
      }
      else
      {
        constraint = new MaterialAvailabilityConstraint(this);
        this.materialConstraintPool.Add(constraint);
      }
      ++this.materialConstraintCount;
      constraint.Initialize(constraintLogicRunSpace, ownerObjectRunSpace, stockBuffer, bomGroupRequirement, componentRequirement, lotID, quantity, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
      this.allConstraints.Add((ConstraintBase) constraint);
      // Initialize sets the scope, so the list is chosen after it runs. Request goes to the
      // primary list and any other scope to the secondary list.
      if (constraint.ConstraintScope == ConstraintScope.Request)
        this.runConstraints.Add((ConstraintBase) constraint);
      else
        this.initializationConstraints.Add((ConstraintBase) constraint);
      return constraint;
    }

    private void AddResourceConstraint(
      ConstraintLogicRunSpace2 constraintLogicRunSpace,
      ObjectRunSpace ownerObjectRunSpace,
      ResolvedSlot<EnumPropertyItem> resourceTypePropertyInstance,
      ResolvedSlot<ObjectNameProperty> resourceNamePropertyInstance,
      ResolvedSlot<ViewBinding> resourceListNamePropertyInstance,
      ResolvedSlot<EnumPropertyItem> selectionGoalPropertyInstance,
      ResolvedSlot<ExpressionProperty> selectionValueExpressionPropertyInstance,
      ResolvedSlot<ExpressionProperty> numberOfResourcesPropertyInstance,
      ResolvedSlot<ExpressionProperty> unitsPerResourcePropertyInstance,
      ResolvedSlot<ExpressionProperty> selectionConditionPropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstance,
      ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstance,
      ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstance,
      int repeatGroupIndex)
    {
      // Created on the first resource row only. Later rows enqueue into the same request.
      this.seizeRequest = this.seizeRequest ?? this.Context.GetReleaseHandler().CreateRequest(this.OwnerRunSpace!, ownerObjectRunSpace, (EnumPropertyItem?) null, (ExpressionProperty?) null, (ExpressionProperty?) null, false);
      // When enqueueing fails no constraint is added, and the count and lists stay unchanged.
      if (!this.seizeRequest!.TryEnqueueFromProperties(constraintLogicRunSpace, resourceTypePropertyInstance, resourceNamePropertyInstance, resourceListNamePropertyInstance, ResolvedSlot<EnumPropertyItem>.Empty, numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance, selectionGoalPropertyInstance, selectionValueExpressionPropertyInstance, selectionConditionPropertyInstance, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<NodeNameProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty, repeatGroupIndex, false))
        return;
      ResourceAvailabilityConstraint constraint;
      if (this.resourceConstraintCount < this.resourceConstraintPool.Count)
      {
        constraint = this.resourceConstraintPool[this.resourceConstraintCount];
      }
      else
      {
        constraint = new ResourceAvailabilityConstraint(this);
        this.resourceConstraintPool.Add(constraint);
      }
      ++this.resourceConstraintCount;
      // The constraint is bound to the seize request's entry at PoolIndex - 1.
      constraint.Initialize(constraintLogicRunSpace, ownerObjectRunSpace, this.seizeRequest!.Requests[this.seizeRequest!.PoolIndex - 1], loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
      this.allConstraints.Add((ConstraintBase) constraint);
      if (constraint.ConstraintScope == ConstraintScope.Request)
        this.runConstraints.Add((ConstraintBase) constraint);
      else
        this.initializationConstraints.Add((ConstraintBase) constraint);
    }

    private void AddConditionConstraint(
      IRunSpaceContext context,
      ConstraintLogicRunSpace2 constraintLogicRunSpace,
      ObjectRunSpace ownerObjectRunSpace,
      ResolvedSlot<ExpressionProperty> conditionExpressionPropertyInstance,
      ResolvedSlot<EventNameProperty> monitoringEventNamePropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstance,
      ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstance,
      ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstance,
      ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstance,
      int repeatGroupIndex)
    {
      // The condition is kept as text. A missing or empty expression adds no constraint.
      string str = conditionExpressionPropertyInstance.HasValue() ? conditionExpressionPropertyInstance.EvaluateText(context, context.ParentObjectRunSpace, repeatGroupIndex, true, false) : string.Empty;
      if (string.IsNullOrEmpty(str))
        return;
      // The event to monitor is resolved from the row's monitoring event slot.
      ElementEvent monitoredEventDescriptor = ElementResolver.ResolveChangeoverMatrixByProperty(context, monitoringEventNamePropertyInstance, repeatGroupIndex);
      ExpressionConstraint constraint;
      // Reuses a pooled expression constraint in the same way as the material and resource
      // builders.
      if (this.conditionConstraintCount < this.conditionConstraintPool.Count)
      {
        constraint = this.conditionConstraintPool[this.conditionConstraintCount];
      }
      else
      {
        constraint = new ExpressionConstraint(this);
        this.conditionConstraintPool.Add(constraint);
      }
      ++this.conditionConstraintCount;
      constraint.Initialize(constraintLogicRunSpace, ownerObjectRunSpace, str, conditionExpressionPropertyInstance, monitoredEventDescriptor, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupIndex);
      this.allConstraints.Add((ConstraintBase) constraint);
      if (constraint.ConstraintScope == ConstraintScope.Request)
        this.runConstraints.Add((ConstraintBase) constraint);
      else
        this.initializationConstraints.Add((ConstraintBase) constraint);
    }

    /// <summary>
    /// Returns the cached list for the object when there is one, whatever the filter. Otherwise it
    /// builds the list from the non-Request constraints that IsBlockedFor accepts for this object
    /// and filter, and caches it until Reset.
    /// </summary>
    private List<ConstraintBase> GetConstraintsFor(ObjectRunSpace ownerObjectRunSpace, ConstraintFilter filter)
    {
      List<ConstraintBase>? constraintList1;
      if (this.constraintsByObject.TryGetValue(ownerObjectRunSpace, out constraintList1))
        return constraintList1;
      // Pooled lists arrive empty because Reset clears them before pushing.
      List<ConstraintBase> constraintList2 = this.listPool.Count <= 0 ? new List<ConstraintBase>() : this.listPool.Pop();
      foreach (ConstraintBase constraint in this.initializationConstraints)
      {
        if (constraint.IsBlockedFor(ownerObjectRunSpace, filter))
          constraintList2.Add(constraint);
      }
      this.constraintsByObject.Add(ownerObjectRunSpace, constraintList2);
      return constraintList2;
    }

    /// <summary>
    /// Request is cleared before RequestedItem; each call clears its own stock-buffer marks and
    /// count dictionary.
    /// </summary>
    private void ClearAllScopes()
    {
      this.ClearScope(ConstraintScope.Request);
      this.ClearScope(ConstraintScope.RequestedItem);
    }

    /// <summary>
    /// Clears this scope's marks on every recorded stock buffer, then the count dictionary that
    /// belongs to the scope. Any other scope value only clears the buffers.
    /// </summary>
    private void ClearScope(ConstraintScope scope)
    {
      foreach (StockBuffer stockBuffer in this.stockBuffers)
        stockBuffer.ClearConstraints(scope);
      switch (scope)
      {
        case ConstraintScope.Request:
          this.runScopeCounts.Clear();
          break;
        case ConstraintScope.RequestedItem:
          this.initializationScopeCounts.Clear();
          break;
      }
    }

    /// <summary>
    /// Null means every Request constraint. An object means that object's cached list, and nothing
    /// happens if the list has not been built yet.
    /// </summary>
    private void ResetStockChecks(ObjectRunSpace? ownerObjectRunSpace)
    {
      if (ownerObjectRunSpace == null)
      {
        for (int index = 0; index < this.runConstraints.Count; ++index)
        {
          if (this.runConstraints[index] is IMaterialRequirement requirement)
          {
            // Only material requirements hold a stock check. Setting the result back to null makes
            // the next evaluation check the stock again, and the pending reservation is reset with
            // it.
            requirement.StockAvailabilityCheckResult = new bool?();
            requirement.PendingStockReservation.Reset();
          }
        }
      }
      else
      {
        List<ConstraintBase>? constraintList;
        if (!this.constraintsByObject.TryGetValue(ownerObjectRunSpace, out constraintList))
          return;
        for (int index = 0; index < constraintList.Count; ++index)
        {
          if (constraintList[index] is IMaterialRequirement requirement)
          {
            // Same reset as above, but applied to the object's cached list of non-Request
            // constraints.
            requirement.StockAvailabilityCheckResult = new bool?();
            requirement.PendingStockReservation.Reset();
          }
        }
      }
    }
  }
}
