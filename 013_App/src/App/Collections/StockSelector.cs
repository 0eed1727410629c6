/*
 * Reserves stock for a stock requirement, for either putaway or removal, by walking down a
 * hierarchy of storage groups and applying configured selection rules at each level. A caller runs
 * Configure with a reserver, a rank and a starting storage group, adds rules with AddRule, and
 * then calls TryReserveStock. TryReserveStock moves into child areas chosen by area rules, and
 * falls back to bins and stock quants chosen by bin and quant rules. Each pass first rebuilds the
 * resolved rule list for the current area. SelectCandidate then filters and ranks candidates
 * against that list, using buffers held in fields, and TryCreateReservation sizes the amount and
 * builds the reservation. Because every search writes into instance fields, overlapping calls on
 * one instance would share that state; ClearRules empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Dorvetec.DorvetecEnums;
using Dorvetec.Engine.Materials.Storage;

using AddInContexts;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.FunctionBases;
using App.Inventory;
using App.Storage;
using App.Support2;
using AutoCompleteProviders;
using Csv;
using Logs;

namespace App.Collections
{
    /// <summary>
    /// Holds one selector's rules and search state. It sorts by ascending rank through CompareTo.
    /// </summary>
    internal class StockSelector : IComparable<StockSelector>
    {
        /// <summary>
        /// Set by Configure and cleared by ClearRules. GetLocation and GetStorageArea return these
        /// fields with the null-forgiving operator, so Configure must run before TryReserveStock or
        /// any helper that reads them.
        /// </summary>
        private StockReserver? location;
        private int rank;
        private StorageGroup? storageArea;
        /// <summary>
        /// The area being evaluated on the current pass of the descent.
        /// SetupReservationStagingRules, SelectCandidate and the trace messages all read it, so it
        /// must be assigned before the rules are resolved for a pass.
        /// </summary>
        private StorageGroup? currentStorageArea;
        /// <summary>
        /// Number of resolved rules of each type (Area, Bin, Quant) for currentStorageArea.
        /// ClearResolvedRules zeroes them and SetupReservationStagingRules recounts them on every
        /// pass, so they always describe only the current area.
        /// </summary>
        private int bestRuleCount;
        private int freeRuleCount;
        private int anyRuleCount;

        /// <summary>
        /// Overwrites location, rank and starting area, but leaves the rule list untouched. Rules
        /// added earlier stay in place until ClearRules runs.
        /// </summary>
        internal void Configure(StockReserver destinationEntity, int groupRow, StorageGroup? storage)
        {
            SetLocation(destinationEntity);
            SetRank(groupRow);
            SetStorageArea(storage);
        }

        public StockReserver GetLocation() => location!;

        private void SetLocation(StockReserver? value) => location = value;

        public int GetRank() => rank;

        private void SetRank(int value) => rank = value;

        public StorageGroup GetStorageArea() => storageArea!;

        private void SetStorageArea(StorageGroup? value) => storageArea = value;

        /// <summary>
        /// Appends to rules without checking for duplicates. Insertion order matters: resolvedRules
        /// keeps this order, and in SelectCandidate earlier sort rules decide before later ones
        /// when two candidates are compared.
        /// </summary>
        internal void AddRule(int repeatGroupRowIndex, StockSelectionRuleType ruleType, StockSelectionSubRuleType subRuleType, bool hasSelectionCondition, ResolvedSlot<ExpressionProperty> selectionConditionPropertyInstance, ResolvedSlot<ExpressionProperty> sortValueExpressionPropertyInstance, SortOrder sortOrder, bool hasParentStorageAreaCondition, ResolvedSlot<ExpressionProperty> parentStorageAreaConditionPropertyInstance)
        {
            rules.Add(new SelectionRule2(repeatGroupRowIndex, ruleType, subRuleType, hasSelectionCondition, selectionConditionPropertyInstance, sortValueExpressionPropertyInstance, sortOrder, hasParentStorageAreaCondition, parentStorageAreaConditionPropertyInstance));
        }

        /// <summary>
        /// Returns true with a reservation as soon as one search branch succeeds, and otherwise
        /// false with reservation null. quantity is the amount handed to the candidate filters and
        /// the minimum that TryCreateReservation accepts. rateGroupQuantity caps the amount that is
        /// reserved. The branch taken depends on which rule types resolve for each area visited.
        /// </summary>
        internal bool TryReserveStock(StockRequirement destinationEntity, double quantity, double rateGroupQuantity, out Marker? reservation)
        {
            // Opening trace, written only when the entity's TraceFlag is set. The message format
            // depends on whether the reservation is a putaway or a removal.
            var entity = GetLocation().Entity();
            if (entity.TraceFlag)
            {
                string message = GetLocation().ReservationType() == StockReservationType.Putaway ? ResourceStrings.aUr() : ResourceStrings.auc();
                ((ElementRunSpace)entity).GetRunSpaceContext().traceMethod(entity, ExperimentPhase.Member0, string.Format(message,
                    destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, GetStorageArea().HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName));
            }

            // freeSelection and anySelection are declared outside the loop because the closing
            // trace reads freeSelection after the descent ends.
            reservation = null;
            ElementRunSpace? parentStorage = GetStorageArea();
            ElementRunSpace? freeSelection = null;
            ElementRunSpace? anySelection = null;

            // Each pass moves into the child area chosen by a best rule, and SelectCandidate
            // writes that choice back into parentStorage. The loop ends when no child is chosen
            // (null) or the same area comes back. currentStorageArea is reset before the descent
            // so every call starts by evaluating the configured area.
            currentStorageArea = null;
            while (parentStorage != null && !ReferenceEquals(currentStorageArea, parentStorage))
            {
                // Assigned before SetupReservationStagingRules because the parent-area conditions,
                // the filter guard in SelectCandidate and the traces all evaluate against this
                // field.
                currentStorageArea = (StorageGroup)parentStorage;

                // Rules are resolved again on every pass, because parent-area conditions can admit
                // or drop a rule depending on which area is current.
                SetupReservationStagingRules(destinationEntity);

                // These three flags select one of seven branches. If no rule resolves for this
                // area, none of the branches runs and parentStorage still equals
                // currentStorageArea, so the while condition ends the loop and the method returns
                // false.
                bool hasBestMatch = bestRuleCount > 0;
                bool hasFreeMatch = freeRuleCount > 0;
                bool hasAnyMatch = anyRuleCount > 0;
                // For putaway, filters with "Fulfill" or "HasQuantity" in their name are used; for
                // removal, filters with "Reserve" in their name are used.
                bool isDelivery = GetLocation().ReservationType() == StockReservationType.Putaway;

                if (hasBestMatch)
                {
                    if (hasFreeMatch)
                    {
                        // For putaway, the run space's IsStockQuantCreated switches between the
                        // Fulfill filters and the HasQuantity filters, which also require received
                        // or on-hand quantity above 0. A successful area search writes the chosen
                        // child into parentStorage and continues. A failed search leaves
                        // parentStorage null, so the loop ends after the fallback.
                        if (hasAnyMatch)
                        {
                            // all three rule types exist (best, free, any)

                            // best match first; a matching child storage area is resolved next
                            if (SelectCandidate(destinationEntity, currentStorageArea.ChildGroups(), quantity, StockSelectionRuleType.Area, isDelivery ? (((ElementRunSpace)entity).GetRunSpaceContext().IsStockQuantCreated() ? AreaCanFulfill : AreaHasQuantity) : AreaCanReserve, out parentStorage, true))
                                continue;

                            // if a best match does not exist, try a free match and then an any match within it
                            if (SelectCandidate(destinationEntity, currentStorageArea.Items(), quantity, StockSelectionRuleType.Bin, isDelivery ? (((ElementRunSpace)entity).GetRunSpaceContext().IsStockQuantCreated() ? ObjectCanFulfill : ObjectHasQuantity) : ObjectCanReserve, out freeSelection) && freeSelection != null)
                            {
                                // The quant search runs over the chosen bin's Quants, wrapped in
                                // FilteredCandidates with that bin as Candidate. A reservation is
                                // still attempted when no quant matches but IsStockQuantCreated is
                                // true. In that case a null quant is passed, so putaway creates a
                                // new quant and removal fails.
                                if (SelectCandidate(destinationEntity, new FilteredCandidates(((StorageRunSpaceBase)freeSelection).Quants, freeSelection), quantity, StockSelectionRuleType.Quant, isDelivery ? RunSpaceCanFulfill : RunSpaceCanReserve, out anySelection) || ((ElementRunSpace)entity).GetRunSpaceContext().IsStockQuantCreated())
                                {
                                    // If this fails, the loop body ends with parentStorage null
                                    // from the failed area search, so the while loop exits and the
                                    // method returns false.
                                    if (TryCreateReservation(destinationEntity, (StorageRunSpaceBase)freeSelection, anySelection as StockQuant2, quantity, rateGroupQuantity, out reservation))
                                        return true;
                                }
                            }
                        }
                        else
                        {
                            // best, free rules exist (not any)

                            // best match first
                            if (SelectCandidate(destinationEntity, currentStorageArea.ChildGroups(), quantity, StockSelectionRuleType.Area, isDelivery ? AreaCanFulfill : AreaCanReserve, out parentStorage, true))
                                continue;

                            // if a best match does not exist, assign to a free matching container
                            if (SelectCandidate(destinationEntity, currentStorageArea.Items(), quantity, StockSelectionRuleType.Bin, isDelivery ? ObjectCanFulfill : ObjectCanReserve, out freeSelection) && freeSelection != null)
                            {
                                // In this branch putaway uses the Fulfill filters no matter what
                                // IsStockQuantCreated returns. A null quant is passed, so putaway
                                // creates one and removal is refused in TryCreateReservation.
                                if (TryCreateReservation(destinationEntity, (StorageRunSpaceBase)freeSelection, null, quantity, rateGroupQuantity, out reservation))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else if (hasAnyMatch)
                    {
                        // best, any rules exist (not free)

                        // best match first
                        if (SelectCandidate(destinationEntity, currentStorageArea.ChildGroups(), quantity, StockSelectionRuleType.Area, isDelivery ? (((ElementRunSpace)entity).GetRunSpaceContext().IsStockQuantCreated() ? AreaCanFulfill : AreaHasQuantity) : AreaCanReserve, out parentStorage, true))
                            continue;

                        // if a best match does not exist, try an any match among the quants of this storage area's own containers
                        if (SelectCandidate(destinationEntity, new FilteredCandidates(currentStorageArea.Transfers(), currentStorageArea, AreaAcceptsRunSpace), quantity, StockSelectionRuleType.Quant, isDelivery ? RunSpaceCanFulfill : RunSpaceCanReserve, out anySelection) && anySelection != null)
                        {
                            // The quant candidates are the current area's Transfers, kept only
                            // where AreaAcceptsRunSpace holds. The reservation container is the
                            // value returned by aB() on the selected quant, not a bin chosen by a
                            // bin rule.
                            if (TryCreateReservation(destinationEntity, ((StockQuant2)anySelection).aB(), anySelection as StockQuant2, quantity, rateGroupQuantity, out reservation))
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // best rule only exists
                        SelectCandidate(destinationEntity, currentStorageArea.ChildGroups(), quantity, StockSelectionRuleType.Area, isDelivery ? AreaCanFulfill : AreaCanReserve, out parentStorage, true);
                    }
                }
                else
                {
                    // With no area rules there is no descent: parentStorage is never reassigned,
                    // so each branch runs once. Its first search passes the parent-area filtering
                    // flag, which makes the current area pass its own filter before any candidate
                    // is examined.
                    if (hasFreeMatch)
                    {
                        if (hasAnyMatch)
                        {
                            // free, any rules exist (not best)

                            // free match first, then an any match within it
                            if (SelectCandidate(destinationEntity, currentStorageArea.ConnectedItems(), quantity, StockSelectionRuleType.Bin, isDelivery ? (((ElementRunSpace)entity).GetRunSpaceContext().IsStockQuantCreated() ? ObjectCanFulfill : ObjectHasQuantity) : ObjectCanReserve, out freeSelection, true) && freeSelection != null)
                            {
                                // Bins come from ConnectedItems here, whereas the branches with
                                // area rules search Items.
                                if (SelectCandidate(destinationEntity, new FilteredCandidates(((StorageRunSpaceBase)freeSelection).Quants, freeSelection), quantity, StockSelectionRuleType.Quant, isDelivery ? RunSpaceCanFulfill : RunSpaceCanReserve, out anySelection) || ((ElementRunSpace)entity).GetRunSpaceContext().IsStockQuantCreated())
                                {
                                    // As in the three-type branch, a null anySelection reaches
                                    // TryCreateReservation only when IsStockQuantCreated was true.
                                    // For removal it then returns false.
                                    if (TryCreateReservation(destinationEntity, (StorageRunSpaceBase)freeSelection, anySelection as StockQuant2, quantity, rateGroupQuantity, out reservation))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // free rule only exists
                            if (SelectCandidate(destinationEntity, currentStorageArea.ConnectedItems(), quantity, StockSelectionRuleType.Bin, isDelivery ? ObjectCanFulfill : ObjectCanReserve, out freeSelection, true) && freeSelection != null)
                            {
                                // Bin-only case: no quant is selected, so putaway creates a quant
                                // in the bin and removal returns false.
                                if (TryCreateReservation(destinationEntity, (StorageRunSpaceBase)freeSelection, null, quantity, rateGroupQuantity, out reservation))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else if (hasAnyMatch)
                    {
                        // any rule only exists
                        if (SelectCandidate(destinationEntity, new FilteredCandidates(currentStorageArea.Transfers(), currentStorageArea), quantity, StockSelectionRuleType.Quant, isDelivery ? RunSpaceCanFulfill : RunSpaceCanReserve, out anySelection, true) && anySelection != null)
                        {
                            // Any-only case: quants come straight from the area's Transfers with
                            // no AreaAcceptsRunSpace filter, and the reservation container is the
                            // quant's aB() result.
                            if (TryCreateReservation(destinationEntity, ((StockQuant2)anySelection).aB(), anySelection as StockQuant2, quantity, rateGroupQuantity, out reservation))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // The closing trace is written only for putaway with no bin or quant rules, or for
            // removal with no quant rules when there were either no bin rules or a bin was
            // selected. currentStorageArea holds the last area the loop evaluated.
            if (entity.TraceFlag)
            {
                if ((GetLocation().ReservationType() == StockReservationType.Putaway && freeRuleCount == 0 && anyRuleCount == 0) ||
                    (GetLocation().ReservationType() == StockReservationType.Removal && (freeRuleCount == 0 || freeSelection != null) && anyRuleCount == 0))
                {
                    string message = GetLocation().ReservationType() == StockReservationType.Putaway ? ResourceStrings.auo() : ResourceStrings.auP();
                    ((ElementRunSpace)entity).GetRunSpaceContext().traceMethod(entity, ExperimentPhase.Member0, string.Format(message,
                        destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName));
                }
            }

            // Reached when every pass failed. reservation is still null from the assignment before
            // the loop, or from the failed TryCreateReservation call.
            return false;
        }

        /// <summary>
        /// Returns the selector to its unconfigured state. Any call that reads the location after
        /// this, before Configure runs again, dereferences a null field.
        /// </summary>
        internal void ClearRules()
        {
            ClearResolvedRules();
            currentStorageArea = null;
            rules.Clear();
            SetStorageArea(null);
            SetLocation(null);
        }

        /// <summary>
        /// Orders by rank. With ranks 2 and 5 the result is negative, so rank 2 sorts first. Any
        /// instance compares greater than null.
        /// </summary>
        public int CompareTo(StockSelector? other)
        {
            if (other == null)
            {
                return 1;
            }
            return GetRank().CompareTo(other.GetRank());
        }

        /// <summary>
        /// Rebuilds resolvedRules and the three type counts for currentStorageArea, keeping the
        /// order of rules. A rule with a parent-area condition is kept only if that condition
        /// evaluates above 0 for the current area.
        /// </summary>
        private void SetupReservationStagingRules(StockRequirement destinationEntity)
        {
            ClearResolvedRules();

            var entity = GetLocation().Entity();
            foreach (var rule in rules)
            {
                // a rule with a parent storage area condition only applies if the current storage area meets that condition
                if (rule.GetHasParentAreaCondition())
                {
                    // The condition is evaluated with the entity as context, the entity's
                    // ParentObjectRunSpace2, the current area and the rule's repeat-group row. For
                    // example, a result of 0 or -1 drops the rule for this pass, while 0.5 keeps
                    // it.
                    double parentAreaConditionResult = (double)rule.ParentAreaConditionInstance.Evaluate((IRunSpaceContext)entity, entity.ParentObjectRunSpace2, (ElementRunSpace)currentStorageArea!, rule.GetRepeatGroupRowIndex());
                    if (parentAreaConditionResult <= 0)
                        continue;
                }

                // The parent-area fields are not copied, because the condition has already been
                // applied for this area.
                resolvedRules.Add(new(rule.GetRepeatGroupRowIndex(), rule.GetRuleType(), rule.GetSubRuleType(), rule.GetHasSelectionCondition(), rule.SelectionConditionInstance, rule.SortValueExpressionInstance, rule.GetSortOrder()));
                // Each resolved rule is counted once under its type. These counts drive the branch
                // choice in TryReserveStock and the trace text in SelectCandidate.
                switch (rule.GetRuleType())
                {
                    case StockSelectionRuleType.Area:
                        ++bestRuleCount;
                        break;
                    case StockSelectionRuleType.Bin:
                        ++freeRuleCount;
                        break;
                    case StockSelectionRuleType.Quant:
                        ++anyRuleCount;
                        break;
                }
            }

            // Traces the total and per-type resolved counts for this area. For example, 1 area
            // rule, 2 bin rules and 0 quant rules are reported as 3 in total.
            if (entity.TraceFlag)
            {
                string message = GetLocation().ReservationType() == StockReservationType.Putaway ? ResourceStrings.aUZ() : ResourceStrings.auK();
                ((ElementRunSpace)entity).GetRunSpaceContext().traceMethod(entity, ExperimentPhase.Member0, string.Format(message,
                    destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, bestRuleCount + freeRuleCount + anyRuleCount, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName, bestRuleCount, freeRuleCount, anyRuleCount));
            }
        }

        /// <summary>
        /// Must run before each rebuild. Otherwise the counts would grow across passes and rules
        /// resolved for an earlier area would remain.
        /// </summary>
        private void ClearResolvedRules()
        {
            resolvedRules.Clear();
            bestRuleCount = 0;
            freeRuleCount = 0;
            anyRuleCount = 0;
        }

        /// <summary>
        /// Select storage matching selection criteria for reservation of minimum required quantity
        /// </summary>
        private bool SelectCandidate(StockRequirement destinationEntity, IEnumerable<ElementRunSpace> candidates, double quantity, StockSelectionRuleType ruleType, Func<StockRequirement, ElementRunSpace, double, bool>? filter, out ElementRunSpace? selection, bool hasParentStorageAreaSelFiltering = false)
        {
            // selection starts null and is returned as non-null only when a candidate passes. The
            // candidates must be StorageGroup, StorageRunSpaceBase or StockQuant2 instances,
            // matching the casts inside the filter that is passed in.
            selection = null;

            var entity = GetLocation().Entity();
            bool isDelivery = GetLocation().ReservationType() == StockReservationType.Putaway;

            // Pre-search trace. The message depends on the rule type and on which types resolved
            // for this area. If no case matches, an empty message is still traced.
            if (entity.TraceFlag)
            {
                bool hasBestMatch = bestRuleCount > 0;
                bool hasFreeMatch = freeRuleCount > 0;
                bool hasAnyMatch = anyRuleCount > 0;

                string message;
                if (ruleType == StockSelectionRuleType.Area && hasBestMatch)
                {
                    message = string.Format(isDelivery ? ResourceStrings.aUS() : ResourceStrings.auD(),
                        destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName);
                }
                else if (ruleType == StockSelectionRuleType.Bin && hasFreeMatch)
                {
                    string format = hasBestMatch
                        ? isDelivery ? ResourceStrings.aUT() : ResourceStrings.auE()
                        : isDelivery ? ResourceStrings.aUu() : ResourceStrings.auf();
                    message = string.Format(format,
                        destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName);
                }
                else if (ruleType == StockSelectionRuleType.Quant && hasAnyMatch && hasFreeMatch)
                {
                    // Quant searches in TryReserveStock always pass a boxed FilteredCandidates, so
                    // the unboxing cast recovers the bin or area whose quants are searched. The
                    // message then depends on whether that container is a direct child item of the
                    // current area.
                    var container = (StorageRunSpaceBase)((FilteredCandidates)(object)candidates).Candidate;
                    string format = isDelivery
                        ? currentStorageArea!.HasChildItem(container) ? ResourceStrings.aUs() : ResourceStrings.aUU()
                        : currentStorageArea!.HasChildItem(container) ? ResourceStrings.aud() : ResourceStrings.auF();
                    message = string.Format(format,
                        destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, container.HierarchicalName, currentStorageArea.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName);
                }
                else if (ruleType == StockSelectionRuleType.Quant && hasAnyMatch)
                {
                    string format = hasBestMatch
                        ? isDelivery ? ResourceStrings.aUt() : ResourceStrings.aue()
                        : isDelivery ? ResourceStrings.aUV() : ResourceStrings.auG();
                    message = string.Format(format,
                        destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName);
                }
                else
                {
                    message = string.Empty;
                }

                ((ElementRunSpace)entity).GetRunSpaceContext().traceMethod(entity, ExperimentPhase.Member0, message);
            }

            // When hasParentStorageAreaSelFiltering is true, no candidate is examined unless the
            // current area itself passes AreaCanFulfill for putaway or AreaCanReserve for removal,
            // using the same quantity. When it is false, the candidates are searched directly.
            if (!hasParentStorageAreaSelFiltering || (isDelivery && AreaCanFulfill(destinationEntity, currentStorageArea!, quantity)) || (GetLocation().ReservationType() == StockReservationType.Removal && AreaCanReserve(destinationEntity, currentStorageArea!, quantity)))
            {
                // a true result indicates that staging rules of this type are resolved by their selection conditions
                bool resolveRulesByArraySort = HasFirstMatchRules(ruleType);

                // a true result indicates that staging rules of this type are resolved by computing their ranking/sorting values
                bool resolveRulesByRankValue = HasHighestScoreRules(ruleType);

                // The two buffers are sized to the whole resolved list, not just the rules of this
                // type, so index i always lines up with resolvedRules[i].
                if (resolveRulesByRankValue)
                {
                    ArrayGrowth.ResizeAndClear(ref candidateValues, resolvedRules.Count);
                    ArrayGrowth.ResizeAndClear(ref selectedValues, resolvedRules.Count);
                }

                // For each candidate the checks run in this order: the capacity filter, then the
                // condition rules, then ranking. A candidate rejected early is never ranked.
                foreach (var container in candidates)
                {
                    // if one of the containers is excluded from selection evaluation, try the next available container
                    if (filter != null && !filter.Invoke(destinationEntity, container, quantity))
                        continue;

                    // the container is excluded if it fails the selection condition of a first match rule of the same type
                    if (resolveRulesByArraySort && !MeetsSelectionConditions(container, ruleType))
                        continue;

                    if (resolveRulesByRankValue)
                    {
                        // Slots for rules of another type or sub-type are not written here and
                        // stay 0 (ArrayGrowth clears them); a rule of the other kind still takes
                        // part in the comparison that follows.
                        for (int i = 0; i < resolvedRules.Count; ++i)
                        {
                            // Only sort rules of the requested type compute a value. The
                            // expression is evaluated against this candidate with the rule's
                            // repeat-group row index.
                            if (resolvedRules[i].GetRuleType() == ruleType)
                            {
                                if (resolvedRules[i].GetSubRuleType() == StockSelectionSubRuleType.Sort)
                                {
                                    candidateValues[i] = (double)resolvedRules[i].SortValueExpression.Evaluate((IRunSpaceContext)entity, entity.ParentObjectRunSpace2, container, resolvedRules[i].GetRepeatGroupRowIndex());
                                }
                            }
                        }

                        // Values are compared rule by rule in list order, and a later rule decides
                        // only when all earlier values tie. Example with rule 0 ascending and rule
                        // 1 descending, where A=(3,5) is selected: B=(3,7) ties on rule 0 and wins
                        // on rule 1. After that, C=(2,1) wins on rule 0, and D=(4,9) loses on rule
                        // 0 and is never compared on rule 1.
                        for (int i = 0; i < resolvedRules.Count; ++i)
                        {
                            // using the newly computed expression, select the associated container if:
                            // a suitable container has not yet been selected OR
                            // the rule ordering sorts ascending and the computed value is lower OR
                            // the rule ordering sorts descending and the computed value is higher

                            if (selection == null || (resolvedRules[i].GetSortOrder() == SortOrder.Ascending ? candidateValues[i] < selectedValues[i] : candidateValues[i] > selectedValues[i]))
                            {
                                selection = container;
                                // All values of the winner are saved, so later candidates are
                                // compared against the current best on every rule.
                                Array.Copy(candidateValues, selectedValues, resolvedRules.Count);
                                break;
                            }

                            // if ranks/sorts are the same, try again with next rule in ruleset
                            if (candidateValues[i] != selectedValues[i]) break;
                        }
                    }
                    else
                    {
                        // without ranking rules, the first container to meet the filter criteria is selected immediately
                        selection = container;
                        // With no sort rules of this type, the order in which candidates are
                        // enumerated decides the result.
                        break;
                    }
                }
            }

            // Post-search trace, reporting either the chosen candidate or the reason nothing was
            // chosen.
            if (entity.TraceFlag)
            {
                bool hasBestMatch = bestRuleCount > 0;
                bool hasFreeMatch = freeRuleCount > 0;
                bool hasAnyMatch = anyRuleCount > 0;

                string message;
                if (selection == null)
                {
                    // The reason depends on whether candidates yields anything. This enumerates
                    // the sequence again, including the FilteredCandidates filter for quant
                    // searches.
                    string reason = candidates.Any() ? ResourceStrings.auO() : ResourceStrings.aun();

                    if (ruleType == StockSelectionRuleType.Area && hasBestMatch)
                    {
                        message = string.Format(isDelivery ? ResourceStrings.aUv() : ResourceStrings.aug(),
                            destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName, reason);
                    }
                    else if (ruleType == StockSelectionRuleType.Bin && hasFreeMatch)
                    {
                        string format = hasBestMatch
                            ? isDelivery ? ResourceStrings.aUw() : ResourceStrings.auh()
                            : isDelivery ? ResourceStrings.aUY() : ResourceStrings.auJ();
                        message = string.Format(format,
                            destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName, reason);
                    }
                    else if (ruleType == StockSelectionRuleType.Quant && hasAnyMatch && hasFreeMatch)
                    {
                        var container = (StorageRunSpaceBase)((FilteredCandidates)(object)candidates).Candidate;
                        string format = isDelivery
                            ? currentStorageArea!.HasChildItem(container) ? ResourceStrings.aUW() : ResourceStrings.aUx()
                            : currentStorageArea!.HasChildItem(container) ? ResourceStrings.auH() : ResourceStrings.aui();
                        message = string.Format(format,
                            destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, container.HierarchicalName, currentStorageArea.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName, reason);
                    }
                    else if (ruleType == StockSelectionRuleType.Quant && hasAnyMatch)
                    {
                        string format = hasBestMatch
                            ? isDelivery ? ResourceStrings.aUX() : ResourceStrings.auI()
                            : isDelivery ? ResourceStrings.aUy() : ResourceStrings.auj();
                        message = string.Format(format,
                            destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName, reason);
                    }
                    else
                    {
                        message = string.Empty;
                    }
                }
                else
                {
                    if (ruleType == StockSelectionRuleType.Area && hasBestMatch)
                    {
                        message = string.Format(isDelivery ? ResourceStrings.aUz() : ResourceStrings.auk(),
                            destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, selection.HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName);
                    }
                    else if (ruleType == StockSelectionRuleType.Bin && hasFreeMatch)
                    {
                        string format = hasBestMatch
                            ? isDelivery ? ResourceStrings.auA() : ResourceStrings.auL()
                            : isDelivery
                                ? currentStorageArea!.HasChildItem((StorageRunSpaceBase)selection) ? ResourceStrings.auA() : ResourceStrings.auB()
                                : currentStorageArea!.HasChildItem((StorageRunSpaceBase)selection) ? ResourceStrings.auL() : ResourceStrings.auM();
                        message = string.Format(format,
                            destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, selection.HierarchicalName, currentStorageArea!.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName);
                    }
                    else if (ruleType == StockSelectionRuleType.Quant && hasAnyMatch)
                    {
                        // for any rules, the selection is a stock quant within a container
                        var quant = (StockQuant2)selection;
                        string format = isDelivery
                            ? currentStorageArea!.HasChildItem(quant.aB()) ? ResourceStrings.aua() : ResourceStrings.aub()
                            : currentStorageArea!.HasChildItem(quant.aB()) ? ResourceStrings.aul() : ResourceStrings.aum();
                        message = string.Format(format,
                            destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, quant.aa(), quant.aB().HierarchicalName, currentStorageArea.HierarchicalName, destinationEntity.GetId(), destinationEntity.GetUnreservedQuantity(), destinationEntity.GetMaterial().HierarchicalName);
                    }
                    else
                    {
                        message = string.Empty;
                    }
                }

                ((ElementRunSpace)entity).GetRunSpaceContext().traceMethod(entity, ExperimentPhase.Member0, message);
            }

            // The caller receives the selection through the out parameter.
            return selection != null;
        }

        /// <summary>
        /// True when at least one resolved rule of this type has the Condition sub-type. When true,
        /// SelectCandidate checks MeetsSelectionConditions for each candidate.
        /// </summary>
        private bool HasFirstMatchRules(StockSelectionRuleType ruleType)
        {
            foreach (var rule in resolvedRules)
            {
                if (rule.GetRuleType() == ruleType)
                {
                    if (rule.GetSubRuleType() == StockSelectionSubRuleType.Condition)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when at least one resolved rule of this type has the Sort sub-type. Both this and
        /// HasFirstMatchRules can be true, in which case a candidate must pass the conditions and
        /// is then ranked.
        /// </summary>
        private bool HasHighestScoreRules(StockSelectionRuleType ruleType)
        {
            foreach (var rule in resolvedRules)
            {
                if (rule.GetRuleType() == ruleType)
                {
                    if (rule.GetSubRuleType() == StockSelectionSubRuleType.Sort)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every condition rule of this type that has a selection condition must evaluate above 0
        /// for the container to pass. A condition rule whose flag is false places no limit. With no
        /// applicable rules the method returns true.
        /// </summary>
        private bool MeetsSelectionConditions(ElementRunSpace container, StockSelectionRuleType ruleType)
        {
            var entity = GetLocation().Entity();
            foreach (var rule in resolvedRules)
            {
                if (rule.GetRuleType() == ruleType && rule.GetSubRuleType() == StockSelectionSubRuleType.Condition)
                {
                    if (rule.GetHasSelectionCondition())
                    {
                        // Example: if two conditions give 1 and 0, the second result fails and the
                        // container is rejected without evaluating further rules.
                        var expressionResult = (double)rule.SelectionCondition.Evaluate((IRunSpaceContext)entity, entity.ParentObjectRunSpace2, container, rule.GetRepeatGroupRowIndex());

                        // if the value fails the expression, the container fails
                        if (expressionResult <= 0)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true and a reservation only when the corrected amount is above 0 and at least
        /// quantity (or FloatComparer.A holds for the two). Otherwise it returns false and traces
        /// the corrected amount when tracing is on.
        /// </summary>
        private bool TryCreateReservation(StockRequirement destinationEntity, StorageRunSpaceBase container, StockQuant2? stockQuantRunSpace, double quantity, double rateGroupQuantity, out Marker? reservation)
        {
            reservation = null;

            // A removal has to come from an existing quant, so a null quant fails here before any
            // amounts are computed.
            if (GetLocation().ReservationType() == StockReservationType.Removal && stockQuantRunSpace == null)
                return false;

            var entity = GetLocation().Entity();

            // determine how much can be delivered to the container or removed from the stock quant
            double corrected = Math.Min((GetLocation().ReservationType() == StockReservationType.Putaway) ?
                            (container.CanReserveOnHand(destinationEntity.GetMaterial(), destinationEntity.GetUnreservedQuantity(), out double maxNotExceeding, 0d, 0d, 0d))
                            ? destinationEntity.GetUnreservedQuantity() : maxNotExceeding :
                            Math.Min(destinationEntity.GetUnreservedQuantity(), stockQuantRunSpace?.aD() ?? double.PositiveInfinity), rateGroupQuantity);

            // Putaway example: unreserved 10, CanReserveOnHand false with maxNotExceeding 6,
            // rateGroupQuantity 8 gives corrected = min(6, 8) = 6. With quantity 5 it reserves 6.
            // With quantity 7, 6 is below 7, so it succeeds only if FloatComparer.A holds for 6
            // and 7.
            if (corrected > 0 && (corrected > quantity || FloatComparer.A(corrected, quantity, 1e-9, 1e-12))) // If we couldn't correct the quantity, then return false;
            {
                // Only putaway reaches this with a null quant, because removal returned earlier.
                // The new quant is created in the container for the requirement's material.
                if (stockQuantRunSpace == null)
                    stockQuantRunSpace = container.CreateQuant(entity, destinationEntity.GetMaterial());

                // The reservation is built for the corrected amount, not for quantity or the full
                // unreserved amount.
                reservation = ((ElementRunSpace)entity).GetRunSpaceContext().GetStockReservationFactory().Create(entity, GetLocation().ReservationType(), corrected, destinationEntity, stockQuantRunSpace);
                return true;
            }
            else
            {
                // Failure trace. When there is no quant it prints the literal "<unspecified>" in
                // place of the aa() value.
                if (entity.TraceFlag)
                {
                    string message = GetLocation().ReservationType() == StockReservationType.Putaway ? ResourceStrings.auC() : ResourceStrings.auN();
                    ((ElementRunSpace)entity).GetRunSpaceContext().traceMethod(entity, ExperimentPhase.Member0, string.Format(message, destinationEntity.GetEntityRequirements().GetEntity().HierarchicalName, destinationEntity.GetId(), corrected, destinationEntity.GetMaterial().HierarchicalName, stockQuantRunSpace?.aa().ToString() ?? "<unspecified>", container.HierarchicalName));
                }

            }
            return false;
        }

        /// <summary>
        /// Rules as added, including parent-area conditions. Cleared only by ClearRules.
        /// </summary>
        private readonly List<SelectionRule2> rules = new();

        /// <summary>
        /// Rules that apply to the storage area currently being resolved
        /// </summary>
        private readonly List<ResolvedSelectionRule> resolvedRules = new();
        /// <summary>
        /// Reused across SelectCandidate calls to avoid reallocating. candidateValues holds the
        /// current candidate's sort values and selectedValues holds the current winner's values,
        /// both indexed like resolvedRules.
        /// </summary>
        private double[] candidateValues = Array.Empty<double>();
        private double[] selectedValues = Array.Empty<double>();

        /// <summary>
        /// Candidate filters used by TryReserveStock. Each replaces quantity with
        /// Math.Max(quantity, double.Epsilon), so a zero request still asks for a positive amount.
        /// For example, 0 becomes double.Epsilon while 3 stays 3.
        /// </summary>
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> AreaCanFulfill = (request, candidate, quantity) => ((StorageGroup)candidate).CanTakeWithLimits(request.GetMaterial(), Math.Max(quantity, double.Epsilon), out _, 0d, 0d, 0d);
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> ObjectCanFulfill = (request, candidate, quantity) => ((StorageRunSpaceBase)candidate).CanReserveOnHand(request.GetMaterial(), Math.Max(quantity, double.Epsilon), out _, 0d, 0d, 0d);
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> RunSpaceCanFulfill = (request, candidate, quantity) => { StockQuant2 quant = (StockQuant2)candidate; return ReferenceEquals(quant.ab(), request.GetMaterial()) && quant.aB().CanReserveOnHand(request.GetMaterial(), Math.Max(quantity, double.Epsilon), out _, 0d, 0d, 0d); };
        /// <summary>
        /// Like AreaCanFulfill, but the group must also report received quantity of the material
        /// above 0.
        /// </summary>
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> AreaHasQuantity = (request, candidate, quantity) => { StorageGroup group = (StorageGroup)candidate; return group.CanTakeWithLimits(request.GetMaterial(), Math.Max(quantity, double.Epsilon), out _, 0d, 0d, 0d) && group.GetReceived(request.GetMaterial()) > 0; };
        /// <summary>
        /// Like ObjectCanFulfill, but the item must also hold on-hand quantity of the material
        /// above 0.
        /// </summary>
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> ObjectHasQuantity = (request, candidate, quantity) => { StorageRunSpaceBase item = (StorageRunSpaceBase)candidate; return item.CanReserveOnHand(request.GetMaterial(), Math.Max(quantity, double.Epsilon), out _, 0d, 0d, 0d) && item.GetOnHandQuantity(request.GetMaterial()) > 0; };
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> AreaCanReserve = (request, candidate, quantity) => ((StorageGroup)candidate).CanTake(request.GetMaterial(), Math.Max(quantity, double.Epsilon), out _);
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> ObjectCanReserve = (request, candidate, quantity) => ((StorageRunSpaceBase)candidate).CanReserveWithin(request.GetMaterial(), Math.Max(quantity, double.Epsilon), out _);
        /// <summary>
        /// The quant passes only if quant.ab() is the requirement's material by reference,
        /// quant.aD() is above 0, and aD() exceeds quantity or FloatComparer.A holds for the two.
        /// For example, aD() of 4 passes for quantity 3.
        /// </summary>
        private static readonly Func<StockRequirement, ElementRunSpace, double, bool> RunSpaceCanReserve = (request, candidate, quantity) => { StockQuant2 quant = (StockQuant2)candidate; return ReferenceEquals(quant.ab(), request.GetMaterial()) && quant.aD() > 0 && (quant.aD() > quantity || FloatComparer.A(quant.aD(), quantity, 1e-9, 1e-12)); };
        /// <summary>
        /// Used only by the best-and-any branch, to keep quants whose aB() value is a direct child
        /// item of the area being searched.
        /// </summary>
        private static readonly Func<StockQuant2, ElementRunSpace, bool> AreaAcceptsRunSpace = (quant, area) => ((StorageGroup)area).HasChildItem(quant.aB());

        /// <summary>
        /// Lazy view over a LinkedQueue of quants, filtered on each enumeration, carrying the bin
        /// or area it was built for as Candidate. Because it is a struct passed as IEnumerable, it
        /// is boxed, and SelectCandidate unboxes it to read Candidate in its traces.
        /// </summary>
        private readonly struct FilteredCandidates : IEnumerable<StockQuant2>
        {
            internal readonly ElementRunSpace Candidate;
            private readonly LinkedQueue<StockQuant2> queue;
            private readonly Func<StockQuant2, ElementRunSpace, bool>? filter;

            public FilteredCandidates(LinkedQueue<StockQuant2> destination, ElementRunSpace handler, Func<StockQuant2, ElementRunSpace, bool>? filter = null)
            {
                Candidate = handler;
                queue = destination;
                this.filter = filter;
            }

            public IEnumerator<StockQuant2> GetEnumerator()
            {
                return new FilteredCandidateEnumerator(queue.Enumerate(), Candidate, filter);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Enumerator that skips queue items whose E() value fails the filter against the
            /// stored candidate. A null filter passes every item.
            /// </summary>
            private struct FilteredCandidateEnumerator : IEnumerator<StockQuant2>
            {
                private readonly IEnumerator<QueueItem<StockQuant2>> source;

                private readonly ElementRunSpace candidate;
                private readonly Func<StockQuant2, ElementRunSpace, bool>? filter;
                private StockQuant2? current;
                public FilteredCandidateEnumerator(IEnumerator<QueueItem<StockQuant2>> destination, ElementRunSpace handler, Func<StockQuant2, ElementRunSpace, bool>? filter)
                {
                    this.source = destination;
                    this.candidate = handler;
                    this.filter = filter;
                    current = default;
                }

                public readonly StockQuant2 Current => current!;
                readonly object IEnumerator.Current => Current!;

                /// <summary>
                /// Keeps advancing the source until an item passes or the source runs out. Current
                /// is only meaningful after MoveNext returns true.
                /// </summary>
                public bool MoveNext()
                {
                    while (source.MoveNext())
                    {
                        if (filter == null || filter.Invoke(source.Current.E(), candidate))
                        {
                            current = source.Current.E();
                            return true;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Delegates to the source enumerator, so it works only as far as that source
                /// supports Reset.
                /// </summary>
                public void Reset()
                {
                    current = default;
                    source.Reset();
                }

                public readonly void Dispose()
                {
                }
            }
        }

        /// <summary>
        /// A rule exactly as added through AddRule, including the parent-area condition. It has
        /// value equality over all nine fields.
        /// </summary>
        private struct SelectionRule2 : IEquatable<SelectionRule2>
        {
            private int repeatGroupRowIndex;

            private StockSelectionRuleType ruleType;
            private StockSelectionSubRuleType subRuleType;
            private bool hasSelectionCondition;
            private ResolvedSlot<ExpressionProperty> selectionConditionInstance;
            private ResolvedSlot<ExpressionProperty> sortValueExpressionInstance;
            private SortOrder sortOrder;
            private bool hasParentAreaCondition;
            private ResolvedSlot<ExpressionProperty> parentAreaConditionInstance;

            public SelectionRule2(int repeatGroupRowIndex, StockSelectionRuleType ruleType, StockSelectionSubRuleType subRuleType, bool hasSelectionCondition, ResolvedSlot<ExpressionProperty> SelectionConditionPropertyInstance, ResolvedSlot<ExpressionProperty> SortValueExpressionPropertyInstance, SortOrder sortOrder, bool hasParentStorageAreaCondition, ResolvedSlot<ExpressionProperty> ParentStorageAreaConditionPropertyInstance)
            {
                this.repeatGroupRowIndex = repeatGroupRowIndex;

                this.ruleType = ruleType;
                this.subRuleType = subRuleType;
                this.hasSelectionCondition = hasSelectionCondition;
                selectionConditionInstance = SelectionConditionPropertyInstance;
                sortValueExpressionInstance = SortValueExpressionPropertyInstance;
                this.sortOrder = sortOrder;
                hasParentAreaCondition = hasParentStorageAreaCondition;
                parentAreaConditionInstance = ParentStorageAreaConditionPropertyInstance;
            }

            public int GetRepeatGroupRowIndex() => repeatGroupRowIndex;

            public void SetRepeatGroupRowIndex(int value) => repeatGroupRowIndex = value;


            public StockSelectionRuleType GetRuleType() => ruleType;

            public void SetRuleType(StockSelectionRuleType value) => ruleType = value;


            public StockSelectionSubRuleType GetSubRuleType() => subRuleType;

            public void SetSubRuleType(StockSelectionSubRuleType value) => subRuleType = value;


            public bool GetHasSelectionCondition() => hasSelectionCondition;

            public void SetHasSelectionCondition(bool value) => hasSelectionCondition = value;


            /// <summary>
            /// Represents the Selection Value property evaluated at the entity against the selected storage
            /// </summary>
            public ResolvedSlot<ExpressionProperty> SelectionConditionInstance { get => selectionConditionInstance; set => selectionConditionInstance = value; }

            /// <summary>
            /// Represents the Sort Value Expression property evaluated at the entity against the selected storage
            /// </summary>
            public ResolvedSlot<ExpressionProperty> SortValueExpressionInstance { get => sortValueExpressionInstance; set => sortValueExpressionInstance = value; }

            public SortOrder GetSortOrder() => sortOrder;

            public void SetSortOrder(SortOrder value) => sortOrder = value;


            /// <summary>
            /// Indicates that the rule only applies if the storage area being resolved meets the parent storage area condition
            /// </summary>
            public bool GetHasParentAreaCondition() => hasParentAreaCondition;

            public void SetHasParentAreaCondition(bool value) => hasParentAreaCondition = value;


            /// <summary>
            /// Represents the Parent Storage Area Condition property evaluated at the entity against the storage area being resolved
            /// </summary>
            public ResolvedSlot<ExpressionProperty> ParentAreaConditionInstance { get => parentAreaConditionInstance; set => parentAreaConditionInstance = value; }

            /// <summary>
            /// Produces "Rule { ... }". PrintMembers always returns true, so a space always comes
            /// before the closing brace.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                _ = sb.Append("Rule");
                _ = sb.Append(" { ");
                if (PrintMembers(sb))
                {
                    _ = sb.Append(' ');
                }

                _ = sb.Append('}');
                return sb.ToString();
            }

            private bool PrintMembers(StringBuilder pb)
            {
                pb.Append("RepeatGroupRowIndex = ");
                pb.Append(GetRepeatGroupRowIndex().ToString());
                pb.Append(", RuleType = ");
                pb.Append(GetRuleType().ToString());
                pb.Append(", SubRuleType = ");
                pb.Append(GetSubRuleType().ToString());
                pb.Append(", HasSelectionCondition = ");
                pb.Append(GetHasSelectionCondition().ToString());
                pb.Append(", SelectionConditionPropertyInstance = ");
                pb.Append(SelectionConditionInstance.ToString());
                pb.Append(", SortValueExpressionPropertyInstance = ");
                pb.Append(SortValueExpressionInstance.ToString());
                pb.Append(", SortOrder = ");
                pb.Append(GetSortOrder().ToString());
                pb.Append(", HasParentStorageAreaCondition = ");
                pb.Append(GetHasParentAreaCondition().ToString());
                pb.Append(", ParentStorageAreaConditionPropertyInstance = ");
                pb.Append(ParentAreaConditionInstance.ToString());
                return true;
            }

            public static bool operator !=(SelectionRule2 p0, SelectionRule2 p1) => !(p0 == p1);

            public static bool operator ==(SelectionRule2 p0, SelectionRule2 p1) => p0.Equals(p1);

            /// <summary>
            /// Combines all nine fields with a fixed multiplier. unchecked lets the multiplication
            /// wrap on overflow instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = EqualityComparer<int>.Default.GetHashCode(repeatGroupRowIndex);
                    hash = hash * -1521134295 + EqualityComparer<StockSelectionRuleType>.Default.GetHashCode(ruleType);
                    hash = hash * -1521134295 + EqualityComparer<StockSelectionSubRuleType>.Default.GetHashCode(subRuleType);
                    hash = hash * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(hasSelectionCondition);
                    hash = hash * -1521134295 + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(selectionConditionInstance);
                    hash = hash * -1521134295 + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(sortValueExpressionInstance);
                    hash = hash * -1521134295 + EqualityComparer<SortOrder>.Default.GetHashCode(sortOrder);
                    hash = hash * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(hasParentAreaCondition);
                    hash = hash * -1521134295 + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(parentAreaConditionInstance);
                    return hash;
                }
            }

            public override bool Equals(object? obj) => (obj is SelectionRule2 other) && this.Equals(other);

            /// <summary>
            /// Two rules are equal only when all nine fields are equal under each type's default
            /// comparer.
            /// </summary>
            public bool Equals(SelectionRule2 other)
                => EqualityComparer<int>.Default.Equals(repeatGroupRowIndex, other.repeatGroupRowIndex)
                && EqualityComparer<StockSelectionRuleType>.Default.Equals(ruleType, other.ruleType)
                && EqualityComparer<StockSelectionSubRuleType>.Default.Equals(subRuleType, other.subRuleType)
                && EqualityComparer<bool>.Default.Equals(hasSelectionCondition, other.hasSelectionCondition)
                && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(selectionConditionInstance, other.selectionConditionInstance)
                && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(sortValueExpressionInstance, other.sortValueExpressionInstance)
                && EqualityComparer<SortOrder>.Default.Equals(sortOrder, other.sortOrder)
                && EqualityComparer<bool>.Default.Equals(hasParentAreaCondition, other.hasParentAreaCondition)
                && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(parentAreaConditionInstance, other.parentAreaConditionInstance);

            /// <summary>
            /// Returns the nine fields in constructor order, so a rule can be taken apart into
            /// variables in one statement.
            /// </summary>
            public void Deconstruct(out int repeatGroupRowIndex, out StockSelectionRuleType ruleType, out StockSelectionSubRuleType subRuleType, out bool hasSelectionCondition, out ResolvedSlot<ExpressionProperty> SelectionConditionPropertyInstance, out ResolvedSlot<ExpressionProperty> SortValueExpressionPropertyInstance, out SortOrder sortOrder, out bool hasParentStorageAreaCondition, out ResolvedSlot<ExpressionProperty> ParentStorageAreaConditionPropertyInstance)
            {
                repeatGroupRowIndex = this.GetRepeatGroupRowIndex();
                ruleType = this.GetRuleType();
                subRuleType = this.GetSubRuleType();
                hasSelectionCondition = this.GetHasSelectionCondition();
                SelectionConditionPropertyInstance = this.SelectionConditionInstance;
                SortValueExpressionPropertyInstance = this.SortValueExpressionInstance;
                sortOrder = this.GetSortOrder();
                hasParentStorageAreaCondition = this.GetHasParentAreaCondition();
                ParentStorageAreaConditionPropertyInstance = this.ParentAreaConditionInstance;
            }
        }

        /// <summary>
        /// The per-area copy of a rule built in SetupReservationStagingRules, without the
        /// parent-area fields because that condition has already been applied. SelectCandidate,
        /// HasFirstMatchRules, HasHighestScoreRules and MeetsSelectionConditions read only this
        /// form.
        /// </summary>
        private struct ResolvedSelectionRule : IEquatable<ResolvedSelectionRule>
        {
            private int repeatGroupRowIndex;

            private StockSelectionRuleType ruleType;
            private StockSelectionSubRuleType subRuleType;
            private bool hasSelectionCondition;
            private ResolvedSlot<ExpressionProperty> selectionCondition;
            private ResolvedSlot<ExpressionProperty> sortValueExpression;
            private SortOrder sortOrder;

            public ResolvedSelectionRule(int repeatGroupRowIndex, StockSelectionRuleType ruleType, StockSelectionSubRuleType subRuleType, bool hasSelectionCondition, ResolvedSlot<ExpressionProperty> SelectionConditionPropertyInstance, ResolvedSlot<ExpressionProperty> SortValueExpressionPropertyInstance, SortOrder sortOrder)
            {
                this.repeatGroupRowIndex = repeatGroupRowIndex;

                this.ruleType = ruleType;
                this.subRuleType = subRuleType;
                this.hasSelectionCondition = hasSelectionCondition;
                selectionCondition = SelectionConditionPropertyInstance;
                sortValueExpression = SortValueExpressionPropertyInstance;
                this.sortOrder = sortOrder;
            }

            public int GetRepeatGroupRowIndex() => repeatGroupRowIndex;

            public void SetRepeatGroupRowIndex(int value) => repeatGroupRowIndex = value;


            public StockSelectionRuleType GetRuleType() => ruleType;

            public void SetRuleType(StockSelectionRuleType value) => ruleType = value;


            public StockSelectionSubRuleType GetSubRuleType() => subRuleType;

            public void SetSubRuleType(StockSelectionSubRuleType value) => subRuleType = value;


            public bool GetHasSelectionCondition() => hasSelectionCondition;

            public void SetHasSelectionCondition(bool value) => hasSelectionCondition = value;


            /// <summary>
            /// Represents the Selection Value property evaluated at the entity against the selected storage
            /// </summary>
            public ResolvedSlot<ExpressionProperty> SelectionCondition { get => selectionCondition; set => selectionCondition = value; }

            /// <summary>
            /// Represents the Sort Value Expression property evaluated at the entity against the selected storage
            /// </summary>
            public ResolvedSlot<ExpressionProperty> SortValueExpression { get => sortValueExpression; set => sortValueExpression = value; }

            public SortOrder GetSortOrder() => sortOrder;

            public void SetSortOrder(SortOrder value) => sortOrder = value;

            /// <summary>
            /// Produces "ResolvedRule { ... }" with the seven fields. As in SelectionRule2, a space
            /// always comes before the closing brace.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                _ = sb.Append("ResolvedRule");
                _ = sb.Append(" { ");
                if (PrintMembers(sb))
                {
                    _ = sb.Append(' ');
                }

                _ = sb.Append('}');
                return sb.ToString();
            }

            private bool PrintMembers(StringBuilder pb)
            {
                pb.Append("RepeatGroupRowIndex = ");
                pb.Append(GetRepeatGroupRowIndex().ToString());
                pb.Append(", RuleType = ");
                pb.Append(GetRuleType().ToString());
                pb.Append(", SubRuleType = ");
                pb.Append(GetSubRuleType().ToString());
                pb.Append(", HasSelectionCondition = ");
                pb.Append(GetHasSelectionCondition().ToString());
                pb.Append(", SelectionConditionPropertyInstance = ");
                pb.Append(SelectionCondition.ToString());
                pb.Append(", SortValueExpressionPropertyInstance = ");
                pb.Append(SortValueExpression.ToString());
                pb.Append(", SortOrder = ");
                pb.Append(GetSortOrder().ToString());
                return true;
            }

            public static bool operator !=(ResolvedSelectionRule p0, ResolvedSelectionRule p1) => !(p0 == p1);

            public static bool operator ==(ResolvedSelectionRule p0, ResolvedSelectionRule p1) => p0.Equals(p1);

            /// <summary>
            /// Same scheme as SelectionRule2 over the seven fields, wrapping on overflow because of
            /// unchecked.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = EqualityComparer<int>.Default.GetHashCode(repeatGroupRowIndex);
                    hash = hash * -1521134295 + EqualityComparer<StockSelectionRuleType>.Default.GetHashCode(ruleType);
                    hash = hash * -1521134295 + EqualityComparer<StockSelectionSubRuleType>.Default.GetHashCode(subRuleType);
                    hash = hash * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(hasSelectionCondition);
                    hash = hash * -1521134295 + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(selectionCondition);
                    hash = hash * -1521134295 + EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.GetHashCode(sortValueExpression);
                    hash = hash * -1521134295 + EqualityComparer<SortOrder>.Default.GetHashCode(sortOrder);
                    return hash;
                }
            }

            public override bool Equals(object? obj) => obj is ResolvedSelectionRule other && this.Equals(other);

            /// <summary>
            /// Two resolved rules are equal only when all seven fields are equal.
            /// </summary>
            public bool Equals(ResolvedSelectionRule other)
                => EqualityComparer<int>.Default.Equals(repeatGroupRowIndex, other.repeatGroupRowIndex)
                && EqualityComparer<StockSelectionRuleType>.Default.Equals(ruleType, other.ruleType)
                && EqualityComparer<StockSelectionSubRuleType>.Default.Equals(subRuleType, other.subRuleType)
                && EqualityComparer<bool>.Default.Equals(hasSelectionCondition, other.hasSelectionCondition)
                && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(selectionCondition, other.selectionCondition)
                && EqualityComparer<ResolvedSlot<ExpressionProperty>>.Default.Equals(sortValueExpression, other.sortValueExpression)
                && EqualityComparer<SortOrder>.Default.Equals(sortOrder, other.sortOrder);

            public void Deconstruct(out int repeatGroupRowIndex, out StockSelectionRuleType ruleType, out StockSelectionSubRuleType subRuleType, out bool hasSelectionCondition, out ResolvedSlot<ExpressionProperty> SelectionConditionPropertyInstance, out ResolvedSlot<ExpressionProperty> SortValueExpressionPropertyInstance, out SortOrder sortOrder)
            {
                repeatGroupRowIndex = this.GetRepeatGroupRowIndex();
                ruleType = this.GetRuleType();
                subRuleType = this.GetSubRuleType();
                hasSelectionCondition = this.GetHasSelectionCondition();
                SelectionConditionPropertyInstance = this.SelectionCondition;
                SortValueExpressionPropertyInstance = this.SortValueExpression;
                sortOrder = this.GetSortOrder();
            }
        }
    }
}
