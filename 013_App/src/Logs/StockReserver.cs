/*
 * Turns a rules repeat group into stock selectors, one per phase and starting storage area, and
 * tries them in order to reserve stock for a requirement. Initialize reads each usable row once
 * into a RuleEntry. TryReserve calls PrepareSelectors, which returns the previous selectors to the
 * run-space CandidatePool, filters rules by their stock requirement condition, groups them by
 * phase and area, and sorts the groups. Each selector is then tried in turn after its rank and
 * area are written into caller states, stopping at the first success. Reset gives everything back
 * and must run before the reserver is initialized again.
 */
using System;
using System.Collections.Generic;

using AddInContexts;

using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;

using Engine;

using ProcessSteps;

using Dorvetec.Engine.Materials.Storage;
using Dorvetec.DorvetecEnums;

namespace Logs;

/// <summary>
/// Determines which stock in a storage area can be reserved for a stock reservation request.
/// </summary>
internal class StockReserver
{
    /// <summary>
    /// Run space whose context, trace flag and parent run space are used for every evaluation here;
    /// null after Reset.
    /// </summary>
    private TokenRunSpace _entity;
    /// <summary>
    /// Removal or Putaway, chosen in Initialize; within this class it only selects which trace
    /// message formats are used.
    /// </summary>
    private StockReservationType _reservationType;
    /// <summary>
    /// These three are per-type rule counts for the current requirement: PrepareSelectors rebuilds
    /// them, ReleaseSelectors zeroes them, and only the trace summary reads them.
    /// </summary>
    private int _preferredCount;
    private int _immediateUseCount;
    private int _deferredUseCount;
    private TravelingEntity _storage;
    /// <summary>
    /// Created once in the constructor, so the Storage setter passes the same delegate instance to
    /// both AddInitializedHandler and RemoveInitializedHandler.
    /// </summary>
    private readonly EventHandler _storageInitializedHandler;
    /// <summary>
    /// Rows read by Initialize, in repeat-group row order; only appended there and cleared by
    /// Reset.
    /// </summary>
    private readonly List<RuleEntry> _rules = [];
    /// <summary>
    /// Selectors for the current requirement, taken from the CandidatePool and later sorted; they
    /// stay out of the pool until the next PrepareSelectors or Reset.
    /// </summary>
    private readonly List<StockSelector> _selectors = [];
    /// <summary>
    /// Maps a (phase, starting area) pair to its selector's position in _selectors while
    /// PrepareSelectors builds them; the later Sort reorders the list, so these positions hold only
    /// during that loop.
    /// </summary>
    private readonly Dictionary<(int PhaseNumber, StorageGroup StartingStorageArea), int> _selectorIndices = [];
 
    public StockReserver()
    {
        _storageInitializedHandler = OnStorageInitialized;
    }

