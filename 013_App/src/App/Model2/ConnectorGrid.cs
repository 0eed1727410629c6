/*
 * Maps the steps of one process element into a two-dimensional grid of cells for display, and
 * turns grid clicks and drops into selection changes, previews and commit results. Build walks a
 * route state through a root layout node and places a cell for each layout node at its position
 * and span. Most operations first rebuild from a fresh root state before reading the grid.
 * Previews rebuild from a root state changed through RouteState and then notify. Change notices go
 * through NotifyChanged, which an open UpdateScope can defer and merge, while run-time frame and
 * state events only raise invalidated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using AddInRegistry;
using App.Elements;
using App.Facility;
using App.Tables;
using App.Tokens;
using Displays;
using Presentation;
using Resources;
using Dorvetec.Containers;
using StepDefinitions;
using ExpressionBindings;

namespace App.Model2
{
    using GridCell = App.Model2.CellModel;
    using RouteNode = App.Model2.FlowLayoutNode;
    using RouteState = App.Model2.FlowNode;

    /// <summary>
    /// Each instance belongs to one ProcessElement and registers itself with the selection manager
    /// in the constructor; the cells array is replaced, never updated in place, on each Build.
    /// </summary>
    internal class ConnectorGrid
    {
        /// <summary>
        /// Receives this grid through AddEntry in the constructor and is the target of every
        /// SelectItem call made here.
        /// </summary>
        private readonly SelectionManager selectionManager;
        /// <summary>
        /// The process whose steps fill the grid; never null, since the constructor throws on null.
        /// </summary>
        private readonly ProcessElement process;
        /// <summary>
        /// Indexed [row, column] and sized by Build from the root layout node; entries stay null
        /// where no layout node lands, and the whole array is null only while Build runs.
        /// </summary>
        private GridCell[,] cells;
        /// <summary>
        /// Reset to zero at the start of each Build and read after the root layout node, which is
        /// given this grid, has been constructed; Build takes the larger of it and the root's
        /// maximum position to size the rows.
        /// </summary>
        public int depth;

        /// <summary>
        /// True only after StartRoute has built a preview grid; RefreshRoute checks it to decide
        /// whether to rebuild from the model, and StartRoute clears it before handling a new drop.
        /// </summary>
        private bool showingPreview;
        /// <summary>
        /// Stored and returned by the two Cursor methods; nothing else here reads it.
        /// </summary>
        private IRowLayout cursor;

        /// <summary>
        /// Set while a BeginUpdate scope is open; NotifyChanged then only marks the scope pending
        /// instead of calling handlers.
        /// </summary>
        private UpdateScope updateScope;
        /// <summary>
        /// Handlers called by NotifyChanged with this grid; changed through the
        /// Action&lt;ConnectorGrid&gt; overloads of AddInvalidated and RemoveInvalidated.
        /// </summary>
        private Action<ConnectorGrid> refreshRequired;
        /// <summary>
        /// Handlers called by RaiseInvalidated without arguments, so run-time frame and state
        /// events reach them without a rebuild.
        /// </summary>
        private Action invalidated;
        /// <summary>
        /// Cleared at the start of every Build and exposed by Nodes().
        /// </summary>
        private readonly List<RouteNode> nodes = new List<RouteNode>();
        /// <summary>
        /// Handlers asked by RequestImage to supply an image through ImageEventArgs.
        /// </summary>
        private EventHandler<ImageEventArgs> imageRequested;


        /// <summary>
        /// A null process throws ArgumentException before anything is registered, while
        /// selectionManager is used without a check. Registration with the manager and the process
        /// comes first, run hooks are added only when the parent has a runner, and the first grid
        /// is built last.
        /// </summary>
        public ConnectorGrid(ProcessElement process, SelectionManager selectionManager)
        {
            if (process == null)
            {
                throw new ArgumentException();
            }

            this.process = process;
            this.selectionManager = selectionManager;
            this.selectionManager.AddEntry(this);
            // OnProcessChanged, handed to the process here, rebuilds from a fresh root state and
            // notifies, which discards any preview grid.
            this.process.A(new Action<ProcessElement>(this.OnProcessChanged));
            ExperimentRunner runner = this.process.Parent.GoR;
            // Run starting and ending only send change notices, and frame updates and state
            // changes only raise invalidated; none of these handlers rebuilds the grid.
            if (runner != null)
            {
                runner.AddRunStarting(new System.ComponentModel.CancelEventHandler(this.OnRefreshing));
                runner.AddRunEnding(new EventHandler(this.OnRefreshNeeded));
                runner.AddFrameUpdating(new EventHandler(this.OnRepaintNeeded));
                runner.AddStateChanged2(new EventHandler(this.OnStateChanged));
            }

            // Initial build from the begin step, with notification.
            this.Build(this.CreateRootState(), true);
        }

        public ProcessElement Container()
        {
            return this.process;
        }

        /// <summary>
        /// Reference comparison, so only the same ProcessElement instance matches.
        /// </summary>
        public bool OwnsContainer(ProcessElement other)
        {
            return this.process == other;
        }

        public SelectionManager Editor()
        {
            return this.selectionManager;
        }

        public GridCell[,] Grid()
        {
            return this.cells;
        }

        public string ContainerName()
        {
            return this.process.InstanceName;
        }

        public string Description()
        {
            return this.process.Description;
        }

        public int ChildCount()
        {
            return this.process.InterfaceProcessRepeatCount();
        }

        /// <summary>
        /// Counts tokens of the live run space for this process whose simulationHost is the given
        /// step. Any missing link in the chain from the parent's runner to the run space at
        /// RunSpaceIndex yields 0. The token enumerator is disposed by the using block even if
        /// iteration throws.
        /// </summary>
        public int CountLinksTo(StepBase step)
        {
            int count = 0;
            ProcessFlow flow = process.Parent?.GoR?.ActiveModel?.GetRootRunSpace().InterfaceProcessRunSpaces?[this.process.RunSpaceIndex];
            if (flow != null)
            {
                using (ProcessFlow.TokenEnumerator tokens = flow.GetNameWithDisplay())
                {
                    while (tokens.MoveNext())
                    {
                        TokenRunSpace token = tokens.Current;
                        if (token.simulationHost != null && token.simulationHost == step)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns 1 when the entry link has an event definition or is a reference, otherwise 0;
        /// EntryLink() is called up to twice.
        /// </summary>
        public int ReferenceFlag()
        {
            if (this.process.EntryLink().GetEventDefinition() != null || this.process.EntryLink().IsAReference())
            {
                return 1;
            }
            return 0;
        }

        public string LookupName(int index)
        {
            return this.process.EntryLink().HXJ;
        }

        /// <summary>
        /// True only when this process is the single selected process; CanEdit uses the looser
        /// IsProcessSelected test.
        /// </summary>
        public bool IsEditingContainer()
        {
            return this.selectionManager.GetSingleSelectedProcess() == this.process;
        }

        public bool CanEdit()
        {
            return this.selectionManager.IsProcessSelected(this.process);
        }

        /// <summary>
        /// IsCollapsed, IsExpanded and IsPinned each call IsInHierarchyOf against the selection
        /// manager's model afresh and read one flag of the result: FromOtherObject,
        /// IsInterfaceProcess and IsLocalOverride respectively.
        /// </summary>
        public bool IsCollapsed()
        {
            return this.process.IsInHierarchyOf(this.selectionManager.Model).FromOtherObject;
        }

        public bool IsExpanded()
        {
            return this.process.IsInHierarchyOf(this.selectionManager.Model).IsInterfaceProcess;
        }

        public bool IsPinned()
        {
            return this.process.IsInHierarchyOf(this.selectionManager.Model).IsLocalOverride;
        }

        /// <summary>
        /// Checks the process's runner and then each runner in its model's DXe collection, stopping
        /// at the first for which Be() returns true; false when the process has no runner.
        /// </summary>
        private bool HasActiveRuns()
        {
            ExperimentRunner runner = this.process.Parent.GoR;
            if (runner != null)
            {
                if (runner.Be())
                {
                    return true;
                }
                AddInDataSource source = runner.Model;
                if (source != null)
                {
                    foreach (ExperimentRunner child in source.DXe)
                    {
                        if (child.Be())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Passed as the busy argument to every SelectItem call in this class, so it is recomputed
        /// on each selection.
        /// </summary>
        public bool IsBusy()
        {
            return IsCollapsed() || HasActiveRuns();
        }

        public List<RouteNode> Nodes()
        {
            return this.nodes;
        }

        /// <summary>
        /// Each call creates a new RouteState rooted at the begin step with an empty step-to-state
        /// map, so a state built for one preview is never shared with the next.
        /// </summary>
        private RouteState CreateRootState()
        {
            return new RouteState(this.process.BeginStep(), new Dictionary<StepBase, RouteState>());
        }

        /// <summary>
        /// Rebuilds the cells array from the given state. Example: if the root reports a maximum
        /// position of 4 and depth ends at 2, rows = max(4, 2) + 1 = 5; a maximum span of 3 gives 4
        /// columns, and a node at position 2, span 1 lands in cells[2, 1]. With notify false, the
        /// caller must call NotifyChanged itself if views need to see the result.
        /// </summary>
        private void Build(RouteState state, bool notify)
        {
            this.nodes.Clear();
            this.cells = null;
            this.depth = 0;
            var nodeMap = new Dictionary<RouteState, RouteNode>();
            // Constructing the root layout node fills nodeMap with layout nodes keyed by state;
            // the grid bounds are read from the root only after that.
            RouteNode root = new RouteNode(this, nodeMap, state, 0, 0);
            int rows = Math.Max(root.GetMaxPosition(), this.depth) + 1;
            int columns = root.GetMaxSpan() + 1;
            this.cells = new GridCell[rows, columns];
            foreach (RouteNode node in nodeMap.Values)
            {
                GridCell cell = null;
                // Nodes with a non-zero role get a plain cell with only the main exit; role 0 gets
                // a BranchCell carrying label, tooltip, three exit link infos and display flags.
                if (node.GetNode().GetRole() != 0)
                {
                    cell = new GridCell(this);
                    cell.GetMainExit().ApplyLinkInfo(node.Cxj);
                }
                else
                {
                    BranchCell branch = new BranchCell(this);
                    cell = branch;

                    cell.SetLabel(node.GetNode().GetName());
                    cell.SetTooltip(node.GetNode().GetInstanceName());

                    if (node.GetNode().GetModel() == null)
                    {
                        branch.A(true);
                    }
                    cell.GetMainExit().ApplyLinkInfo(node.Cxj);
                    branch.D().ApplyLinkInfo(node.CxK);
                    branch.d().ApplyLinkInfo(node.Cxk);
                    branch.a(node.IsBreakpoint());
                    branch.B(node.IsMarker());
                    branch.b(node.IsLine());
                    branch.A(node.GetColor());
                    branch.A(node.GetSummary2());
                    // Runs after the IsMarker value was passed to B, so for a node without a model
                    // the breakpoint-model value is the one passed last.
                    if (node.GetNode().GetModel() == null)
                    {
                        branch.B(node.GetNode().IsBreakpointModel());
                    }
                }

                cell.SetRole(node.GetNode().GetRole());
                cell.SetLayout(node);
                // A later node with the same position and span replaces an earlier one in the
                // array.
                this.cells[node.GetPosition(), node.GetSpan()] = cell;
            }
            if (notify)
            {
                this.NotifyChanged();
            }
        }

        /// <summary>
        /// Row-major scan that returns the first cell whose layout node's model is the step,
        /// skipping cells without a layout or node; returns GridCoord.Cxw when there is no grid or
        /// no match. Each call costs rows times columns.
        /// </summary>
        public GridCoord FindCoord(StepBase step)
        {
            if (this.cells != null)
            {
                for (int row = 0; row < this.cells.GetLength(0); row++)
                {
                    for (int column = 0; column < this.cells.GetLength(1); column++)
                    {
                        if (this.cells[row, column] != null)
                        {
                            if (this.cells[row, column].GetLayout() != null)
                            {
                                if (null != this.cells[row, column].GetLayout().GetNode())
                                {
                                    if (this.cells[row, column].GetLayout().GetNode().GetModel() == step)
                                    {
                                        return new GridCoord(row, column);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return GridCoord.Cxw;
        }

        /// <summary>
        /// Requires cells to be non-null; upper bounds are exclusive, so for a 5 by 4 grid only
        /// rows 0 to 4 and columns 0 to 3 pass.
        /// </summary>
        private bool IsInBounds(int row, int column)
        {
            return row >= 0 && row < this.cells.GetLength(0) && column >= 0 && column < this.cells.GetLength(1);
        }

        /// <summary>
        /// Changes the root state to show a drop on the given cell. For an Option3 cell, the first
        /// exit link's source step and exit type go to RouteState.a. Otherwise RouteState.A gets
        /// the cell's model and the Main exit, but only when target.CxG is set; when it is not, the
        /// root is left unchanged.
        /// </summary>
        private void ApplyPreview(GridCell cell, RouteState root, RouteState target)
        {
            if (cell.GetLayout().GetNode().GetRole() == ConstructionMode.Option3)
            {
                RouteState.FlowLink segment = cell.GetLayout().GetNode().GetExits()[0];
                RouteState.a(root, target, segment.GetSource().GetModel(), segment.GetExitType());
                return;
            }
            if (target.CxG)
            {
                RouteState.A(root, target, cell.GetLayout().GetNode().GetModel(), StepExitType.Main);
            }
        }

        /// <summary>
        /// Records in the outcome what the drop cell stands for. An Option3 cell gives the source
        /// step and exit type of its first exit link, with kind Segment. Any other cell gives its
        /// model as destination, with kind Unrouted.
        /// </summary>
        private void FillOutcome(GridCell cell, StepBase step, Outcome outcome)
        {
            if (cell.GetLayout().GetNode().GetRole() == ConstructionMode.Option3)
            {
                RouteState.FlowLink segment = cell.GetLayout().GetNode().GetExits()[0];
                outcome.Kind(RouteKind.Segment);
                outcome.Exit(segment.GetExitType());
                outcome.Source(segment.GetSource().GetModel());
                return;
            } else
            {
                StepBase destination = cell.GetLayout().GetNode().GetModel();
                outcome.Destination(destination);
                outcome.Kind(RouteKind.Unrouted);
            }
        }

        /// <summary>
        /// Handles placing a new step at a grid coordinate. Any earlier preview is first discarded
        /// silently, and aHandled records whether that happened so the views can be told once at
        /// the end. A coordinate outside the grid, at (0, 0), or on an empty cell changes nothing
        /// else and returns an empty Outcome.
        /// </summary>
        public Outcome StartRoute(Step2 step, GridCoord coord, RouteMode mode)
        {
            var aProcessCanvasModelHostTooltipData = new Outcome();
            var aHandled = this.RefreshRoute(false);
            this.showingPreview = false;
            // coord.A() and coord.a() serve as row and column here and in the other drop methods.
            if (this.IsInBounds(coord.A(), coord.a()))
            {
                if (coord.A() != 0 || coord.a() != 0)
                {
                    GridCell aProcessDiagramModels = this.cells[coord.A(), coord.a()];
                    if (aProcessDiagramModels != null)
                    {
                        // Builds a preview from a fresh root and a state made from the step and
                        // the manager's step color, or Color.Empty without a manager. Build
                        // already notifies, so aHandled is cleared to avoid a second notice.
                        if (mode == RouteMode.Preview)
                        {
                            RouteState aProcessDiagramModelContext1 = this.CreateRootState();
                            this.ApplyPreview(aProcessDiagramModels, aProcessDiagramModelContext1, RouteState.A(step, this.selectionManager != null ? this.selectionManager.GetStepColor() : Color.Empty));
                            this.Build(aProcessDiagramModelContext1, true);
                            this.showingPreview = true;
                            aHandled = false;
                        } else if (mode == RouteMode.Commit)
                        {
                            // Multiple definitions are not added here. If AllowMultiple is false
                            // and the cell already holds a step, the outcome carries only a new
                            // empty StepPasteResult, with no owner, kind or target. Otherwise it
                            // carries the manager's pending steps for this process plus the cell's
                            // route information.
                            MultipleDefinition multipleDefinition = step as MultipleDefinition;
                            if (multipleDefinition != null)
                            {
                                if (!multipleDefinition.AllowMultiple && aProcessDiagramModels.GetLayout().GetNode().GetModel() != null)
                                {
                                    aProcessCanvasModelHostTooltipData.Stub(new SelectionManager.StepPasteResult());
                                } else if (this.selectionManager != null) {
                                    aProcessCanvasModelHostTooltipData.Stub(this.selectionManager.ReadPendingSteps(this.process));
                                    aProcessCanvasModelHostTooltipData.Owner(this.process);
                                    this.FillOutcome(aProcessDiagramModels, (StepBase) null, aProcessCanvasModelHostTooltipData);
                                    aHandled = false;
                                }
                            } else
                            {
                                // Other steps are added to the process at once with a null second
                                // argument, and the value AddStep returns becomes both the
                                // outcome's target and the manager's pending step.
                                aProcessCanvasModelHostTooltipData.Target(this.process.AddStep(step, null));
                                if (this.selectionManager != null)
                                {
                                    this.selectionManager.ApplyPendingStep(aProcessCanvasModelHostTooltipData.Target());
                                }
                                aProcessCanvasModelHostTooltipData.Owner(this.process);
                                this.FillOutcome(aProcessDiagramModels, aProcessCanvasModelHostTooltipData.Target(), aProcessCanvasModelHostTooltipData);
                                aHandled = false;
                            }
                        }
                    }
                }
            }
            // Example: a preview was showing and the drop lands at (0, 0). RefreshRoute rebuilt
            // silently and returned true, and nothing cleared aHandled, so NotifyChanged runs once
            // here.
            if (aHandled)
            {
                this.NotifyChanged();
            }
            return aProcessCanvasModelHostTooltipData;
        }

        /// <summary>
        /// Rebuilds from the model without notifying and returns true only when a StartRoute
        /// preview was showing; it does not clear showingPreview itself.
        /// </summary>
        public bool RefreshRoute(bool force)
        {
            if (this.showingPreview)
            {
                this.Build(this.CreateRootState(), false);
                return true;
            }
            return false;
        }

        public bool HasPendingRoute()
        {
            return this.showingPreview;
        }

        /// <summary>
        /// Handles dragging an existing step. Begin steps, end steps and steps of other processes
        /// are refused with an empty Outcome. The grid is first rebuilt from the model so FindCoord
        /// reads the committed layout, and a drop on the step's current cell ends there without
        /// notifying.
        /// </summary>
        public Outcome MoveStepTo(StepBase step, GridCoord coord, RouteMode mode)
        {
            var aProcessCanvasModelHostTooltipData = new Outcome();
            if (!(step is BeginStepInstance || step is EndStepInstance || step.Process != this.Container()))
            {
                var aHandled = true;
                this.Build(this.CreateRootState(), false);
                if (coord != this.FindCoord(step))
                {
                    // RouteState.A is given the fresh root and the step, and the grid is rebuilt
                    // from that root before the target cell is read. The coordinate is therefore
                    // looked up in this rebuilt grid, not the one built just above.
                    RouteState aProcessDiagramModelContext1 = this.CreateRootState();
                    RouteState aProcessDiagramModelContext2 = RouteState.A(aProcessDiagramModelContext1, step);
                    this.Build(aProcessDiagramModelContext1, false);
                    if (this.IsInBounds(coord.A(), coord.a()))
                    {
                        if (coord.A() != 0 || coord.a() != 0)
                        {
                            GridCell aProcessDiagramModels = this.cells[coord.A(), coord.a()];
                            if (aProcessDiagramModels != null)
                            {
                                // The preview applies the drop to the same root and rebuilds with
                                // notification. showingPreview is not set, so RefreshRoute and
                                // HasPendingRoute do not report this preview.
                                if (mode == RouteMode.Preview)
                                {
                                    this.ApplyPreview(aProcessDiagramModels, aProcessDiagramModelContext1, aProcessDiagramModelContext2);
                                    this.Build(aProcessDiagramModelContext1, true);
                                    aHandled = false;
                                } else if (mode == RouteMode.Commit)
                                {
                                    // On commit, the outcome names the moved step as target. When
                                    // IsConnected shows the requested link already exists, the
                                    // grid is rebuilt from the model silently.
                                    aProcessCanvasModelHostTooltipData.Target(step);
                                    aProcessCanvasModelHostTooltipData.Owner(this.process);
                                    this.FillOutcome(aProcessDiagramModels, step, aProcessCanvasModelHostTooltipData);
                                    if (aProcessCanvasModelHostTooltipData.IsConnected())
                                    {
                                        this.Build(this.CreateRootState(), false);
                                    }
                                    aHandled = false;
                                }
                            }
                        }
                    }
                    // Drops outside the grid, at (0, 0) or on an empty cell restore the model grid
                    // and notify, which removes the state built above from the views.
                    if (aHandled)
                    {
                        this.Build(this.CreateRootState(), false);
                        this.NotifyChanged();
                    }
                }
            }
            return aProcessCanvasModelHostTooltipData;
        }

        /// <summary>
        /// Reads the step under the coordinate from a freshly rebuilt model grid; it is null when
        /// outside, at (0, 0) or on an empty cell. Preview passes the step, exit type and that
        /// target, possibly null, to RouteState.A, rebuilds with notification and returns null.
        /// Commit only returns the target and changes nothing, and any other mode returns null
        /// after the silent rebuild.
        /// </summary>
        public StepBase ResolveExit(StepBase step, StepExitType exitType, GridCoord coord, RouteMode mode)
        {
            this.Build(this.CreateRootState(), false);
            StepBase aStepInstance1 = null;
            if (this.IsInBounds(coord.A(), coord.a()))
            {
                if (coord.A() != 0 || coord.a() != 0)
                {
                    GridCell aProcessDiagramModels = this.cells[coord.A(), coord.a()];
                    if (aProcessDiagramModels != null)
                    {
                        aStepInstance1 = aProcessDiagramModels.GetLayout().GetNode().GetModel();
                    }
                }
            }
            if (mode == RouteMode.Preview)
            {
                RouteState aProcessDiagramModelContext = this.CreateRootState();
                RouteState.A(aProcessDiagramModelContext, step, exitType, aStepInstance1);
                this.Build(aProcessDiagramModelContext, true);
            } else if (mode == RouteMode.Commit)
            {
                return aStepInstance1;
            }
            return null;
        }

        /// <summary>
        /// The single selected step qualifies only if it belongs to this process and is neither a
        /// begin nor an end step. It is then returned with the process, and the selection is
        /// cleared through SelectItem with a null step. Otherwise a default ContainerSelection with
        /// both parts null is returned and the selection is left alone.
        /// </summary>
        public ContainerSelection ReleaseSelection()
        { 
            ContainerSelection keyboardNavigationFallBack;
            keyboardNavigationFallBack = new ContainerSelection();
            if (this.selectionManager.GetSingleSelectedStep() != null && this.process.Steps().Contains(this.selectionManager.GetSingleSelectedStep()) && !(this.selectionManager.GetSingleSelectedStep() is BeginStepInstance) && !(this.selectionManager.GetSingleSelectedStep() is EndStepInstance))
            {
                keyboardNavigationFallBack = new ContainerSelection(this.process, this.selectionManager.GetSingleSelectedStep());
                this.selectionManager.SelectItem(this.process, (StepBase) null, StepExitType.None, this.IsBusy(), false, false, false);
            }
            return keyboardNavigationFallBack;
        }

        public ContainerSelection i() => ReleaseSelection();

        /// <summary>
        /// Finds the boundary of a multi-step selection so it can be treated as one block. It fails
        /// unless the selection is one linked group with a single first step, lies wholly in this
        /// process and excludes the begin step. Without allowMultiple, exits leaving the group must
        /// all reach the same step. Example: in A to B to C to D with B and C selected, firstStep
        /// is B, endStep is D, and nextStep is A when A feeds B by its main exit. Out values
        /// already set keep them on a later false.
        /// </summary>
        public bool TryGetSelectionExit(bool allowMultiple, out StepBase firstStep, out StepBase exitStep, out StepExitType exitType, out StepBase nextStep, out StepBase endStep)
        {
            firstStep = null;
            exitStep = null;
            exitType = StepExitType.None;
            nextStep = null;
            endStep = null;

            if (!this.selectionManager.HasMultipleSelectedSteps())
            {
                return false;
            }

            RowSet<StepBase> aCanvasSelectedStepInstanceSet = SetFactory.Create(new HashSet<StepBase>(this.selectionManager.GetSelectedSteps()));

            var aHashSetOfStepInstances = new HashSet<StepBase>();
            // Collects everything linked to the first selected step through links that stay inside
            // the selection; if that set differs from the selection, the selection is split and
            // the method fails.
            this.CollectConnected(aCanvasSelectedStepInstanceSet.First(), aCanvasSelectedStepInstanceSet, aHashSetOfStepInstances);
            if (!aHashSetOfStepInstances.SetEquals(aCanvasSelectedStepInstanceSet))
            {
                return false;
            }
            firstStep = this.FindFirstStep(aCanvasSelectedStepInstanceSet);
            if (firstStep == null)
            {
                return false;
            }
            // The unselected step feeding the first step, preferring a main-exit connector over an
            // alternate one; null when none exists.
            nextStep = this.FindNextOutside(aCanvasSelectedStepInstanceSet, firstStep);
            foreach (StepBase aStepInstance in aCanvasSelectedStepInstanceSet)
            {
                if (aStepInstance.Process != this.Container()) // not our model
                {
                    return false;
                }
                if (aStepInstance is BeginStepInstance) // makes no sense going to start step
                {
                    return false;
                }
                // Primary and alternate exits whose targets fail the set's A test define endStep;
                // SecondAlternateExit is not checked in this loop.
                StepBase aStepInstance1 = aStepInstance.PrimaryExit.LinkedEntryPoint?.FXF;
                if (aStepInstance1 != null && !aCanvasSelectedStepInstanceSet.A(aStepInstance1))
                {
                    if (!allowMultiple && endStep != null && endStep != aStepInstance1)
                    {
                        return false;
                    }
                    endStep = aStepInstance1;
                }
                aStepInstance1 = aStepInstance.AlternateExit?.LinkedEntryPoint?.FXF;
                if (aStepInstance1 != null && !aCanvasSelectedStepInstanceSet.A(aStepInstance1))
                {
                    if (!allowMultiple && endStep != null && endStep != aStepInstance1)
                    {
                        return false;
                    }
                    endStep = aStepInstance1;
                }
            }
            var aHashSetOfStepInstances1 = new HashSet<StepBase>();

            // The exit route found from the first step overrides endStep when its next step fails
            // the set's A test. It also supplies exitStep and exitType, even when its step is
            // null.
            StepBase.ExitRoute rAbstractConnectorInstance1 = firstStep.FindExitRoute(aCanvasSelectedStepInstanceSet, aHashSetOfStepInstances1, true);
            if (rAbstractConnectorInstance1.Step != null)
            {
                StepBase aStepInstance1 = rAbstractConnectorInstance1.GetNextStep();
                if (aStepInstance1 != null && !aCanvasSelectedStepInstanceSet.A(aStepInstance1))
                {
                    endStep = aStepInstance1;
                }
            }
            exitStep = rAbstractConnectorInstance1.Step;
            exitType = rAbstractConnectorInstance1.Kind;
            return true;
        }

        /// <summary>
        /// Depth-first walk limited to steps for which selectSteps.A returns true. It follows input
        /// connectors backwards and primary and alternate exits forwards, so steps linked in either
        /// direction count as connected. The visited set stops cycles, and recursion depth grows
        /// with the length of the linked chain.
        /// </summary>
        private void CollectConnected(StepBase step, RowSet<StepBase> selectSteps, HashSet<StepBase> visited)
        {
            if (selectSteps.A(step) && !visited.Contains(step))
            {
                visited.Add(step);
                foreach (Connector aExit in step.InputPort.FXe)
                {
                    if (aExit.OwnerStep != null)
                    {
                        this.CollectConnected(aExit.OwnerStep, selectSteps, visited);
                    }
                }
                if (step.PrimaryExit.LinkedEntryPoint != null)
                {
                    this.CollectConnected(step.PrimaryExit.LinkedEntryPoint.FXF, selectSteps, visited);
                }
                if (step.AlternateExit?.LinkedEntryPoint != null)
                {
                    this.CollectConnected(step.AlternateExit?.LinkedEntryPoint.FXF, selectSteps, visited);
                }
            }
        }

        /// <summary>
        /// Picks the step where a selected block begins. When exactly one selected step has no
        /// input from another selected step, that step wins. Otherwise, as in a selected loop,
        /// steps reachable from the begin step are numbered in pre-order, and the lowest-numbered
        /// selected step wins if it is strictly lower than the next.
        /// </summary>
        private StepBase FindFirstStep(RowSet<StepBase> selectedSteps)
        {
            // Start with a step that has no inputs coming from other selected steps
            var aStepWithNoInputSelected = selectedSteps.Where(t => t.InputPort.FXe.TrueForAll(e => !selectedSteps.A(e.OwnerStep))).ToArray();
            if (aStepWithNoInputSelected.Count() == 1)
            {
                return aStepWithNoInputSelected.First();
            }
            var AStepWithPlusOneInputs = new Dictionary<StepBase, int>();
            this.Traverse(VisitOrder.Self, s =>
            {
                if (AStepWithPlusOneInputs.Count == 0)
                {
                    AStepWithPlusOneInputs.Add(s, 0);
                } else
                {
                    StepBase aStepInstance0 = s.InputPort.FXe.Where(e => AStepWithPlusOneInputs.ContainsKey(e.OwnerStep)).First().OwnerStep;
                    // The first visited step gets 0 and every later one gets one more than its
                    // first already-numbered input owner. Example: S gets 0, X fed by S gets 1 and
                    // Y fed by X gets 2; with X and Y selected in a loop, X's 1 is below Y's 2, so
                    // X is returned.
                    AStepWithPlusOneInputs.Add(s, AStepWithPlusOneInputs[aStepInstance0] + 1);
                }
            });
            var orderedStepInstances = selectedSteps.OrderBy(s => AStepWithPlusOneInputs[s]).ToArray();
            StepBase aStepInstance = orderedStepInstances[0];
            int mostPlusOneInputs = AStepWithPlusOneInputs[aStepInstance];
            // Equal lowest numbers mean no single start, so null is returned and
            // TryGetSelectionExit fails.
            if (AStepWithPlusOneInputs[orderedStepInstances[1]] > mostPlusOneInputs)
            {
                return aStepInstance;
            }
            return null;
        }

        /// <summary>
        /// Returns the owner of the first input connector coming from an unselected step's main
        /// exit, else from an unselected step's alternate exit, or null. Membership is judged
        /// against the selection manager's current selection, not the stepInstances argument.
        /// </summary>
        private StepBase FindNextOutside(RowSet<StepBase> stepInstances, StepBase step)
        {
            return step.InputPort.FXe.FirstOrDefault(this.IsUnselectedMainExit)?.OwnerStep ??
            step.InputPort.FXe.FirstOrDefault(this.IsUnselectedAlternateExit)?.OwnerStep;
        }

        /// <summary>
        /// Walks steps reachable from the begin step's primary exit, visiting each at most once.
        /// The begin step itself is never passed to the action, and nothing runs when the begin
        /// step is not linked.
        /// </summary>
        public void Traverse(VisitOrder order, Action<StepBase> action)
        {
            HashSet<StepBase> stepInstances = new HashSet<StepBase>();
            StepBase startStepInstance = this.process.BeginStep().PrimaryExit?.LinkedEntryPoint?.FXF;

            if (startStepInstance != null)
            {
                Visit(startStepInstance, order, action, ref stepInstances);
            }
        }

        /// <summary>
        /// Recursive walk that follows the alternate exit before the primary exit; SecondAlternate
        /// exits are not followed. Example for S with alternate A and primary P: Self gives S, A,
        /// P; After gives A, S, P; Before gives A, P, S.
        /// </summary>
        private static void Visit(StepBase step, VisitOrder order, Action<StepBase> action, ref HashSet<StepBase> stepInstances)
        {
            // The visited check comes before the action, so cycles end and each step gets the
            // action once.
            if (stepInstances.Contains(step))
            {
                return;
            }
            stepInstances.Add(step);
            if (order == VisitOrder.Self)
            {
                action(step);
            }
            StepBase aNextDecoratorStepInstance = step.AlternateExit?.LinkedEntryPoint?.FXF;
            if (aNextDecoratorStepInstance != null)
            {
                Visit(aNextDecoratorStepInstance, order, action, ref stepInstances);
            }
            if (order == VisitOrder.After)
            {
                action(step);
            }
            aNextDecoratorStepInstance = step.PrimaryExit?.LinkedEntryPoint?.FXF;
            if (aNextDecoratorStepInstance != null)
            {
                Visit(aNextDecoratorStepInstance, order, action, ref stepInstances);
            }
            if (order == VisitOrder.Before)
            {
                action(step);
            }
        }

        /// <summary>
        /// Same row-major scan as FindCoord but returns the cell. It reads GetLayout() without a
        /// null check, relying on Build setting a layout on every cell it places.
        /// </summary>
        private GridCell FindCell(StepBase step)
        {
            if (this.cells != null)
            {
                for (int row = 0; row < this.cells.GetLength(0); row++)
                {
                    for (int column = 0; column < this.cells.GetLength(1); column++)
                    {
                        GridCell aProcessDiagramModels = this.cells[row, column];
                        if (aProcessDiagramModels != null && aProcessDiagramModels.GetLayout().GetNode().GetModel() == step)
                        {
                            return aProcessDiagramModels;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the given exit of the selected step's cell when the probe's EIn equals the
        /// clicked coordinate and the clicked cell's node has more than one exit. The exit count is
        /// taken from the clicked cell, not from cell.
        /// </summary>
        private bool TrySelectExit(int row, int column, GridCell cell, GridCell.ExitState probe, StepExitType exitType)
        {
            if (probe.EIn == new GridCoord(row, column) && this.cells[row, column].GetLayout().GetNode().GetExits().Count > 1)
            {
                this.selectionManager.SelectItem(this.process, cell.GetLayout().GetNode().GetModel(), exitType, this.IsBusy(), false, false, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a click into a selection and returns true when something was selected. The first
        /// test groups as (role 0 and primaryView non-zero) or secondaryView non-zero. With a
        /// single selected step and a CxY view, clicking the spot recorded for one of that step's
        /// exits selects the exit, trying branch exits before the main exit. Otherwise an Option3
        /// cell selects its first link's source and exit type, and any other cell selects its own
        /// model with extend and toggle.
        /// </summary>
        public bool Route(int row, int column, ViewKind primaryView, ViewKind secondaryView, bool extend, bool toggle)
        {
            if (this.IsInBounds(row, column) && this.cells[row, column] != null)
            {
                if (this.cells[row, column].GetRole() == 0 && primaryView != 0 || secondaryView != 0)
                {
                    if (this.selectionManager.GetSingleSelectedStep() != null)
                    {
                        if (this.cells[row, column].GetRole() == 0 && primaryView == ViewKind.CxY || secondaryView == ViewKind.CxY)
                        {
                            GridCell aProcessDiagramModels = this.FindCell(this.selectionManager.GetSingleSelectedStep());
                            if (aProcessDiagramModels != null)
                            {
                                if (aProcessDiagramModels is BranchCell)
                                {
                                    if (this.TrySelectExit(row, column, aProcessDiagramModels, ((BranchCell)aProcessDiagramModels).D(), Dorvetec.Containers.StepExitType.Alternate))
                                    {
                                        return true;
                                    }
                                    if (this.TrySelectExit(row, column, aProcessDiagramModels, ((BranchCell)aProcessDiagramModels).d(), Dorvetec.Containers.StepExitType.SecondAlternate))
                                    {
                                        return true;
                                    }
                                }
                                if (this.TrySelectExit(row, column, aProcessDiagramModels, aProcessDiagramModels.GetMainExit(), Dorvetec.Containers.StepExitType.Main))
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    RouteState aProcessStepOutput = this.cells[row, column].GetLayout().GetNode();
                    if (aProcessStepOutput.GetRole() == ConstructionMode.Option3)
                    {
                        this.selectionManager.SelectItem(this.process, aProcessStepOutput.GetExits()[0].GetSource().GetModel(), aProcessStepOutput.GetExits()[0].GetExitType(), this.IsBusy(), false, false, false);
                        return true;
                    }
                    this.selectionManager.SelectItem(this.process, aProcessStepOutput.GetModel(), Dorvetec.Containers.StepExitType.None, this.IsBusy(), false, extend, toggle);
                    return true;
                }
            }
            // Clicks outside the grid, on empty cells or failing the view test clear the
            // selection, still passing extend and toggle, and return false.
            this.selectionManager.SelectItem(this.process, (StepBase) null, StepExitType.None, this.IsBusy(), false, extend, toggle);
            return false;
        }

        /// <summary>
        /// Only role 0 cells yield a step; other cells and positions outside the grid give null.
        /// </summary>
        public StepBase GetStepAt(int row, int column)
        {
            if (this.IsInBounds(row, column) && this.cells[row, column] != null && this.cells[row, column].GetRole() == 0)
            {
                return this.cells[row, column].GetLayout().GetNode().GetModel();
            }
            return null;
        }

        /// <summary>
        /// Null is never routable; otherwise the answer is whether the selection manager has the
        /// step selected.
        /// </summary>
        public bool IsRoutable(StepBase step)
        {
            if (step == null)
            {
                return false;
            }
            return this.selectionManager.IsStepSelected(step);
        }

        public IRowLayout Cursor()
        {
            return this.cursor;
        }

        public void Cursor(IRowLayout layout)
        {
            this.cursor = layout;
        }

        /// <summary>
        /// Opening the scope replaces updateScope. Until it is disposed, NotifyChanged only marks
        /// it pending, and disposal sends one notice if any were asked for, so wrap it in a using
        /// block to avoid losing that notice.
        /// </summary>
        public IDisposable BeginUpdate()
        {
            return new UpdateScope(this);
        }

        /// <summary>
        /// Either defers into the open update scope or calls the refreshRequired handlers; with
        /// neither present, the call does nothing.
        /// </summary>
        public void NotifyChanged()
        {
            if (this.updateScope != null)
            {
                this.updateScope.Commit();
                return;
            }
            if (this.refreshRequired != null)
            {
                this.refreshRequired(this);
            }
        }

        /// <summary>
        /// Combines the handler into refreshRequired without a lock. The new delegate is stored
        /// only if the field still holds the value read at the start of the pass; otherwise the
        /// pass repeats with the newer value. The other add and remove methods below use the same
        /// loop.
        /// </summary>
        public void AddInvalidated(Action<ConnectorGrid> handler)
        {
            Action<ConnectorGrid> action = this.refreshRequired;
            Action<ConnectorGrid> value;
            do
            {
                value = action;
                Action<ConnectorGrid> combined = (Action<ConnectorGrid>)Delegate.Combine(this.refreshRequired, handler);
                action = Interlocked.CompareExchange(ref this.refreshRequired, combined, value);
            } while ((object)action != value);
        }

        public void RemoveInvalidated(Action<ConnectorGrid> handler)
        {
            Action<ConnectorGrid> action = this.refreshRequired;
            Action<ConnectorGrid> value;
            do
            {
                value = action;
                Action<ConnectorGrid> combined = (Action<ConnectorGrid>)Delegate.Remove(this.refreshRequired, handler);
                action = Interlocked.CompareExchange(ref this.refreshRequired, combined, value);
            } while ((object)action != value);
        }

        /// <summary>
        /// Calls the invalidated handlers with no rebuild or change notice; the run-time frame and
        /// state hooks use it.
        /// </summary>
        public void RaiseInvalidated()
        {
            if (this.invalidated != null)
            {
                this.invalidated();
            }
        }

        /// <summary>
        /// This overload takes a plain Action and adds to invalidated, which RaiseInvalidated
        /// calls, not to the refreshRequired list used by NotifyChanged.
        /// </summary>
        public void AddInvalidated(Action handler)
        {
            Action area = this.invalidated;
            Action value;
            do
            {
                value = area;
                Action localeventHandler = (Action)Delegate.Combine(this.invalidated, handler);
                area = Interlocked.CompareExchange(ref this.invalidated, localeventHandler, value);
            } while ((object)area != value);
        }

        public void RemoveInvalidated(Action handler)
        {
            Action area = this.invalidated;
            Action value;
            do
            {
                value = area;
                Action localeventHandler = (Action)Delegate.Remove(this.invalidated, handler);
                area = Interlocked.CompareExchange(ref this.invalidated, localeventHandler, value);
            } while ((object)area != value);
        }

        public void AddImageRequested(EventHandler<ImageEventArgs> handler)
        {
            EventHandler<ImageEventArgs> eventHandler = this.imageRequested;
            EventHandler<ImageEventArgs> value;
            do
            {
                value = eventHandler;
                EventHandler<ImageEventArgs> eventHandler2 = (EventHandler<ImageEventArgs>)Delegate.Combine(this.imageRequested, handler);
                eventHandler = Interlocked.CompareExchange(ref this.imageRequested, eventHandler2, value);
            } while ((object)eventHandler != value);
        }

        public void RemoveImageRequested(EventHandler<ImageEventArgs> handler)
        {
            EventHandler<ImageEventArgs> eventHandler = this.imageRequested;
            EventHandler<ImageEventArgs> value;
            do
            {
                value = eventHandler;
                EventHandler<ImageEventArgs> eventHandler2 = (EventHandler<ImageEventArgs>)Delegate.Remove(this.imageRequested, handler);
                eventHandler = Interlocked.CompareExchange(ref this.imageRequested, eventHandler2, value);
            } while ((object)eventHandler != value);
        }

        /// <summary>
        /// Raises imageRequested with fresh arguments and returns whatever image the handlers
        /// stored. With no handler, or none that sets one, the result is null; if several set it,
        /// the last one called wins.
        /// </summary>
        public Image RequestImage()
        {
            ImageEventArgs args = new ImageEventArgs();
            if (this.imageRequested != null)
            {
                this.imageRequested(this, args);
            }
            return args.Image();
        }


        /// <summary>
        /// Rebuilds from the model and notifies, which also discards a StartRoute preview grid but
        /// leaves showingPreview unchanged.
        /// </summary>
        private void OnProcessChanged(ProcessElement changed)
        {
            this.Build(this.CreateRootState(), true);
        }

        /// <summary>
        /// The cancel arguments are not touched, so this handler never cancels a run start.
        /// </summary>
        private void OnRefreshing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.NotifyChanged();
        }

        private void OnRefreshNeeded(object sender, EventArgs e)
        {
            this.NotifyChanged();
        }

        /// <summary>
        /// Frame updates repaint through invalidated only; the grid is not rebuilt.
        /// </summary>
        private void OnRepaintNeeded(object sender, EventArgs e)
        {
            this.RaiseInvalidated();
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            this.RaiseInvalidated();
        }

        /// <summary>
        /// True when the connector's owner step is unselected and the connector is that step's Main
        /// exit; a null owner makes the exit-type comparison false.
        /// </summary>
        private bool IsUnselectedMainExit(Connector link)
        {
            return !this.selectionManager.GetSelectedSteps().Contains(link.OwnerStep) && link.OwnerStep?.GetExitType(link) == StepExitType.Main;
        }

        private bool IsUnselectedAlternateExit(Connector link)
        {
            return !this.selectionManager.GetSelectedSteps().Contains(link.OwnerStep) && link.OwnerStep?.GetExitType(link) == StepExitType.Alternate;
        }

        /// <summary>
        /// Preview rebuilds and notifies without touching the model; Commit leaves the grid to the
        /// caller and reports through Outcome or the returned step.
        /// </summary>
        public enum RouteMode
        {
            Preview,
            Commit
        }

        /// <summary>
        /// The names only fix where Visit calls the action: Before in fact runs after both
        /// branches, and After runs between them.
        /// </summary>
        public enum VisitOrder
        {
            Self,
            After,
            Before
        }

        /// <summary>
        /// Carries a commit's result back to the caller. Which fields are set depends on the path
        /// taken, and unset fields stay null, Unrouted, or the default exit value.
        /// </summary>
        public class Outcome
        {
            private StepBase target;

            private SelectionManager.StepPasteResult stub;

            private ProcessElement owner;

            private StepBase source;

            private StepBase destination;

            private RouteKind kind;

            private StepExitType exit;

            public StepBase Target()
            {
                return this.target;
            }

            public void Target(StepBase value)
            {
                this.target = value;
            }

            public SelectionManager.StepPasteResult Stub()
            {
                return this.stub;
            }

            public void Stub(SelectionManager.StepPasteResult value)
            {
                this.stub = value;
            }

            public ProcessElement Owner()
            {
                return this.owner;
            }

            public void Owner(ProcessElement value)
            {
                this.owner = value;
            }

            public StepBase Source()
            {
                return this.source;
            }

            public void Source(StepBase value)
            {
                this.source = value;
            }

            public StepBase Destination()
            {
                return this.destination;
            }

            public void Destination(StepBase value)
            {
                this.destination = value;
            }

            public RouteKind Kind()
            {
                return this.kind;
            }

            public void Kind(RouteKind value)
            {
                this.kind = value;
            }

            public StepExitType Exit()
            {
                return this.exit;
            }

            public void Exit(StepExitType value)
            {
                this.exit = value;
            }

            /// <summary>
            /// Segment checks that the target's input connectors include the source's exit of the
            /// recorded type, and Unrouted that the target's primary exit links to the
            /// destination's input port. Other exit types give false. Target and the matching
            /// Source or Destination must be set, or the member access throws
            /// NullReferenceException.
            /// </summary>
            public bool IsConnected()
            {
                RouteKind routeKind = this.Kind();
                switch (routeKind)
                {
                    case RouteKind.Segment:
                        switch (this.Exit())
                        {
                            case Dorvetec.Containers.StepExitType.Main:
                                return this.Target().InputPort.FXe.Contains(this.Source().PrimaryExit);
                            case Dorvetec.Containers.StepExitType.Alternate:
                                return this.Target().InputPort.FXe.Contains(this.Source().AlternateExit);
                            case Dorvetec.Containers.StepExitType.SecondAlternate:
                                return this.Target().InputPort.FXe.Contains(this.Source().SecondAlternateExit);
                        }
                        break;
                    case RouteKind.Unrouted:
                        return this.Target().PrimaryExit.LinkedEntryPoint == this.Destination().InputPort;
                }
                return false;
            }
        }

        /// <summary>
        /// Pairs a process with the step that ReleaseSelection took off the selection; the default
        /// value has both parts null.
        /// </summary>
        public struct ContainerSelection
        {
            private readonly ProcessElement owner;

            private readonly StepBase selected;

            public ContainerSelection(ProcessElement owner, StepBase selected)
            {
                this.owner = owner;
                this.selected = selected;
            }

            public readonly ProcessElement Owner()
            {
                return this.owner;
            }

            public readonly StepBase Selected()
            {
                return this.selected;
            }
        }

        /// <summary>
        /// Deferral helper for BeginUpdate: construction installs it on the grid, and Commit marks
        /// that a notice is owed.
        /// </summary>
        private class UpdateScope : IDisposable
        {
            private readonly ConnectorGrid grid;

            private bool pending;

            public UpdateScope(ConnectorGrid grid)
            {
                this.grid = grid;
                this.grid.updateScope = this;
            }

            public void Commit()
            {
                this.pending = true;
            }

            public void Dispose()
            {
                // Uninstalling before calling NotifyChanged makes that call reach the handlers
                // instead of being deferred into this scope again.
                this.grid.updateScope = null;
                if (this.pending)
                {
                    this.grid.NotifyChanged();
                }
            }
        }

        /// <summary>
        /// Handlers put the image here, and RequestImage reads it after all handlers have run.
        /// </summary>
        public class ImageEventArgs : EventArgs
        {
            private Image image;

            public Image Image()
            {
                return this.image;
            }

            public void Image(Image value)
            {
                this.image = value;
            }
        }

        /// <summary>
        /// Segment outcomes describe an exit of a source step, and Unrouted outcomes name a
        /// destination step.
        /// </summary>
        public enum RouteKind
        {
            Unrouted,
            Segment
        }
    }
}
