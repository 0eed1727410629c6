/*
 * Models a token's need for a quantity of one material at a stock buffer, optionally narrowed to a
 * BOM alternative, a component and a lot. Initialize hooks the instance to the buffer and BOM
 * requirements, builds the reservation key and may register new demand with the buffer.
 * CheckConstraintCore caches an availability result, either from a BOM group allocation supplied
 * by the base host or from a projected allocation. ReserveConstraintCore then takes from the
 * reservation pool whatever that projection exceeds on-hand stock. Backorder state changes through
 * a scheduled policy check and BOM minimum/maximum events, and each change reaches the buffer as a
 * signed RecordBackorder delta.
 */
namespace ValueProviders;

using System;
using System.Runtime.CompilerServices;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Storage;
using App.Support2;
using Constraints;
using Logs;
using Dorvetec.Engine.Materials.Inventory;
using Dorvetec.DorvetecEnums;
using BomGroupAllocation = global::Allocation.AllocationBatch;

#nullable disable
internal sealed class MaterialAvailabilityConstraint : ConstraintBase, IMaterialRequirement
{
  private double quantity;
  private bool notifiedNewDemandOrder;
  private bool checkedAllowBackorderPolicy;
  private double quantityBackordered;
  private readonly StockAllocator projectedStockAllocation;
  /// <summary>
  /// Null means no check has run yet. Once it is set, CheckConstraintCore reuses the value instead
  /// of allocating again, and Clear does not reset it.
  /// </summary>
  private bool? stockAvailabilityCheckResult;
  private bool canComplete;
  private int listIndex;
  /// <summary>
  /// These delegates are kept in fields so that the matching Remove calls in the setters receive
  /// the same instances that were added.
  /// </summary>
  private readonly EventHandler<LevelChangedEventArgs> stockLevelChangedHandler;
  private readonly EventHandler bomMinimumChangedHandler;
  private readonly EventHandler bomMaximumChangedHandler;
  private readonly EventHandler componentMinimumChangedHandler;
  private readonly EventHandler componentMaximumChangedHandler;
  /// <summary>
  /// Rented once per instance from the run clock's item pool and left inactive.
  /// NotifyWaitingForConstraintCore reschedules it, and Clear cancels it.
  /// </summary>
  private readonly ScheduledItem backorderPolicyItem;
  private StockBuffer stockBuffer;
  private QuantityRangeRequirement alternativeBom;
  private ComponentRequirement bomComponent;
  /// <summary>
  /// Composite key of owner, buffer, BOM group, component, component ID and lot. Initialize builds
  /// it, and Clear resets it to default.
  /// </summary>
  private ReservationRequest stockKey;
  private double quantityAllocated;
  /// <summary>
  /// Scales QuantityRemaining. Initialize and Clear set it back to 1.
  /// </summary>
  private double quantityRemainingMultiplier;
  private bool isBackordered;
  private string lotID = string.Empty;

  public MaterialAvailabilityConstraint(ConstraintManager manager) : base(manager, ConstraintType.MaterialAvailability)
  {
    stockLevelChangedHandler = new EventHandler<LevelChangedEventArgs>(OnStockLevelChanged);
    projectedStockAllocation = new StockAllocator(this);
    bomMinimumChangedHandler = new EventHandler(OnBomMinimumChanged);
    bomMaximumChangedHandler = new EventHandler(OnBomMaximumChanged);
    componentMinimumChangedHandler = new EventHandler(OnComponentMinimumChanged);
    componentMaximumChangedHandler = new EventHandler(OnComponentMaximumChanged);
    // This line can use base.ConstraintHost() because the base constructor has already stored the
    // manager by the time this body runs.
    backorderPolicyItem = base.ConstraintHost().Context.GetRunClock().GetItemPool().Rent();
    backorderPolicyItem.IsActive(false);
    backorderPolicyItem.Handler(new BreakpointHandler(OnBackorderPolicyCheck));
  }

  public event EventHandler<QuantityChangedEventArgs> QuantityAllocatedChanged;

