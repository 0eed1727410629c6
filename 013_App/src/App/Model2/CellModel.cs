/*
 * Holds the display state of one grid cell: its label and tooltip, the FlowLayoutNode it shows, a
 * construction role and the ExitState of its main exit. HasLayoutSpan, HasActiveExit and
 * IsSelected read through the layout node to its FlowNode's step and ask the ConnectorGrid and its
 * editor about it, so their answers follow the grid's current state. ExitState copies routing
 * numbers out of a FlowLayoutNode.LayoutLink through ApplyLinkInfo and derives a SelectionKind
 * from the flow graph through ComputeStatus. The layout-reading members need SetLayout first:
 * GetLayoutOffset dereferences the layout directly, while HasLayoutSpan and IsSelected treat a
 * missing layout as false.
 */
#pragma warning disable 0168
#pragma warning disable 1573
#pragma warning disable 1591
namespace App.Model2
{
    using App.Tables;
    using Dorvetec.Containers;

    internal class CellModel
    {
        /// <summary>
        /// The owning grid, fixed at construction; every question about links, routability and the
        /// editor's exit type goes through it.
        /// </summary>
        private readonly ConnectorGrid grid;
        private string label;
        private string tooltip;
        private readonly ExitState mainExit;
        private FlowLayoutNode layout;
        private ConstructionMode role;

        public CellModel(ConnectorGrid parent)
        {
            this.grid = parent;
            // The main exit state is created once here and never replaced, so the reference
            // returned by GetMainExit and PrimaryLink stays the same for the cell's whole life.
            this.mainExit = new ExitState(this, StepExitType.Main);
        }

        public string GetLabel()
        {
            return this.label;
        }

        public void SetLabel(string value)
        {
            this.label = value;
        }

        public string GetTooltip()
        {
            return this.tooltip;
        }

        public void SetTooltip(string value)
        {
            this.tooltip = value;
        }

        public int GetLayoutOffset()
        {
            // Counts the grid's links into this cell's step; the layout and its node are
            // dereferenced without checks, so both must be set before this is called.
            return this.grid.CountLinksTo(this.GetLayout().GetNode().GetModel());
        }

        public bool HasLayoutSpan()
        {
            // False when no layout or no node is attached; otherwise the grid decides whether the
            // step is routable. HasActiveExit and ComputeStatus both start from this test.
            return this.GetLayout() != null && this.GetLayout().GetNode() != null && this.grid.IsRoutable(this.GetLayout().GetNode().GetModel());
        }