    /// <summary>
    /// Binds this reserver to a storage and an entity and caches one RuleEntry per usable row of
    /// rules. A row is dropped when its slot 7 expression is positive (1 drops it; 0 or -1 keeps
    /// it) or when slot 1 resolves no storage area.
    /// </summary>
    internal void Initialize(TravelingEntity storage, TokenRunSpace entity, RepeatGroup rules)
    {
        Storage = storage;
        SetEntity(entity);

        StockReservationType reservationType;
        // A ReserveStockStepInstance host gives Removal; any other host gives Putaway.
        if (entity.simulationHost is ReserveStockStepInstance)
        {
            reservationType = StockReservationType.Removal;
        }
        else
        {
            reservationType = StockReservationType.Putaway;
        }

        SetReservationType(reservationType);

        // Row count of the repeat group evaluated for this entity; with zero rows the loop adds
        // nothing to _rules.
        int rowCount = rules.A(entity, entity.ParentObjectRunSpace2, null);
        for (int row = 0; row < rowCount; row++)
        {
            using TableCellCursor cursor = rules.A(row, entity, entity.ParentObjectRunSpace2, null, DefinitionKind.CRg);
            ResolvedSlot<ExpressionProperty> skipSlot = cursor.GetSlot<ExpressionProperty>(7);
            if ((double)skipSlot.Evaluate(entity, entity.ParentObjectRunSpace2, row) > 0)
            {
                continue;
            }

            ResolvedSlot<ExpressionProperty> phaseSlot = cursor.GetSlot<ExpressionProperty>(0);
            // The evaluated phase value is cast to int and becomes half of the key that groups
            // rules into selectors.
            int phaseNumber = (int)phaseSlot.Evaluate(Entity(), Entity().ParentObjectRunSpace2, row).A();
            ResolvedSlot<ObjectReferenceProperty> storageAreaSlot = cursor.GetSlot<ObjectReferenceProperty>(1);
            StorageGroup? startingStorageArea = ElementResolver.ResolveSpecificElementProperty<StorageGroup, ObjectReferenceProperty>(Entity(), storageAreaSlot, row, false, false);
            // Rows whose area reference resolves to null are skipped, so every RuleEntry built
            // here has a non-null area.
            if (startingStorageArea is not { } storageArea)
            {
                continue;
            }

            ResolvedSlot<EnumPropertyItem> ruleTypeSlot = cursor.GetSlot<EnumPropertyItem>(2);
            ResolvedSlot<EnumPropertyItem> subRuleTypeSlot = cursor.GetSlot<EnumPropertyItem>(3);
            ResolvedSlot<ExpressionProperty> selectionConditionSlot = cursor.GetSlot<ExpressionProperty>(4);
            ResolvedSlot<ExpressionProperty> sortValueSlot = cursor.GetSlot<ExpressionProperty>(5);
            ResolvedSlot<EnumPropertyItem> sortOrderSlot = cursor.GetSlot<EnumPropertyItem>(6);
            ResolvedSlot<ExpressionProperty> stockRequirementConditionSlot = cursor.GetSlot<ExpressionProperty>(8);
            ResolvedSlot<ExpressionProperty> parentStorageAreaConditionSlot = cursor.GetSlot<ExpressionProperty>(9);
            StockSelectionRuleType ruleType = (StockSelectionRuleType)ruleTypeSlot.EvaluateEnum(Entity(), Entity().ParentObjectRunSpace2, row);
            StockSelectionSubRuleType subRuleType = (StockSelectionSubRuleType)subRuleTypeSlot.EvaluateEnum(Entity(), Entity().ParentObjectRunSpace2, row);
            SortOrder sortOrder = (SortOrder)sortOrderSlot.EvaluateEnum(Entity(), Entity().ParentObjectRunSpace2, row);
            // Only the presence of each condition is tested here. The stock requirement condition
            // is evaluated later, per requirement, in PrepareSelectors, and the other two
            // condition slots are handed to selectors.
            bool hasSelectionCondition = selectionConditionSlot.TestCondition(entity, entity.ParentObjectRunSpace2, row);
            bool hasStockRequirementCondition = stockRequirementConditionSlot.TestCondition(entity, entity.ParentObjectRunSpace2, row);
            bool hasParentStorageAreaCondition = parentStorageAreaConditionSlot.TestCondition(entity, entity.ParentObjectRunSpace2, row);
            // The entry keeps its row index so later evaluations address the same repeat-group
            // row.
            _rules.Add(new RuleEntry(row, phaseNumber, storageArea, ruleType, subRuleType, hasSelectionCondition, selectionConditionSlot, sortValueSlot, sortOrder, hasStockRequirementCondition, stockRequirementConditionSlot, hasParentStorageAreaCondition, parentStorageAreaConditionSlot));
        }
    }

    /// <summary>
    /// The initialized-handler subscription follows the value. The old storage is unsubscribed
    /// before the new one is subscribed, and assigning the current value does nothing, so this
    /// setter never registers the handler twice on one storage.
    /// </summary>
    public TravelingEntity? Storage
    {
        get => _storage;
        set
        {
            if (value != _storage)
            {
                if (_storage != null)
                {
                    _storage.RemoveInitializedHandler(_storageInitializedHandler);
                }

                _storage = value;
                if (_storage != null)
                {
                    _storage.AddInitializedHandler(_storageInitializedHandler);
                }
            }
        }
    }

    public TokenRunSpace Entity() => _entity;

    private void SetEntity(TokenRunSpace entity) => _entity = entity;

    public StockReservationType ReservationType() => _reservationType;

    private void SetReservationType(StockReservationType reservationType) => _reservationType = reservationType;