  internal void Initialize(
    ConstraintLogicRunSpace2 constraintLogicRunSpace,
    ObjectRunSpace owner,
    StockBuffer buffer,
    QuantityRangeRequirement alternativeBom,
    ComponentRequirement bomComponent,
    string lotID,
    double quantity,
    ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstance,
    ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstance,
    ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstance,
    ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstance,
    ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstance,
    int repeatGroupRowIndex)
  {
    // The base initialization runs first because the steps below read TokenRunSpace and
    // OwnerObjectRunSpace.
    Initialize(constraintLogicRunSpace, owner, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, repeatGroupRowIndex);
    // The buffer must be set before the text and key steps, because Item and Location are read
    // from it.
    SetStockBuffer(buffer);
    AlternativeBom = alternativeBom;
    BomComponent = bomComponent;
    SetLotID(lotID);
    SetQuantity(quantity);
    // Instances are reused after Clear, so the counters and flags are reset here, including the
    // backorder and demand fields that Clear leaves untouched.
    quantityAllocated = 0.0;
    quantityRemainingMultiplier = 1.0;
    QuantityBackordered = 0.0;
    NotifiedNewDemandOrder = false;
    CheckedAllowBackorderPolicy = false;
    SetScopeText(Item?.HierarchicalName ?? string.Empty);
    SetTypeDefaultText("Material Availability");
    // Each part appears only when present. For example, alternative A, component item C, component
    // ID x, material M, lot L and location S give "A/C/x/M.L@S", with display names used for the
    // elements.
    SetItemDefaultText((AlternativeItem != null ? $"{AlternativeItem.GetHierarchicalDisplayName()}/" : "") + (ComponentItem != null ? $"{ComponentItem.GetHierarchicalDisplayName()}/" : "") + (!string.IsNullOrWhiteSpace(ComponentID) ? $"{ComponentID}/" : "") + Item?.GetHierarchicalDisplayName() + (!string.IsNullOrWhiteSpace(LotID) ? $".{LotID}" : "") + (Location != null ? $"@{((ElementRunSpace) Location).GetHierarchicalDisplayName()}" : ""));
    SetDescriptionDefaultText(buffer.MaterialRunSpace?.GetDisplayTitle() ?? string.Empty);
    // Other constraints that share this key share the per-scope amounts read in
    // ReserveConstraintCore.
    stockKey = new ReservationRequest(OwnerObjectRunSpace, stockBuffer, AlternativeItem, ComponentItem, ComponentID, LotID);
    // A missing BOM requirement counts as satisfied. Demand is registered only when both
    // requirements allow it and the context treats stock constraints as demand.
    if ((AlternativeBom?.IsSatisfied(TokenRunSpace, OwnerObjectRunSpace) ?? true) && (BomComponent?.CanAllocate(TokenRunSpace, OwnerObjectRunSpace, LotID, AlternativeItem) ?? true))
    {
      if (base.ConstraintHost().Context.IsStockConstraintDemand())
        ConstraintHost().NotifyNewDemand(this);
    }
  }

  /// <summary>
  /// This hides the base method. Inside this class, ConstraintHost() returns the stock buffer,
  /// while base.ConstraintHost() returns the base host that carries Context.
  /// </summary>
  [SpecialName]
  public new StockBuffer ConstraintHost() => stockBuffer;

  [SpecialName]
  private void SetStockBuffer(StockBuffer value)
  {
    // The early return for the same buffer prevents a second subscription. Passing null only
    // unsubscribes, which Clear relies on.
    if (value == stockBuffer)
      return;
    stockBuffer?.RemoveLevelChanged(stockLevelChangedHandler);
    stockBuffer = value;
    stockBuffer?.AddLevelChanged(stockLevelChangedHandler);
  }