        public bool HasActiveExit(StepExitType exitType)
        {
            // An exit is active only when the cell is routable and the editor's current exit type
            // matches; with the editor on Alternate, HasActiveExit(Main) is false.
            if (this.HasLayoutSpan() && this.grid.Editor().GetExitType() == exitType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The state of the main exit.
        /// </summary>
        public ExitState GetMainExit()
        {
            return this.mainExit;
        }

        public FlowLayoutNode GetLayout()
        {
            return this.layout;
        }

        public void SetLayout(FlowLayoutNode value)
        {
            this.layout = value;
        }

        public ConstructionMode GetRole()
        {
            return this.role;
        }

        public void SetRole(ConstructionMode value)
        {
            this.role = value;
        }

        public FlowLayoutNode Node => GetLayout();

        /// <summary>
        /// True when the cell's step is among the steps selected in the grid's selection manager.
        /// </summary>
        public bool IsSelected => this.GetLayout()?.GetNode()?.GetModel() is StepBase step && this.grid.Editor() != null && this.grid.Editor().IsStepSelected(step);

        public ConstructionMode Mode => GetRole();

        public ExitState PrimaryLink => GetMainExit();

        public class ExitState
        {
            private readonly CellModel parent;
            private readonly StepExitType exitType;
            /// <summary>
            /// Written only by ApplyLinkInfo: X holds the target node's position and Y its span,
            /// and Target rebuilds a GridCoord from those two values.
            /// </summary>
            public Point2 span;
            /// <summary>
            /// Rank and offset are copies of LayoutLink.depth and newDepth, read back as Lane and
            /// DetourRow.
            /// </summary>
            private int rank;
            private int offset;
            private HandleKind linkType;
            private string label;

            public ExitState(CellModel parent, StepExitType mode)
            {
                this.parent = parent;
                this.exitType = mode;
            }

            /// <summary>
            /// Updates the display state from the provided layout link.
            /// </summary>
            public int ApplyLinkInfo(FlowLayoutNode.LayoutLink pausedDisplayEntry)
            {
                // do we have any mapping
                if (pausedDisplayEntry.target != null)
                {
                    // Only a link with a target is copied. With none, every field keeps its
                    // previous value and 0 is returned, so a caller can add up the returns to
                    // count the applied links.
                    this.span = new Point2(pausedDisplayEntry.target.GetPosition(), pausedDisplayEntry.target.GetSpan());
                    this.SetRank(pausedDisplayEntry.depth);
                    // PlaceLink sets newDepth only for forward non-main links drawn as Option2;
                    // elsewhere it keeps the struct default of 0, so DetourRow reads 0.
                    this.SetOffset(pausedDisplayEntry.newDepth);
                    this.SetLinkType(pausedDisplayEntry.linkType);
                    this.SetLabel(pausedDisplayEntry.label);
                    return 1;
                }

                return 0;
            }

            /// <summary>
            /// The cell the exit leads to: the target's position is its row and its span its
            /// column, as ApplyLinkInfo stored them.
            /// </summary>
            public GridCoord Target => new GridCoord(this.span.X, this.span.Y);

            public GridCoord EIn => Target;

            public HandleKind TargetKind => GetLinkType();

            public int Lane => GetRank();

            public int DetourRow => GetOffset();

            public SelectionKind Selection => ComputeStatus();

            public string Label => GetLabel();

            public int GetRank()
            {
                return this.rank;
            }

            public void SetRank(int value)
            {
                this.rank = value;
            }

            public int GetOffset()
            {
                return this.offset;
            }

            public void SetOffset(int value)
            {
                this.offset = value;
            }

            public HandleKind GetLinkType()
            {
                return this.linkType;
            }

            public void SetLinkType(HandleKind value)
            {
                this.linkType = value;
            }

            public string GetLabel()
            {
                return this.label;
            }

            public void SetLabel(string value)
            {
                this.label = value;
            }

            public SelectionKind ComputeStatus()
            {
                // Option0 without a routable layout or without a linked exit of this type; Option3
                // or Option4 when the target is also reached from the begin node by another
                // incoming link; otherwise Option1 or Option2. In each pair the second is returned
                // when HasActiveExit holds.
                if (this.parent.HasLayoutSpan())
                {
                    FlowNode.FlowLink fanode = null;
                    // There is no default case, so any other exit type leaves fanode null and
                    // falls through to Option0.
                    switch (this.exitType)
                    {
                        case StepExitType.Main:
                            {
                                fanode = this.parent.GetLayout().GetNode().GetExitMain();
                                break;
                            }

                        case StepExitType.Alternate:
                            {
                                fanode = this.parent.GetLayout().GetNode().GetExitAlternate();
                                break;
                            }

                        case StepExitType.SecondAlternate:
                            {
                                fanode = this.parent.GetLayout().GetNode().GetExitSecondAlternate();
                                break;
                            }
                    }

                    if (fanode != null && fanode.GetTarget() != null)
                    {
                        // HasCycleThrough checks whether any incoming link of the target other
                        // than this one has a source that walks back to the begin node.
                        if (fanode.GetTarget().HasCycleThrough(fanode))
                        {
                            if (this.parent.HasActiveExit(this.exitType))
                            {
                                return SelectionKind.Option4;
                            }

                            return SelectionKind.Option3;
                        }

                        if (this.parent.HasActiveExit(this.exitType))
                        {
                            return SelectionKind.Option2;
                        }

                        return SelectionKind.Option1;
                    }
                }

                return SelectionKind.Option0;
            }
        }
    }
}
