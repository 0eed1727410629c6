/*
 * Finds and manages row-reference state for tables during a simulation run. ReferenceResolver
 * walks a run-space chain to pick the RefSetCache that holds a table, and the SimulationRun flags
 * decide the search order. That chain runs through the scratch element, the token, its process
 * flow, the associated object, the context element and the agent parent. RowFence takes a lease
 * from that cache through LeaseTable or LeaseProperty, and FencePool recycles fences and tracker
 * scopes on stacks, so disposing a fence makes it available to the next rent. RefSetCache keeps a
 * primary TableReferenceTracker plus one tracker per owner run space, unless the run turns scoping
 * off, in which case every owner shares the primary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Resources;

namespace App.Definitions
{
    // Finds the reference set in the run-space chain that holds a given table.
    internal static class ReferenceResolver
    {
        /// <summary>
        /// Convenience overload that discards the "owner element" out-parameter.
        /// </summary>
        public static RefSetCache Resolve(Table2 table, ObjectRunSpace owner, IRunSpaceContext runSpace, ElementRunSpace scratchElement,
            SimulationRun simulationRun, DefinitionFlags option = DefinitionFlags.None, [CallerMemberName] string callerName = "")
        {
            // The caller name is passed on explicitly, so tracing reports the original caller
            // rather than this overload.
            ElementRunSpace _;
            return ResolveWithOwner(table, owner, runSpace, scratchElement, simulationRun, out _, option, callerName);
        }

        /// <summary>
        /// Resolves the reference set that holds <paramref name="table"/> by checking the scratch element,
        /// the token, its process, the associated object and the context element run space, and reports
        /// the element that owns the returned set via the out parameter.
        /// </summary>
        public static RefSetCache ResolveWithOwner(Table2 table, ObjectRunSpace owner, IRunSpaceContext runSpace, ElementRunSpace scratchElement,
            SimulationRun simulationRun, out ElementRunSpace tableOwnerElement, DefinitionFlags option = DefinitionFlags.None, [CallerMemberName] string callerName = "")
        {
            Agent2 schedulingRequest;
            ProcessFlow conditionalScheduling;
            RefSetCache setFromScheduling;
            TokenRunSpace objectRunSpace;
            Agent2 associatedSchedulingRequest;
            TokenRunSpace associatedObjectRunSpace;

            // A null table skips every containment check and drops to the fallback at the end,
            // which returns a set without checking that it holds anything.
            if (table != null)
            {
                // The lookup is traced before any branch can return, so every call is logged
                // whichever set wins.
                Table2.TraceResolution(runSpace, scratchElement, simulationRun, table.Name, true, callerName);

                // When the run asks for a consistent search, the scratch element is tried first,
                // then the run space or token, process flow, associated object, context element
                // and agent parent. Otherwise a shorter order is used: associated object, scratch,
                // token.
                if (simulationRun?.IsConsistentTableSearch() == true)
                {
                    // In this mode the scratch element beats every run space in the chain.
                    if (scratchElement?.TableRows.ContainsTable(table, owner, option) == true) { tableOwnerElement = scratchElement; return scratchElement.TableRows; }
                    // With this flag set, any IRunSpaceContext's own set is accepted. The owner is
                    // taken with "as", so it comes back null when the run space is not an
                    // ElementRunSpace, even though a set is returned.
                    if (simulationRun?.IsSpecificRunSpaceChecked() == true)
                    {
                        setFromScheduling = runSpace != null ? runSpace.GetTableRowReferences() : null;
                        if (setFromScheduling != null && setFromScheduling.ContainsTable(table, owner, option))
                        {
                            tableOwnerElement = runSpace as ElementRunSpace;
                            return setFromScheduling;
                        }
                    }
                    else
                    {
                        // Without the flag, only token run spaces are considered at this step.
                        objectRunSpace = runSpace as TokenRunSpace;
                        if (objectRunSpace != null && objectRunSpace.TableRows.ContainsTable(table, owner, option))
                        {
                            tableOwnerElement = objectRunSpace;
                            return objectRunSpace.TableRows;
                        }
                    }

                    conditionalScheduling = (runSpace as TokenRunSpace)?.GetProcessFlow();
                    // A process flow that holds the table is used only when the run also reports
                    // process elements as referenced. Otherwise the search continues.
                    if (conditionalScheduling != null && conditionalScheduling.TableRows.ContainsTable(table, owner, option) && simulationRun?.IsProcessElementReferenced() == true)
                    {
                        tableOwnerElement = conditionalScheduling;
                        return conditionalScheduling.TableRows;
                    }

                    if (runSpace?.AssociatedObjectRunSpace != null
                        && runSpace.AssociatedObjectRunSpace.TableRows.ContainsTable(table, owner, option))
                    {
                        tableOwnerElement = runSpace.AssociatedObjectRunSpace;
                        return runSpace.AssociatedObjectRunSpace.TableRows;
                    }

                    // The context element is consulted only when the run includes context objects.
                    if (simulationRun?.IsContextObjectIncluded() == true)
                    {
                        if (runSpace?.ContextElementRunSpace != null
                            && runSpace.ContextElementRunSpace.TableRows.ContainsTable(table, owner, option))
                        {
                            tableOwnerElement = runSpace.ContextElementRunSpace;
                            return runSpace.ContextElementRunSpace.TableRows;
                        }
                    }

                    if (simulationRun?.IsStaticAgentIncluded() == true)
                    {
                        // This step applies only when the associated object is an Agent2. Its
                        // parent's set is then searched.
                        associatedSchedulingRequest = runSpace?.AssociatedObjectRunSpace as Agent2;
                        if (associatedSchedulingRequest?.AgentParent?.TableRows.ContainsTable(table, owner, option) == true)
                        {
                            tableOwnerElement = associatedSchedulingRequest.AgentParent;
                            return associatedSchedulingRequest.AgentParent.TableRows;
                        }
                    }
                }
                else
                {
                    // Unlike the consistent search, this order lets the associated object win over
                    // the scratch element and the token.
                    if (runSpace?.AssociatedObjectRunSpace != null
                        && runSpace.AssociatedObjectRunSpace.TableRows.ContainsTable(table, owner, option))
                    {
                        tableOwnerElement = runSpace.AssociatedObjectRunSpace;
                        return runSpace.AssociatedObjectRunSpace.TableRows;
                    }

                    if (scratchElement?.TableRows.ContainsTable(table, owner, option) == true) { tableOwnerElement = scratchElement; return scratchElement.TableRows; }

                    associatedObjectRunSpace = runSpace as TokenRunSpace;
                    if (associatedObjectRunSpace?.TableRows.ContainsTable(table, owner, option) == true)
                    {
                        tableOwnerElement = associatedObjectRunSpace;
                        return associatedObjectRunSpace.TableRows;
                    }
                }
            }

            // Fallback when no set holds the table. An Agent2 associated object comes first, then
            // a token, then the scratch element. For example, a token run space with no associated
            // object gets the token's own TableRows even though the table is absent there.
            schedulingRequest = runSpace?.AssociatedObjectRunSpace as Agent2;
            if (schedulingRequest != null)
            {
                tableOwnerElement = schedulingRequest;
                return schedulingRequest.TableRows;
            }
            TokenRunSpace chainToken = runSpace as TokenRunSpace;
            if (chainToken != null)
            {
                tableOwnerElement = chainToken;
                return chainToken.TableRows;
            }
            tableOwnerElement = scratchElement;
            // Null (with a null owner) only when the run space is neither an agent-backed context
            // nor a token and no scratch element was given.
            return scratchElement?.TableRows;
        }

        /// <summary>
        /// Counts the rows of <paramref name="table"/> through the reference set in scope,
        /// falling back to the table's own row count.
        /// </summary>
        public static int CountLines(Table2 table, IRunSpaceContext runSpace, ElementRunSpace scratchElement, SimulationRun simulationRun, ObjectRunSpace owner)
        {
            // "NumLines" is the label written by the trace in Resolve.
            RefSetCache rowRefs = Resolve(table, owner, runSpace, scratchElement, simulationRun, DefinitionFlags.None, "NumLines");
            // CountRowsOf falls back to table.CountRows itself when the owner has no tracker. So
            // this line counts through the cache whenever any set was found.
            if (rowRefs != null) return rowRefs.CountRowsOf(table, owner);
            return table.CountRows(owner);
        }
    }

    /// <summary>
    /// Holds one CacheLease from a reference set for as long as it lives. Initialize overwrites
    /// every field, which lets FencePool hand the same instance out again. Dispose releases the
    /// leased disposable and pushes the fence back onto its pool.
    /// </summary>
    internal sealed class RowFence : IDisposable
    {
        private IRunSpaceContext runSpace;
        private Table2 table;
        private ObjectRunSpace tableOwner;
        private ElementRunSpace scratchElement;
        private RepeatGroup repeatGroup;
        private FenceSpec spec;
        private CacheLease lease;
        /// <summary>
        /// The only field not reset by Initialize. Dispose returns the fence here when it is
        /// non-null.
        /// </summary>
        private readonly FencePool pool;

        internal RowFence(IRunSpaceContext tokenRunSpace, ElementRunSpace element, bool useElement, Table2 fenceTable, ObjectRunSpace owner, ElementRunSpace scratch, RepeatGroup group, FenceSpec fenceSpec, FencePool fencePool)
        {
            pool = fencePool;
            // Fresh and recycled fences take the same Initialize path, so they start in the same
            // state.
            this.Initialize(tokenRunSpace, element, useElement, fenceTable, owner, scratch, group, fenceSpec);
        }

        internal void Initialize(IRunSpaceContext tokenRunSpace, ElementRunSpace element, bool useElement, Table2 fenceTable, ObjectRunSpace owner, ElementRunSpace scratch, RepeatGroup group, FenceSpec fenceSpec)
        {
            runSpace = tokenRunSpace;
            table = fenceTable;
            tableOwner = owner;
            scratchElement = scratch;
            repeatGroup = group;
            spec = fenceSpec;

            // With useElement set but a null element, no lease is taken. The lease stays default:
            // Count 0, Text null, IsAttached false.
            if (useElement)
            {
                if (element != null)
                {
                    // The explicit cast requires owner to be null or an ElementRunSpace. A null
                    // owner gives a null run, which lets the search below proceed.
                    SimulationRun allocator = ((ElementRunSpace)owner)?.GetRunSpaceContext();
                    // When the element's own set lacks the table, the set of the tracked transfer
                    // node's owner is tried instead. This happens only if there is no run or the
                    // run searches associated objects.
                    if (table != null
                        && (allocator == null || allocator.IsAssociatedObjectSearched())
                        && !element.TableRows.ContainsTable(table, tableOwner, DefinitionFlags.None))
                    {
                        // The null-conditional chain yields null for a non-TransferNode element,
                        // an untracked node or one with no owner. The code then falls through to
                        // the element's own set.
                        RefSetCache bindFromModel = (element as TransferNode)?.IsTracked()?.GetOwner()?.TableRows;
                        if (bindFromModel?.ContainsTable(table, tableOwner, DefinitionFlags.None) == true)
                        {
                            lease = Lease(bindFromModel);
                            // Returning here skips the element lease below, so only one lease is
                            // ever taken per Initialize.
                            return;
                        }
                    }
                    lease = Lease(element.TableRows);
                }
            }
            else if (runSpace != null)
            {
                // Fence specs search with DefinitionFlags.Fence and row specs with None, so the
                // same table may resolve to different sets depending on spec kind.
                RefSetCache rowRefs = ReferenceResolver.Resolve(table, tableOwner, runSpace, scratchElement, ((ElementRunSpace)owner)?.GetRunSpaceContext(),
                    fenceSpec.Kind == DefinitionKind.Fence ? DefinitionFlags.Fence : DefinitionFlags.None, "Table Set Row Fence Initialization");
                // Resolve returns null only when its whole fallback chain is empty. The run
                // space's own set is then leased instead. If runSpace is null and useElement is
                // false, no lease is taken.
                lease = Lease(rowRefs ?? runSpace.GetTableRowReferences());
            }
        }

        /// <summary>
        /// A null table marks a property fence, as rented by RentFenceForProperty. The repeat group
        /// is then leased instead of a table.
        /// </summary>
        private CacheLease Lease(RefSetCache rowRefs)
            => table == null
                ? rowRefs.LeaseProperty(repeatGroup, tableOwner, spec, pool)
                : rowRefs.LeaseTable(table, tableOwner, spec, runSpace, pool);

        public int Count => lease.GetCount();

        public string Text => lease.GetText();

        /// <summary>
        /// True while the lease carries a disposable. It turns false after Dispose resets the
        /// lease.
        /// </summary>
        public bool IsAttached => lease.GetDisposable() != null;

        /// <summary>
        /// Disposes the leased resource, clears the lease so reads report 0, null and false, then
        /// recycles the fence. Each call pushes this instance onto the pool, so a fence is disposed
        /// once per rent.
        /// </summary>
        public void Dispose()
        {
            if (lease.GetDisposable() != null) lease.GetDisposable().Dispose();
            lease = default(CacheLease);
            if (pool != null) pool.ReturnFence(this);
        }
    }

    /// <summary>
    /// Pairs an integer with a DefinitionKind. A plain int converts implicitly to a Row spec, and
    /// FromFence builds a Fence spec; for example, FenceSpec s = 3 gives Value 3 and Kind Row.
    /// </summary>
    internal struct FenceSpec
    {
        private readonly int value;
        private readonly DefinitionKind kind;

        public FenceSpec(int value, DefinitionKind kind = DefinitionKind.Row)
        {
            this.value = value;
            this.kind = kind;
        }

        public static implicit operator FenceSpec(int value) => new FenceSpec(value, DefinitionKind.Row);

        public static FenceSpec FromFence(int value) => new FenceSpec(value, DefinitionKind.Fence);

        public readonly int Value => value;

        public readonly DefinitionKind Kind => kind;
    }

    /// <summary>
    /// Object pool for fences and the three TableReferenceTracker scope types, each kept on its own
    /// stack. Renting pops and reinitializes when the stack is non-empty, otherwise it constructs.
    /// Returning only pushes, and no stack has a size limit.
    /// </summary>
    internal class FencePool
    {
        private readonly SimulationRun run;
        private readonly Stack<RowFence> fences = new Stack<RowFence>();
        private readonly Stack<TableReferenceTracker.BindingScope> bindingScopes = new Stack<TableReferenceTracker.BindingScope>();
        private readonly Stack<TableReferenceTracker.ReferenceScope> referenceScopes = new Stack<TableReferenceTracker.ReferenceScope>();
        private readonly Stack<TableReferenceTracker.NestedTrackerScope> nestedScopes = new Stack<TableReferenceTracker.NestedTrackerScope>();

        public FencePool(SimulationRun run) { this.run = run; }

        private SimulationRun Run => run;

        /// <summary>
        /// A plain table fence: no element, no repeat group, and a search through
        /// ReferenceResolver.
        /// </summary>
        internal RowFence RentFence(IRunSpaceContext runSpace, Table2 table, ObjectRunSpace owner, ElementRunSpace scratchElement, FenceSpec spec)
        {
            return RentFenceWithContext(runSpace, null, false, table, owner, scratchElement, null, spec);
        }

        internal RowFence Create(IRunSpaceContext runSpace, Table2 table, ObjectRunSpace owner, ElementRunSpace scratchElement, FenceSpec spec) => RentFence(runSpace, table, owner, scratchElement, spec);

        internal RowFence A(IRunSpaceContext runSpace, Table2 table, ObjectRunSpace owner, ElementRunSpace scratchElement, FenceSpec spec) => RentFence(runSpace, table, owner, scratchElement, spec);

        /// <summary>
        /// The table and scratch element are null here, so RowFence.Lease takes the property branch
        /// with the given group.
        /// </summary>
        internal RowFence RentFenceForProperty(IRunSpaceContext tokenRunSpace, RepeatGroup group, ObjectRunSpace tableOwnerRunSpace, FenceSpec spec)
        {
            return RentFenceWithContext(tokenRunSpace, null, false, null, tableOwnerRunSpace, null, group, spec);
        }

        internal RowFence RentFenceWithContext(IRunSpaceContext runSpace, ElementRunSpace element, bool useElement, Table2 table, ObjectRunSpace owner, ElementRunSpace scratchElement, RepeatGroup group, FenceSpec spec)
        {
            // Stack order means the most recently returned fence is the next one reused.
            if (fences.Count > 0)
            {
                RowFence fence = fences.Pop();
                fence.Initialize(runSpace, element, useElement, table, owner, scratchElement, group, spec);
                return fence;
            }
            // A new fence is given this pool so that its Dispose returns it here.
            return new RowFence(runSpace, element, useElement, table, owner, scratchElement, group, spec, this);
        }

        /// <summary>
        /// Despite the name, this rents a fence exactly like RentFenceWithContext. It does not
        /// reinitialize one already handed out.
        /// </summary>
        internal RowFence Initialize(IRunSpaceContext runSpace, ElementRunSpace element, bool useElement, Table2 table, ObjectRunSpace owner, ElementRunSpace scratchElement, RepeatGroup group, FenceSpec spec) => RentFenceWithContext(runSpace, element, useElement, table, owner, scratchElement, group, spec);

        internal void ReturnFence(RowFence fence) => fences.Push(fence);

        /// <summary>
        /// Same pop-or-construct pattern for reference scopes. New scopes receive this pool as
        /// their last argument.
        /// </summary>
        internal TableReferenceTracker.ReferenceScope RentRowCursor(TableReferenceTracker tracker, Table2 table, ObjectRunSpace owner, int rowIndex, int rowCount, IRunSpaceContext runSpace, bool nested, Table2 sourceTable, Table2 targetTable, ObjectRunSpace targetOwner, string label)
        {
            if (referenceScopes.Count > 0)
            {
                TableReferenceTracker.ReferenceScope scope = referenceScopes.Pop();
                scope.Initialize(tracker, table, owner, rowIndex, rowCount, runSpace, nested, sourceTable, targetTable, targetOwner, label);
                return scope;
            }
            return new TableReferenceTracker.ReferenceScope(tracker, table, owner, rowIndex, rowCount, runSpace, nested, sourceTable, targetTable, targetOwner, label, this);
        }

        internal void ReturnRowCursor(TableReferenceTracker.ReferenceScope scope) => referenceScopes.Push(scope);

        /// <summary>
        /// Recycled nested scopes are rebound with Attach rather than Initialize, since they carry
        /// only the tracker.
        /// </summary>
        internal TableReferenceTracker.NestedTrackerScope RentLink(TableReferenceTracker tracker)
        {
            if (nestedScopes.Count > 0)
            {
                TableReferenceTracker.NestedTrackerScope scope = nestedScopes.Pop();
                scope.Attach(tracker);
                return scope;
            }
            return new TableReferenceTracker.NestedTrackerScope(this, tracker);
        }

        internal void ReturnLink(TableReferenceTracker.NestedTrackerScope scope) => nestedScopes.Push(scope);

        internal TableReferenceTracker.BindingScope RentPairCursor(TableReferenceTracker tracker, TableReferenceTracker.TableRowBinding binding)
        {
            if (bindingScopes.Count > 0)
            {
                TableReferenceTracker.BindingScope scope = bindingScopes.Pop();
                scope.Initialize(tracker, binding);
                return scope;
            }
            return new TableReferenceTracker.BindingScope(tracker, binding, this);
        }

        internal void ReturnPairCursor(TableReferenceTracker.BindingScope scope) => bindingScopes.Push(scope);
    }

    /// <summary>
    /// Immutable result of a lease. Its default value (null disposable, zero count, null text) is
    /// what RowFence reports when it holds no lease.
    /// </summary>
    internal readonly struct CacheLease
    {
        private readonly IDisposable disposable;
        private readonly int count;
        private readonly string text;

        public CacheLease(IDisposable disposable, int count, string text)
        {
            this.disposable = disposable;
            this.count = count;
            this.text = text;
        }

        public IDisposable GetDisposable() => disposable;

        public int GetCount() => count;

        public string GetText() => text;
    }

    /// <summary>
    /// Row-reference state for one element, split into trackers by owner run space. current points
    /// at the tracker last written by FormatFence or FormatPropertyFence, or carried over by
    /// CopyFrom. PrimaryIndex and PrimaryCount read it, while PrimaryTable searches for the first
    /// tracker that has a table.
    /// </summary>
    internal class RefSetCache
    {
        private readonly SimulationRun run;
        /// <summary>
        /// True only when a run exists and reports references as unscoped. With a null run every
        /// owner still gets its own tracker.
        /// </summary>
        private readonly bool unscoped;
        private readonly ElementRunSpace element;

        private TableReferenceTracker primary;
        private TableReferenceTracker current;
        private readonly Dictionary<ObjectRunSpace, TableReferenceTracker> trackers = new Dictionary<ObjectRunSpace, TableReferenceTracker>();

        public RefSetCache(SimulationRun run, ElementRunSpace element = null)
        {
            this.run = run;
            // Fixed at construction, so later changes to the run's setting do not move existing
            // trackers.
            unscoped = this.run?.IsTableRowReferenceScoped() == false;
            this.element = element;
        }

        /// <summary>
        /// The primary tracker object is kept and only reset, while per-owner trackers are reset
        /// and then removed. current is left as it is.
        /// </summary>
        public void Clear()
        {
            primary?.Reset();
            foreach (TableReferenceTracker tracker in trackers.Values)
            {
                tracker.Reset();
            }

            trackers.Clear();
        }

        /// <summary>
        /// Merges another cache into this one. For each of the other's trackers, the matching
        /// tracker here is created if needed and overwritten. Trackers here with no counterpart are
        /// kept, and a null argument does nothing. In an unscoped cache every source tracker copies
        /// into the primary in turn, so the last one copied wins.
        /// </summary>
        public void CopyFrom(RefSetCache other)
        {
            if (other != null)
            {
                if (other.primary != null)
                {
                    // The other's primary is copied under a null owner, so it always lands in this
                    // cache's primary.
                    CopyTracker(null, other.primary, other.current);
                }
                foreach (KeyValuePair<ObjectRunSpace, TableReferenceTracker> entry in other.trackers)
                {
                    CopyTracker(entry.Key, entry.Value, other.current);
                }
            }
        }

        /// <summary>
        /// GetTracker creates a tracker for the owner if none exists, so leasing always succeeds
        /// and leaves a tracker behind.
        /// </summary>
        public CacheLease LeaseTable(Table2 table, ObjectRunSpace owner, FenceSpec spec, IRunSpaceContext runSpace, FencePool tableStuffCache)
        {
            return GetTracker(owner).AcquireReferenceScope(table, owner, spec, runSpace, tableStuffCache);
        }

        internal CacheLease LeaseProperty(RepeatGroup group, ObjectRunSpace owner, FenceSpec spec, FencePool tableStuffCache)
        {
            return GetTracker(owner).AcquireBindingScope(group, spec, tableStuffCache);
        }

        public CacheLease Capture(Table2 table, ObjectRunSpace owner, FenceSpec spec, IRunSpaceContext runSpace, FencePool tableStuffCache) => LeaseTable(table, owner, spec, runSpace, tableStuffCache);

        /// <summary>
        /// current is moved before tracking, so PrimaryIndex and PrimaryCount afterwards describe
        /// this table's tracker.
        /// </summary>
        public string FormatFence(Table2 table, ObjectRunSpace owner, FenceSpec spec, IRunSpaceContext runSpace)
        {
            TableReferenceTracker tracker = GetTracker(owner);
            current = tracker;
            return tracker.TrackReference(table, owner, spec, runSpace, true);
        }

        /// <summary>
        /// Puts a row reference taken elsewhere (an event's table, owner and row) back into this
        /// cache, as FormatFence does.
        /// </summary>
        public void Restore(ObjectRunSpace owner, Table2 table, FenceSpec spec, IRunSpaceContext runSpace) => FormatFence(table, owner, spec, runSpace);

        /// <summary>
        /// A source with a Table becomes a table fence. Otherwise its DataTable repeat group is
        /// bound at spec.Value, and the spec's kind is dropped.
        /// </summary>
        public string FormatFenceByLink(TableSource source, ObjectRunSpace owner, FenceSpec spec, IRunSpaceContext runSpace)
        {
            if (source.Table != null)
            {
                return FormatFence(source.Table, owner, spec, runSpace);
            }
            return FormatPropertyFence(source.DataTable, owner, spec.Value);
        }

        /// <summary>
        /// Trackers here are keyed by source.RunSpace rather than owner, and current is not moved.
        /// A source without a table has its bindings removed and yields null.
        /// </summary>
        public string FormatLinkRow(TableSource source, IRunSpaceContext runSpace, ObjectRunSpace owner, bool track = true)
        {
            if (source.Table != null)
            {
                // A null FenceSpec? passes no position to the tracker.
                return GetTracker(source.RunSpace).TrackReference(source.Table, owner, default(FenceSpec?), runSpace, track);
            }
            GetTracker(source.RunSpace).RemoveBindings(source.DataTable);
            return null;
        }

        private string FormatPropertyFence(RepeatGroup group, ObjectRunSpace owner, int index)
        {
            TableReferenceTracker tracker = GetTracker(owner);
            current = tracker;
            return tracker.AddBinding(group, index);
        }

        public FenceSpec GetLinkFence(TableSource source) => GetTracker(source.RunSpace).ResolveReference(source);

        /// <summary>
        /// Checks HasTracker first, so a lookup never creates an empty tracker for the owner.
        /// </summary>
        internal TableRow FindReference(RepeatGroup repeatingProperty, ObjectRunSpace owner)
        {
            if (!HasTracker(owner))
            {
                return null;
            }
            return GetTracker(owner).GetBindingValue(repeatingProperty);
        }

        /// <summary>
        /// Prefers the primary when it has a current table, then the first per-owner tracker with
        /// one. Dictionary enumeration order decides which tracker is first. The per-owner scan is
        /// skipped when unscoped, since GetTracker never fills the dictionary in that mode.
        /// </summary>
        private TableReferenceTracker PrimaryTracker
        {
            get
            {
                if (primary?.GetCurrentTable() != null)
                {
                    return primary;
                }

                if (!unscoped)
                {
                    foreach (TableReferenceTracker tracker in trackers.Values)
                    {
                        if (tracker.GetCurrentTable() != null)
                        {
                            return tracker;
                        }
                    }
                }

                return null;
            }
        }

        public Table2 PrimaryTable => PrimaryTracker?.GetCurrentTable();

        public Table2 PrimaryOwner => PrimaryTracker?.GetCurrentTableKey();

        public ObjectRunSpace PrimaryRunSpace => PrimaryTracker?.GetCurrentTableOptions();

        /// <summary>
        /// -1 and 0 are returned until some call has made a tracker current.
        /// </summary>
        public int PrimaryIndex => current == null ? -1 : current.GetLastRowIndex();

        public int PrimaryCount => current == null ? 0 : current.GetCurrentTableRowCount();

        public Table2 B() => PrimaryTable;

        public Table2 GetTable() => PrimaryTable;

        public ObjectRunSpace C() => PrimaryRunSpace;

        public int c() => PrimaryIndex;

        public int GetCurrentIndex() => PrimaryIndex;

        public int D() => PrimaryCount;

        public int GetCount() => PrimaryCount;

        public void A(RefSetCache other) => CopyFrom(other);

        public string A(Table2 table, ObjectRunSpace owner, FenceSpec spec, IRunSpaceContext runSpace) => FormatFence(table, owner, spec, runSpace);

        public string A(TableSource source, ObjectRunSpace owner, FenceSpec spec, IRunSpaceContext runSpace) => FormatFenceByLink(source, owner, spec, runSpace);

        public string A(TableSource source, IRunSpaceContext runSpace, ObjectRunSpace owner, bool track) => FormatLinkRow(source, runSpace, owner, track);

        public string Remove(TableSource source, IRunSpaceContext runSpace, ObjectRunSpace owner, bool track) => FormatLinkRow(source, runSpace, owner, track);

        public FenceSpec GetPosition(TableSource source) => GetLinkFence(source);

        public RowLookup A(Table2 table, IRunSpaceContext tokenRunSpace, ObjectRunSpace owner, IRuleReporter errorReporter) => FindRowLocation(table, tokenRunSpace, owner, errorReporter);

        public int[] A(Table2 table, ObjectRunSpace owner) => GetRowIndices(table, owner);

        public int a(Table2 table, ObjectRunSpace tableOwnerRunSpace) => CountRowsOf(table, tableOwnerRunSpace);

        public int A(RepeatingPropertyDefinition definition, IRunSpaceContext runSpace, ObjectRunSpace owner) => CountReferences(definition, runSpace, owner);

        internal bool A(Table2 table, ObjectRunSpace tableOwnerRunSpace, DefinitionFlags option) => ContainsTable(table, tableOwnerRunSpace, option);

        public RowRef[] d() => GetRows();

        /// <summary>
        /// An owner with no tracker gives RowLookup.Missing, whose IsMissing is true.
        /// </summary>
        public RowLookup FindRowLocation(Table2 table, IRunSpaceContext tokenRunSpace, ObjectRunSpace owner, IRuleReporter errorReporter)
        {
            if (!HasTracker(owner))
            {
                return RowLookup.Missing;
            }
            return GetTracker(owner).FindRowReference(table, tokenRunSpace, owner, errorReporter);
        }

        public int[] GetRowIndices(Table2 table, ObjectRunSpace owner)
        {
            if (!HasTracker(owner))
            {
                return null;
            }
            return GetTracker(owner).GetReferencedRows(table);
        }

        /// <summary>
        /// A null table counts 0. An owner without a tracker counts the table's own rows, so a
        /// cache never written for that owner agrees with the table.
        /// </summary>
        public int CountRowsOf(Table2 table, ObjectRunSpace tableOwnerRunSpace)
        {
            if (table == null)
                return 0;
            if (!HasTracker(tableOwnerRunSpace))
                return table.CountRows(tableOwnerRunSpace);
            return GetTracker(tableOwnerRunSpace).CountRows(table, tableOwnerRunSpace);
        }

        /// <summary>
        /// Picks the owner's property by the definition's index and counts its rows against the
        /// owner's parent run space. The run space is passed only when it is a TokenRunSpace,
        /// otherwise null.
        /// </summary>
        public int CountReferences(RepeatingPropertyDefinition definition, IRunSpaceContext runSpace, ObjectRunSpace owner)
        {
            RepeatGroup group = owner.Definition.Properties[definition.Index] as RepeatGroup;
            owner = owner.ParentObjectRunSpace2;
            return group.CountRows((IRunSpaceContext)(runSpace as TokenRunSpace), owner, null);
        }

        /// <summary>
        /// Primary rows come first, then each owner's rows in dictionary order. The result is null,
        /// not an empty array, when no tracker returns references.
        /// </summary>
        public RowRef[] GetRows()
        {
            List<RowRef> rows = null;
            if (primary != null)
            {
                RowRef[] primaryRows = primary.GetReferences();
                if (primaryRows != null)
                {
                    (rows ?? (rows = new List<RowRef>()))
                        .AddRange(primaryRows);
                }
            }
            foreach (TableReferenceTracker tracker in trackers.Values)
            {
                RowRef[] trackerRows = tracker.GetReferences();
                if (trackerRows != null)
                {
                    (rows ?? (rows = new List<RowRef>()))
                        .AddRange(trackerRows);
                }
            }
            return rows?.ToArray();
        }

        /// <summary>
        /// Null owners and unscoped caches share the lazily created primary. Any other owner gets
        /// its own tracker on first use, built with the same run and element.
        /// </summary>
        private TableReferenceTracker GetTracker(ObjectRunSpace parentRunSpace = null)
        {
            if (parentRunSpace == null || unscoped)
            {
                if (primary == null) primary = new TableReferenceTracker(run, element);
                return primary;
            }
            if (!trackers.TryGetValue(parentRunSpace, out TableReferenceTracker existing))
            {
                existing = new TableReferenceTracker(run, element);
                trackers[parentRunSpace] = existing;
            }
            return existing;
        }

        /// <summary>
        /// Mirrors GetTracker's routing without creating anything, so read paths can tell "no
        /// tracker" apart from "empty tracker".
        /// </summary>
        private bool HasTracker(ObjectRunSpace owner)
        {
            if (owner == null || unscoped)
            {
                return primary != null;
            }
            return trackers.ContainsKey(owner);
        }

        /// <summary>
        /// Also true for a fresh cache, since All over no trackers is true and a null primary
        /// counts as empty.
        /// </summary>
        public bool IsEmpty => (primary == null || primary.IsEmpty()) && trackers.Values.All(static tracker => tracker.IsEmpty());

        /// <summary>
        /// HasTracker runs first so that a containment query does not create a tracker.
        /// </summary>
        internal bool ContainsTable(Table2 table, ObjectRunSpace tableOwnerRunSpace, DefinitionFlags option = DefinitionFlags.None)
        {
            return HasTracker(tableOwnerRunSpace) && GetTracker(tableOwnerRunSpace).HasTableKind(table, option);
        }

        /// <summary>
        /// Produces three lines, for table references, row references and states, or null when all
        /// three are empty. Per-owner entries are prefixed with the owner's hierarchical display
        /// name and a dot.
        /// </summary>
        public string[] Describe()
        {
            IEnumerable<string> refs = Enumerable.Empty<string>();
            IEnumerable<string> rowRefs = Enumerable.Empty<string>();
            IEnumerable<string> states = Enumerable.Empty<string>();

            AppendDescriptions(primary, string.Empty, ref refs, ref rowRefs, ref states);
            foreach (var kvp in trackers)
            {
                // The owner keys must be ElementRunSpace instances for this cast.
                AppendDescriptions(kvp.Value, ((ElementRunSpace)kvp.Key).GetHierarchicalDisplayName() + ".", ref refs, ref rowRefs, ref states);
            }

            if (!refs.Any() && !rowRefs.Any() && !states.Any())
            {
                return null;
            }

            return new[] { string.Format(ResourceStrings.TableReferencesFormat(), JoinOrNone(refs)), string.Format(ResourceStrings.RowReferencesFormat(), JoinOrNone(rowRefs)), string.Format(ResourceStrings.StatesFormat(), JoinOrNone(states)) };
        }

        /// <summary>
        /// Flattens per-tracker counts into (table, owner) keys, with a null owner for the primary.
        /// Add cannot meet a duplicate because each tracker's tables are unique and the owner keys
        /// differ. A null owner never matches a dictionary key. The result is null when no tracker
        /// reports counts.
        /// </summary>
        private Dictionary<Tuple<Table2, ObjectRunSpace>, int> CollectCounts(Func<TableReferenceTracker, Dictionary<Table2, int>> getRefsFunc)
        {
            Dictionary<Tuple<Table2, ObjectRunSpace>, int> counts = null;
            if (primary != null)
            {
                Dictionary<Table2, int> primaryCounts = getRefsFunc.Invoke(primary);
                if (primaryCounts != null)
                {
                    foreach (KeyValuePair<Table2, int> entry in primaryCounts)
                    {
                        Dictionary<Tuple<Table2, ObjectRunSpace>, int> target
                            = counts ?? (counts =
                                new Dictionary<Tuple<Table2, ObjectRunSpace>, int>());
                        target.Add(Tuple.Create(entry.Key, (ObjectRunSpace)null), entry.Value);
                    }
                }
            }
            foreach (KeyValuePair<ObjectRunSpace, TableReferenceTracker> kvp in trackers)
            {
                Dictionary<Table2, int> trackerCounts = getRefsFunc.Invoke(kvp.Value);
                if (trackerCounts != null)
                {
                    foreach (KeyValuePair<Table2, int> kvp2 in trackerCounts)
                    {
                        Dictionary<Tuple<Table2, ObjectRunSpace>, int> target
                            = counts ?? (counts =
                                new Dictionary<Tuple<Table2, ObjectRunSpace>, int>());
                        target.Add(Tuple.Create(kvp2.Key, kvp.Key), kvp2.Value);
                    }
                }
            }
            return counts;
        }

        public Dictionary<Tuple<Table2, ObjectRunSpace>, int> TableRefCounts()
        {
            return CollectCounts(static tracker => tracker.GetRowCounts());
        }

        public Dictionary<Tuple<Table2, ObjectRunSpace>, int> TableLinkCounts()
        {
            return CollectCounts(static tracker => tracker.GetPendingRowCounts());
        }

        public Dictionary<Tuple<Table2, ObjectRunSpace>, int> TableRowCounts()
        {
            return CollectCounts(static tracker => tracker.GetReferenceRowCounts());
        }

        /// <summary>
        /// Copies the state of <paramref name="sourceImpl"/> into this cache's tracker for <paramref name="owner"/>.
        /// </summary>
        private void CopyTracker(ObjectRunSpace owner, TableReferenceTracker sourceImpl, TableReferenceTracker sourceCurrent)
        {
            TableReferenceTracker target = GetTracker(owner);
            target.CopyStateFrom(sourceImpl);
            // Keeps current pointing at the copy of whichever tracker was current in the source.
            if (ReferenceEquals(sourceCurrent, sourceImpl))
            {
                current = target;
            }
        }

        /// <summary>
        /// Concat is lazy. Nothing is enumerated until Describe calls Any and JoinOrNone.
        /// </summary>
        private static void AppendDescriptions(TableReferenceTracker impl, string prefix, ref IEnumerable<string> refs, ref IEnumerable<string> rowRefs, ref IEnumerable<string> states)
        {
            if (impl == null) return;
            refs = refs.Concat(impl.FormatRowKeys(prefix));
            rowRefs = rowRefs.Concat(impl.FormatPendingNames(prefix));
            states = states.Concat(impl.FormatReferenceNames(prefix));
        }

        /// <summary>
        /// The sequence is enumerated twice, once by Any and once by Join.
        /// </summary>
        internal static string JoinOrNone(IEnumerable<string> values) => values.Any() ? string.Join(", ", values) : ResourceStrings.NoneText();
    }

    /// <summary>
    /// Outcome of a row search. IsMissing is true when no row was found and either the index is -1
    /// or the owner reports inactive. For example, RowLookup(null, 2, null) is not missing, because
    /// a null owner makes IsActive() == false evaluate to false.
    /// </summary>
    internal struct RowLookup
    {
        public readonly TableRow found;
        public readonly int index;
        internal readonly RunSpaceInfo owner;
        internal RowLookup(TableRow found, int index, RunSpaceInfo owner = null)
        {
            this.found = found;
            this.index = index;
            this.owner = owner;
        }
        public bool IsMissing => found == null && (index == -1 || owner?.IsActive() == false);
        public static readonly RowLookup Missing = new RowLookup(null, -1, null);
    }

    /// <summary>
    /// Keeps either a table or a plain name in one field. Name returns the string, else the table's
    /// name, else an empty string, so a default RowRef has a null Table, an empty Name and Row 0.
    /// </summary>
    internal struct RowRef
    {
        private readonly object tableOrName;
        private readonly int row;
        internal RowRef(Table2 table, int row)
        {
            this.tableOrName = table;
            this.row = row;
        }
        internal RowRef(string name, int row)
        {
            this.tableOrName = name;
            this.row = row;
        }
        public Table2 Table => tableOrName as Table2;
        public string Name => tableOrName as string ?? (tableOrName as Table2)?.Name ?? string.Empty;
        public int Row => row;
    }

    /// <summary>
    /// Immutable holder pairing two tables with a set of row numbers.
    /// </summary>
    internal readonly struct TablePair
    {
        private readonly Table2 first;
        private readonly Table2 second;
        private readonly RowSet<int> rows;
        public Table2 First => first;
        public Table2 Second => second;
        public RowSet<int> Rows => rows;
        public TablePair(Table2 first, Table2 second, RowSet<int> rows)
        {
            this.first = first;
            this.second = second;
            this.rows = rows;
        }
    }

    /// <summary>
    /// Process-wide static flag, false until SetEnabled is called, and shared by every run.
    /// </summary>
    internal static class FenceSwitch
    {
        private static bool enabled;
        public static bool GetEnabled() => enabled;
        public static void SetEnabled(bool value) => enabled = value;
    }
}