  protected override bool CheckConstraintCore()
  {
    if (TokenRunSpace.TraceFlag)
    {
      string message = string.Format(ResourceStrings.MaterialAvailabilityCheckTrace(), new object[8]
      {
        OwnerObjectRunSpace.HierarchicalName,
        Quantity,
        Item?.HierarchicalName ?? "<none>",
        !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
        Location?.HierarchicalName ?? "<none>",
        !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
        ComponentItem?.HierarchicalName ?? "<none>",
        AlternativeItem?.HierarchicalName ?? "<none>"
      });
      TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0, message);
    }
    // A result is computed only while none is cached.
    if (!StockAvailabilityCheckResult.HasValue)
    {
      // When the base host supplies a group allocation for this logic and row, the allocation is
      // made through it. This branch does not set the cached result itself, so if that result is
      // still null the method returns false.
      BomGroupAllocation allocation = base.ConstraintHost().GetMaterialRequest(LogicRunSpace, RepeatGroupRowIndex);
      if (allocation != null)
      {
        allocation.Allocate(AllowPartialAllocationType.Never);
      }
      else
      {
        // The projected allocation asks for QuantityRemaining with no partial fill. Any quantity
        // above zero counts as available.
        ProjectedStockAllocation.Allocate(AllocationRestrictionType.Unrestricted, AllowPartialAllocationType.Never, QuantityRemaining);
        StockAvailabilityCheckResult = new bool?(ProjectedStockAllocation.GetAllocatedQuantity() > 0.0);
      }
    }
    // The unavailable trace is written only on failure and only when tracing is on.
    if (!StockAvailabilityCheckResult.GetValueOrDefault() && TokenRunSpace.TraceFlag)
    {
      string message = string.Format(ResourceStrings.MaterialUnavailableTrace(), new object[7]
      {
        Quantity,
        Item?.HierarchicalName ?? "<none>",
        !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
        Location?.HierarchicalName ?? "<none>",
        !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
        ComponentItem?.HierarchicalName ?? "<none>",
        AlternativeItem?.HierarchicalName ?? "<none>"
      });
      TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0, message);
    }
    return StockAvailabilityCheckResult.GetValueOrDefault();
  }

  protected override void ReserveConstraintCore()
  {
    // Reads the amount already recorded for this key in Request scope, and also adds the
    // RequestedItem-scope amount when this constraint uses that scope.
    double num1 = ConstraintHost().GetConstraint(ConstraintScope.Request, stockKey);
    if (ConstraintScope == ConstraintScope.RequestedItem)
      num1 += ConstraintHost().GetConstraint(ConstraintScope.RequestedItem, stockKey);
    // Shortfall beyond on-hand stock for the key. For example, a projection of 5 plus 3 already
    // recorded against 6 on hand gives 2. With 10 on hand the result is 0 and nothing is
    // allocated.
    double num2 = Math.Max(ProjectedStockAllocation.GetAllocatedQuantity() + num1 - ConstraintHost().OnHandByComponent(stockKey), 0.0);
    if (num2 > 0.0)
    {
      base.ConstraintHost().Context.GetStockReservationPool().AllocateStock(ConstraintHost(), TokenRunSpace, OwnerObjectRunSpace, AlternativeItem, ComponentItem, ComponentID, LotID, num2, double.PositiveInfinity);
      // This goes through SetQuantityAllocated, so QuantityAllocatedChanged fires and
      // QuantityRemaining drops.
      SetQuantityAllocated(QuantityAllocated + num2);
      // If the new remaining quantity no longer matches the recorded backorder, the difference is
      // recorded before the flag is cleared below.
      if (IsBackordered && !FloatComparer.AreClose(QuantityRemaining, QuantityBackordered, 1E-09, 1E-12))
        ConstraintHost().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining - QuantityBackordered);
    }
    // If the remaining quantity is still positive, clearing through the setter records minus that
    // quantity.
    IsBackordered = false;
    if (NotifiedNewDemandOrder)
    {
      ConstraintHost().RetractOrder(this);
      // The fill amount is the pool allocation from this call and can be 0.
      ConstraintHost().AddFillAmount(this, num2);
    }
    // Stores the projected quantity under this constraint's scope and key, where later constraints
    // with the same key read it at the top of this method.
    ConstraintHost().SetConstraint(ConstraintScope, stockKey, ProjectedStockAllocation.GetAllocatedQuantity());
  }

  protected override void CancelConstraintCore()
  {
    // Without a registered demand there is nothing to release.
    if (!NotifiedNewDemandOrder)
      return;
    IsBackordered = false;
    // Whether the scheduled policy check has already run decides which buffer release call is
    // made.
    if (CheckedAllowBackorderPolicy)
      ConstraintHost().ReleaseBackorderOrder(this);
    else
      ConstraintHost().ReleaseBackorder(this);
  }

  protected override void NotifyWaitingForConstraintCore()
  {
    // The policy timer runs only when the context treats stock constraints as demand.
    if (!base.ConstraintHost().Context.IsStockConstraintDemand())
      return;
    // Cancelling before scheduling re-arms the item from this call instead of scheduling it while
    // it is still pending.
    base.ConstraintHost().Context.GetRunClock().Cancel(backorderPolicyItem);
    base.ConstraintHost().Context.GetRunClock().Schedule(backorderPolicyItem);
  }

  protected override bool AlwaysIncludeLoggingConstraintItemDefault => ComponentItem != null;

  /// <summary>
  /// Setting the buffer and BOM requirements to null unhooks all five event handlers, so a pooled
  /// instance no longer reacts to the old buffer's events.
  /// </summary>
  internal override void Clear()
  {
    SetStockBuffer((StockBuffer) null);
    AlternativeBom = (QuantityRangeRequirement) null;
    BomComponent = (ComponentRequirement) null;
    stockKey = default(ReservationRequest);
    quantityAllocated = 0.0;
    quantityRemainingMultiplier = 1.0;
    isBackordered = false;
    base.ConstraintHost().Context.GetRunClock().Cancel(backorderPolicyItem);
    // The base Clear runs last, after this class's own state is reset.
    base.Clear();
  }

  /// <summary>
  /// Item and Location come from the current buffer, so both change when SetStockBuffer changes it.
  /// </summary>
  public InventoryElementRunSpace Item => ConstraintHost().MaterialRunSpace;

  public BreakpointRunSpace Location => ConstraintHost().StockRunSpace;

  /// <summary>
  /// Null when there is no alternative BOM. ComponentItem is likewise null without a component, and
  /// ComponentID is then empty.
  /// </summary>
  public BillOfMaterialsGroupRunSpace AlternativeItem => AlternativeBom?.GetBomGroupRunSpace();

  public BillOfMaterialsRunSpace ComponentItem => BomComponent?.GetComponent();

  public string ComponentID => BomComponent?.GetComponentName() ?? string.Empty;

  public string LotID => lotID;

  [SpecialName]
  private void SetLotID(string value) => lotID = value;

  public QuantityRangeRequirement AlternativeBom
  {
    get => alternativeBom;
    // Moves the minimum and maximum subscriptions to the new requirement. A minimum change
    // re-evaluates demand, and a maximum change clears the backorder.
    private set
    {
      if (value == alternativeBom)
        return;
      alternativeBom?.RemoveMinimumChanged(bomMinimumChangedHandler);
      alternativeBom?.RemoveMaximumChanged(bomMaximumChangedHandler);
      alternativeBom = value;
      alternativeBom?.AddMinimumChanged(bomMinimumChangedHandler);
      alternativeBom?.AddMaximumChanged(bomMaximumChangedHandler);
    }
  }

  public ComponentRequirement BomComponent
  {
    get => bomComponent;
    private set
    {
      if (value == bomComponent)
        return;
      bomComponent?.RemoveMinimumChanged(componentMinimumChangedHandler);
      bomComponent?.RemoveMaximumChanged(componentMaximumChangedHandler);
      bomComponent = value;
      bomComponent?.AddMinimumChanged(componentMinimumChangedHandler);
      bomComponent?.AddMaximumChanged(componentMaximumChangedHandler);
    }
  }

  public ReservationRequest StockKey => stockKey;

  /// <summary>
  /// True when the buffer counts at least one reservation under this key.
  /// </summary>
  public bool StockReservationExists() => ConstraintHost().CountByComponent(stockKey) > 0;

  public double Quantity => quantity;

  [SpecialName]
  private void SetQuantity(double value) => quantity = value;

  public double QuantityAllocated => quantityAllocated;

  [SpecialName]
  private void SetQuantityAllocated(double value)
  {
    double num = quantityAllocated;
    quantityAllocated = value;
    // No event is raised for a change within tolerance. For example, moving from 2.0 to 2.0 +
    // 1E-13 stays silent.
    if (FloatComparer.AreClose(quantityAllocated, num, 1E-09, 1E-12))
      return;
    EventHandler<QuantityChangedEventArgs> eventHandler = QuantityAllocatedChanged;
    if (eventHandler == null)
      return;
    eventHandler((object) this, new QuantityChangedEventArgs(num, quantityAllocated));
  }

  /// <summary>
  /// For example, Quantity 10, allocated 4 and a multiplier of 0.5 give 3. An infinite allocation
  /// makes the remaining quantity 0 whatever the multiplier.
  /// </summary>
  public double QuantityRemaining => (double.IsInfinity(QuantityAllocated) ? 0.0 : FloatComparer.Snap(Quantity - QuantityAllocated, 1E-08)) * QuantityRemainingMultiplier;

  public double QuantityRemainingMultiplier
  {
    get => quantityRemainingMultiplier;
    set
    {
      quantityRemainingMultiplier = value;
      // Changing the multiplier changes QuantityRemaining. While backordered, the gap between it
      // and QuantityBackordered is recorded as an extra delta.
      if (!IsBackordered || FloatComparer.AreClose(QuantityRemaining, QuantityBackordered, 1E-09, 1E-12))
        return;
      ConstraintHost().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining - QuantityBackordered);
    }
  }

  public bool NotifiedNewDemandOrder
  {
    get => notifiedNewDemandOrder;
    set => notifiedNewDemandOrder = value;
  }

  public bool CheckedAllowBackorderPolicy
  {
    get => checkedAllowBackorderPolicy;
    set => checkedAllowBackorderPolicy = value;
  }

  public bool IsBackordered
  {
    get => isBackordered;
    set
    {
      if (value == isBackordered)
        return;
      // Clearing a backorder with 3 remaining records -3, and nothing is recorded when nothing
      // remains. Setting it again with 4 remaining records +4 below.
      if (isBackordered && QuantityRemaining > 0.0)
      {
        if (TokenRunSpace.TraceFlag)
        {
          string message = string.Format(ResourceStrings.BackorderRemovedTrace(), new object[8]
          {
            OwnerObjectRunSpace.HierarchicalName,
            QuantityRemaining,
            Item?.HierarchicalName ?? "<none>",
            !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
            Location?.HierarchicalName ?? "<none>",
            !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
            ComponentItem?.HierarchicalName ?? "<none>",
            AlternativeItem?.HierarchicalName ?? "<none>"
          });
          TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0, message);
        }
        ConstraintHost().RecordBackorder(this, OwnerObjectRunSpace, -QuantityRemaining);
      }
      // The field changes between the removal and the addition, so each path reads
      // QuantityRemaining at its own point.
      isBackordered = value;
      if (!isBackordered)
        return;
      if (TokenRunSpace.TraceFlag)
      {
        string message = string.Format(ResourceStrings.BackorderAddedTrace(), new object[8]
        {
          OwnerObjectRunSpace.HierarchicalName,
          QuantityRemaining,
          Item?.HierarchicalName ?? "<none>",
          !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
          Location?.HierarchicalName ?? "<none>",
          !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
          ComponentItem?.HierarchicalName ?? "<none>",
          AlternativeItem?.HierarchicalName ?? "<none>"
        });
        TokenRunSpace.traceMethod(TokenRunSpace, ExperimentPhase.Member0, message);
      }
      ConstraintHost().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining);
    }
  }

  /// <summary>
  /// This class only resets it to zero. It is compared with QuantityRemaining when an extra
  /// backorder delta is recorded.
  /// </summary>
  public double QuantityBackordered
  {
    get => quantityBackordered;
    set => quantityBackordered = value;
  }

  public StockAllocator ProjectedStockAllocation => projectedStockAllocation;

  // The requirement as the stock buffer reads it, under the interface's names; the mapping is the
  // one StockRequirement gives the same interface.
  global::App.Tokens.TokenRunSpace IMaterialRequirement.ParentToken => TokenRunSpace;

  ObjectRunSpace IMaterialRequirement.ParentObjectDef => OwnerObjectRunSpace;

  InventoryElementRunSpace IMaterialRequirement.MaterialRunSpace => Item;

  BreakpointRunSpace IMaterialRequirement.SiteObjectRunSpace => Location;

  BillOfMaterialsGroupRunSpace IMaterialRequirement.BillOfMaterialsGroupRunSpace => AlternativeItem;

  BillOfMaterialsRunSpace IMaterialRequirement.BillOfMaterialsRunSpace => ComponentItem;

  string IMaterialRequirement.MaterialName => ComponentID;

  string IMaterialRequirement.MaterialDisplayName => LotID;

  QuantityRangeRequirement IMaterialRequirement.AlternativeBOM => AlternativeBom;

  ComponentRequirement IMaterialRequirement.BOMComponent => BomComponent;

  StockAllocator IMaterialRequirement.PendingStockReservation => ProjectedStockAllocation;

  public bool? StockAvailabilityCheckResult
  {
    get => stockAvailabilityCheckResult;
    set => stockAvailabilityCheckResult = value;
  }

  /// <summary>
  /// CanComplete and ListIndex are plain storage that this class never reads.
  /// </summary>
  public bool CanComplete
  {
    get => canComplete;
    set => canComplete = value;
  }

  public int ListIndex
  {
    get => listIndex;
    set => listIndex = value;
  }

  private void OnStockLevelChanged(object sender, LevelChangedEventArgs e)
  {
    if (IsCompleted)
      return;
    // A completed constraint ignores stock changes. Otherwise the status change carries true only
    // when the level rose.
    bool flag = e.NewLevel() > e.PreviousLevel();
    base.ConstraintHost().RaiseStatusChanged((ConstraintBase) this, flag);
  }

  private void OnBomMinimumChanged(object sender, EventArgs e)
  {
    if (IsCompleted)
      return;
    ReevaluateDemand();
  }

  private void OnBomMaximumChanged(object sender, EventArgs e)
  {
    // A change to the maximum withdraws any backorder, which also reverses the recorded amount.
    if (IsCompleted)
      return;
    IsBackordered = false;
  }

  private void OnComponentMinimumChanged(object sender, EventArgs e)
  {
    if (IsCompleted)
      return;
    ReevaluateDemand();
  }

  private void OnComponentMaximumChanged(object sender, EventArgs e)
  {
    if (IsCompleted)
      return;
    IsBackordered = false;
  }

  private void OnBackorderPolicyCheck(ScheduledItem item)
  {
    if (IsCompleted)
      return;
    // Marks the policy as checked and backorders only when demand was registered. Cancel and
    // ReevaluateDemand read that mark.
    CheckedAllowBackorderPolicy = true;
    IsBackordered = NotifiedNewDemandOrder;
  }

  private void ReevaluateDemand()
  {
    // Does nothing while a BOM requirement is unsatisfied or cannot allocate. Demand is registered
    // at most once, guarded by NotifiedNewDemandOrder.
    if (!(AlternativeBom?.IsSatisfied(TokenRunSpace, OwnerObjectRunSpace) ?? true) || !(BomComponent?.CanAllocate(TokenRunSpace, OwnerObjectRunSpace, LotID, AlternativeItem) ?? true))
      return;
    if (base.ConstraintHost().Context.IsStockConstraintDemand() && !NotifiedNewDemandOrder)
      ConstraintHost().NotifyNewDemand(this);
    // The backorder is restored only after the policy check has run and only when no backorder is
    // already set. A status change with the flag true is raised after it.
    if (!CheckedAllowBackorderPolicy || IsBackordered)
      return;
    IsBackordered = base.ConstraintHost().Context.IsStockConstraintDemand();
    base.ConstraintHost().RaiseStatusChanged((ConstraintBase) this, true);
  }
}