    /// <summary>
    /// Attempts to reserve suitable stock for the given <paramref name="requirement"/>.
    /// </summary>
    /// <param name="requirement">The stock requirement to reserve for.</param>
    /// <param name="rankState">The state that receives the rank of the selector being tried.</param>
    /// <param name="storageAreaState">The state that receives the storage area of the selector being tried.</param>
    /// <param name="firstAmount">The first amount passed to each selector.</param>
    /// <param name="secondAmount">The second amount passed to each selector.</param>
    /// <param name="reservation">The reservation that was made, if found.</param>
    /// <returns><see langword="true"/> if <paramref name="reservation"/> found.</returns>
    internal bool TryReserve(StockRequirement requirement, StateReference rankState, StateReference storageAreaState, ExpressionProperty firstAmount, ExpressionProperty secondAmount, out Marker? reservation)
    {
        // Stored on the context before PrepareSelectors, so the rule condition evaluations that
        // follow run while this requirement is current.
        Entity().GetRunSpaceContext().CurrentStockRequirement = requirement;
        if (Entity().TraceFlag)
        {
            var format = ReservationType() == StockReservationType.Putaway ? ResourceStrings.aup() : ResourceStrings.auq();
            string message = string.Format(format, requirement.GetEntityRequirements().GetEntity().HierarchicalName, requirement.GetId(), requirement.GetUnreservedQuantity(), requirement.GetMaterial().HierarchicalName);
            Entity().GetRunSpaceContext().traceMethod(Entity(), ExperimentPhase.Member0, message);
        }

        // Rebuilds the selectors for this requirement; when none result, the method only traces
        // and returns false.
        PrepareSelectors(requirement);
        reservation = null;
        bool found = false;

        if (_selectors.Count == 0)
        {
            if (Entity().TraceFlag)
            {
                var format = ReservationType() == StockReservationType.Putaway ? ResourceStrings.auS() : ResourceStrings.aus();
                string message = string.Format(format, requirement.GetEntityRequirements().GetEntity().HierarchicalName, requirement.GetId(), requirement.GetUnreservedQuantity(), requirement.GetMaterial().HierarchicalName);
                Entity().GetRunSpaceContext().traceMethod(Entity(), ExperimentPhase.Member0, message);
            }
        }
        else
        {
            // Selectors are tried in sorted order and the loop stops at the first that reserves,
            // so a later selector is consulted only when all earlier ones failed.
            foreach (StockSelector selector in _selectors)
            {
                var rankStateValue = ElementResolver.ResolveStateOfType(Entity(), rankState, ElementResolver.StateValueDataType.UnitlessNumber);
                // The rank is written only when the resolved state's Kind is the enum default; any
                // other Kind leaves the state unchanged. The storage area write below follows the
                // same rule.
                if (rankStateValue.Kind == default)
                {
                    StateVariableAssigner.Assign(Entity(), new ResolvedSlot<StateReference>(rankState), rankStateValue, (ExpressionValue)(double)selector.GetRank());
                }

                var storageAreaStateValue = ElementResolver.ResolveStateOfType(Entity(), storageAreaState, ElementResolver.StateValueDataType.ObjectOrElementReference);
                if (storageAreaStateValue.Kind == default)
                {
                    StateVariableAssigner.Assign(Entity(), new ResolvedSlot<StateReference>(storageAreaState), storageAreaStateValue, (ExpressionValue)selector.GetStorageArea());
                }

                // Both amounts are evaluated again for each selector, after the state writes, so
                // an amount expression that reads those states sees the current selector's rank
                // and area.
                double firstValue = firstAmount.F(Entity(), Entity().ParentObjectRunSpace2).GetNumber();
                double secondValue = secondAmount.F(Entity(), Entity().ParentObjectRunSpace2).GetNumber();

                if (Entity().TraceFlag)
                {
                    var format = ResourceStrings.aur();
                    string message = string.Format(format, selector.GetRank(), selector.GetStorageArea().HierarchicalName, firstValue, secondValue);
                    Entity().GetRunSpaceContext().traceMethod(Entity(), ExperimentPhase.Member0, message);
                }

                // The assignment keeps the outcome of the latest attempt, and reservation holds
                // the out value of that same call.
                if (found = selector.TryReserveStock(requirement, firstValue, secondValue, out reservation))
                {
                    break;
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Free the contents of <see langword="this"/>.
    /// </summary>
    internal void Reset()
    {
        // Selectors are released while the entity is still set, because ReleaseSelectors reaches
        // the CandidatePool through Entity(); clearing the entity first would leave no context to
        // reach it.
        ReleaseSelectors();
        _rules.Clear();
        // Setting null also unsubscribes the initialized handler from the old storage.
        Storage = null;
        SetEntity(null);
    }
 
    /// <summary>
    /// Set up the stock enumeration order for the particular reservation request.
    /// </summary>
    private void PrepareSelectors(StockRequirement requirement)
    {
        // Returns the previous request's selectors to the pool and zeroes the counters first, so
        // nothing from an earlier requirement carries over.
        ReleaseSelectors();
        foreach (RuleEntry rule in _rules)
        {
            // A rule with a stock requirement condition is kept only when that condition evaluates
            // above zero for its row; rules without one are always kept.
            if (rule.HasStockRequirementCondition)
            {
                if ((double)rule.StockRequirementConditionInstance.Evaluate(Entity(), Entity().ParentObjectRunSpace2, rule.RepeatGroupRowIndex) <= 0)
                {
                    continue;
                }
            }

            // Each distinct (phase, area) pair gets one selector, created the first time it
            // appears. For example, rows (1, A), (2, B), (1, A) give two selectors, and the first
            // holds rows 0 and 2 in that order.
            if (!_selectorIndices.TryGetValue((rule.PhaseNumber, rule.StartingStorageArea), out int index))
            {
                _selectors.Add(Entity().GetRunSpaceContext().GetCandidatePool().Acquire(this, rule.PhaseNumber, rule.StartingStorageArea));
                index = _selectors.Count - 1;
                _selectorIndices.Add((rule.PhaseNumber, rule.StartingStorageArea), index);
            }

            _selectors[index].AddRule(rule.RepeatGroupRowIndex, rule.RuleType, rule.SubRuleType, rule.HasSelectionCondition, rule.SelectionConditionInstance, rule.SortValueInstance, rule.SortOrder, rule.HasParentStorageAreaCondition, rule.ParentStorageAreaConditionInstance);

            // Only the three listed rule types are counted; a rule of any other type is still
            // added to its selector but changes no counter.
            switch (rule.RuleType)
            {
                case StockSelectionRuleType.Area:
                    _preferredCount++;
                    break;

                case StockSelectionRuleType.Bin:
                    _immediateUseCount++;
                    break;

                case StockSelectionRuleType.Quant:
                    _deferredUseCount++;
                    break;
            }
        }

        // Sorting uses StockSelector's default comparison and sets the order in which TryReserve
        // tries the selectors; after this, _selectorIndices no longer matches list positions.
        _selectors.Sort();

        if (Entity().TraceFlag)
        {
            var format = ReservationType() == StockReservationType.Putaway ? ResourceStrings.auQ() : ResourceStrings.auR();
            // The total is the sum of the three counters, so rules of uncounted types are left out
            // of it.
            string message = string.Format(format, requirement.GetEntityRequirements().GetEntity().HierarchicalName, _preferredCount + _immediateUseCount + _deferredUseCount, requirement.GetId(), requirement.GetUnreservedQuantity(), requirement.GetMaterial().HierarchicalName, _preferredCount, _immediateUseCount, _deferredUseCount);
            Entity().GetRunSpaceContext().traceMethod(Entity(), ExperimentPhase.Member0, message);
        }
    }

    /// <summary>
    /// Gives every current selector back to the run-space CandidatePool, which clears its rules,
    /// then empties the list and the index map so the next build starts from nothing.
    /// </summary>
    private void ReleaseSelectors()
    {
        foreach (StockSelector selector in _selectors)
        {
            Entity().GetRunSpaceContext().GetCandidatePool().Release(selector);
        }

        _selectors.Clear();
        _selectorIndices.Clear();
        _preferredCount = 0;
        _immediateUseCount = 0;
        _deferredUseCount = 0;
    }

    /// <summary>
    /// When the storage signals initialization, the reserver drops it; through the setter, this
    /// also removes this handler.
    /// </summary>
    private void OnStorageInitialized(object? sender, EventArgs e) => Storage = null;

    /// <summary>
    /// Immutable snapshot of one rule row: its resolved phase, area, types and sort order, plus the
    /// condition and sort-value slots that are evaluated later, tied to the row by its repeat-group
    /// row index.
    /// </summary>
    private readonly struct RuleEntry(int repeatGroupRowIndex, int phaseNumber, StorageGroup? startingStorageArea, StockSelectionRuleType ruleType, StockSelectionSubRuleType subRuleType, bool hasSelectionCondition, ResolvedSlot<ExpressionProperty> selectionConditionInstance, ResolvedSlot<ExpressionProperty> sortValueInstance, SortOrder sortOrder, bool hasStockRequirementCondition, ResolvedSlot<ExpressionProperty> stockRequirementConditionInstance, bool hasParentStorageAreaCondition, ResolvedSlot<ExpressionProperty> parentStorageAreaConditionInstance) : IEquatable<RuleEntry>
    {
        public int RepeatGroupRowIndex { get; init; } = repeatGroupRowIndex;
        public int PhaseNumber { get; init; } = phaseNumber;
        public StorageGroup? StartingStorageArea { get; init; } = startingStorageArea;
        public StockSelectionRuleType RuleType { get; init; } = ruleType;
        public StockSelectionSubRuleType SubRuleType { get; init; } = subRuleType;
        public bool HasSelectionCondition { get; init; } = hasSelectionCondition;
        public ResolvedSlot<ExpressionProperty> SelectionConditionInstance { get; init; } = selectionConditionInstance;
        public ResolvedSlot<ExpressionProperty> SortValueInstance { get; init; } = sortValueInstance;
        public SortOrder SortOrder { get; init; } = sortOrder;
        public bool HasStockRequirementCondition { get; init; } = hasStockRequirementCondition;
        public ResolvedSlot<ExpressionProperty> StockRequirementConditionInstance { get; init; } = stockRequirementConditionInstance;
        public bool HasParentStorageAreaCondition { get; init; } = hasParentStorageAreaCondition;
        public ResolvedSlot<ExpressionProperty> ParentStorageAreaConditionInstance { get; init; } = parentStorageAreaConditionInstance;
 
        /// <summary>
        /// Produces text of the form Rule { Label = value, ... }; PrintMembers always returns true,
        /// so a space always comes before the closing brace.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new();
            builder.Append("Rule");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }
 
        private bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("RepeatGroupRowIndex = ");
            builder.Append(RepeatGroupRowIndex);
            builder.Append(", PhaseNumber = ");
            builder.Append(PhaseNumber);
            builder.Append(", StartingStorageAreaRunSpace = ");
            builder.Append(StartingStorageArea);
            builder.Append(", RuleType = ");
            builder.Append(RuleType);
            builder.Append(", SubRuleType = ");
            builder.Append(SubRuleType);
            builder.Append(", HasSelectionCondition = ");
            builder.Append(HasSelectionCondition);
            builder.Append(", SelectionConditionPropertyInstance = ");
            builder.Append(SelectionConditionInstance);
            builder.Append(", SortValueExpressionPropertyInstance = ");
            builder.Append(SortValueInstance);
            builder.Append(", SortOrder = ");
            builder.Append(SortOrder);
            builder.Append(", HasStockRequirementCondition = ");
            builder.Append(HasStockRequirementCondition);
            builder.Append(", StockRequirementConditionPropertyInstance = ");
            builder.Append(StockRequirementConditionInstance);
            builder.Append(", HasParentStorageAreaCondition = ");
            builder.Append(HasParentStorageAreaCondition);
            builder.Append(", ParentStorageAreaConditionPropertyInstance = ");
            builder.Append(ParentStorageAreaConditionInstance);
            return true;
        }

        public static bool operator !=(RuleEntry left, RuleEntry right) => !(left == right);

        public static bool operator ==(RuleEntry left, RuleEntry right) => left.Equals(right);

        public override int GetHashCode()
        {
            // The hash starts from the row index and folds in each member in declaration order as
            // hash * multiplier + next; the product can overflow, and in an unchecked context it
            // wraps.
            const int multiplier = -1521134295;
            int hash = EqualityComparer<int>.Default.GetHashCode(RepeatGroupRowIndex);
            hash = hash * multiplier + EqualityComparer<int>.Default.GetHashCode(PhaseNumber);
            hash = hash * multiplier + EqualityComparer<StorageGroup?>.Default.GetHashCode(StartingStorageArea);
            hash = hash * multiplier + EqualityComparer<StockSelectionRuleType>.Default.GetHashCode(RuleType);
            hash = hash * multiplier + EqualityComparer<StockSelectionSubRuleType>.Default.GetHashCode(SubRuleType);
            hash = hash * multiplier + EqualityComparer<bool>.Default.GetHashCode(HasSelectionCondition);
            hash = hash * multiplier + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(SelectionConditionInstance);
            hash = hash * multiplier + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(SortValueInstance);
            hash = hash * multiplier + EqualityComparer<SortOrder>.Default.GetHashCode(SortOrder);
            hash = hash * multiplier + EqualityComparer<bool>.Default.GetHashCode(HasStockRequirementCondition);
            hash = hash * multiplier + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(StockRequirementConditionInstance);
            hash = hash * multiplier + EqualityComparer<bool>.Default.GetHashCode(HasParentStorageAreaCondition);
            hash = hash * multiplier + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(ParentStorageAreaConditionInstance);
            return hash;
        }

        public override bool Equals(object? obj) => obj is RuleEntry other && Equals(other);

        /// <summary>
        /// Two entries are equal only when all thirteen properties match under their default
        /// comparers. This is the same set the hash uses, so equal entries hash alike.
        /// </summary>
        public bool Equals(RuleEntry other) =>
            EqualityComparer<int>.Default.Equals(RepeatGroupRowIndex, other.RepeatGroupRowIndex)
            && EqualityComparer<int>.Default.Equals(PhaseNumber, other.PhaseNumber)
            && EqualityComparer<StorageGroup?>.Default.Equals(StartingStorageArea, other.StartingStorageArea)
            && EqualityComparer<StockSelectionRuleType>.Default.Equals(RuleType, other.RuleType)
            && EqualityComparer<StockSelectionSubRuleType>.Default.Equals(SubRuleType, other.SubRuleType)
            && EqualityComparer<bool>.Default.Equals(HasSelectionCondition, other.HasSelectionCondition)
            && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(SelectionConditionInstance, other.SelectionConditionInstance)
            && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(SortValueInstance, other.SortValueInstance)
            && EqualityComparer<SortOrder>.Default.Equals(SortOrder, other.SortOrder)
            && EqualityComparer<bool>.Default.Equals(HasStockRequirementCondition, other.HasStockRequirementCondition)
            && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(StockRequirementConditionInstance, other.StockRequirementConditionInstance)
            && EqualityComparer<bool>.Default.Equals(HasParentStorageAreaCondition, other.HasParentStorageAreaCondition)
            && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(ParentStorageAreaConditionInstance, other.ParentStorageAreaConditionInstance);

        /// <summary>
        /// Returns the members in constructor parameter order, for positional deconstruction.
        /// </summary>
        public void Deconstruct(out int repeatGroupRowIndex, out int phaseNumber, out StorageGroup? startingStorageArea, out StockSelectionRuleType ruleType, out StockSelectionSubRuleType subRuleType, out bool hasSelectionCondition, out ResolvedSlot<ExpressionProperty> selectionConditionInstance, out ResolvedSlot<ExpressionProperty> sortValueInstance, out SortOrder sortOrder, out bool hasStockRequirementCondition, out ResolvedSlot<ExpressionProperty> stockRequirementConditionInstance, out bool hasParentStorageAreaCondition, out ResolvedSlot<ExpressionProperty> parentStorageAreaConditionInstance)
        {
            repeatGroupRowIndex = RepeatGroupRowIndex;
            phaseNumber = PhaseNumber;
            startingStorageArea = StartingStorageArea;
            ruleType = RuleType;
            subRuleType = SubRuleType;
            hasSelectionCondition = HasSelectionCondition;
            selectionConditionInstance = SelectionConditionInstance;
            sortValueInstance = SortValueInstance;
            sortOrder = SortOrder;
            hasStockRequirementCondition = HasStockRequirementCondition;
            stockRequirementConditionInstance = StockRequirementConditionInstance;
            hasParentStorageAreaCondition = HasParentStorageAreaCondition;
            parentStorageAreaConditionInstance = ParentStorageAreaConditionInstance;
        }
    }
}
