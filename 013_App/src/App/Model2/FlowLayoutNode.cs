/*
 * Builds the grid layout of a flow graph. Constructing a FlowLayoutNode for a start FlowNode
 * recursively constructs nodes for each reachable target through the main, alternate and second
 * alternate exits, and records each one in the shared map before following its exits. The
 * ConnectorGrid's Nodes list holds one entry per span value, and its depth field is a running
 * position counter that new branches bump. Exits to targets already in the map are routed by
 * PlaceLink, which reserves a lane in every row the link passes and chooses how the link is drawn.
 * LayoutLink carries that result to CellModel.ExitState.
 */
#pragma warning disable 0168
#pragma warning disable 1573
#pragma warning disable 1591
namespace App.Model2
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using AgentModel;

    internal class FlowLayoutNode
    {
        /// <summary>
        /// The links are public struct fields so that PlaceLink can update them in place through
        /// ref; a copy would lose the routing values.
        /// </summary>
        public LayoutLink mainLink;
        public LayoutLink alternateLink;
        public LayoutLink secondAlternateLink;
        private readonly ConnectorGrid grid;
        private readonly FlowNode flowNode;
        /// <summary>
        /// Number of lanes reserved on this node's row by links passing it or leaving it sideways;
        /// it starts at 0 and only grows.
        /// </summary>
        private int depth;
        private int position;
        private int span;
        private bool isBreakpoint;
        private bool isMarker;
        private bool isLine;
        private Color color;
        private string summary;

        public FlowNode GetNode()
        {
            return this.flowNode;
        }

        public int GetDepth()
        {
            return this.depth;
        }

        public void SetDepth(int value)
        {
            this.depth = value;
        }

        public int GetPosition()
        {
            return this.position;
        }

        public void SetPosition(int value)
        {
            this.position = value;
        }

        public int GetSpan()
        {
            return this.span;
        }

        public void SetSpan(int value)
        {
            this.span = value;
        }

        public bool IsBreakpoint()
        {
            return this.isBreakpoint;
        }

        public void SetBreakpoint(bool value)
        {
            this.isBreakpoint = value;
        }

        public bool IsMarker()
        {
            return this.isMarker;
        }

        public void SetMarker(bool value)
        {
            this.isMarker = value;
        }

        public bool IsLine()
        {
            return this.isLine;
        }

        public void SetLine(bool value)
        {
            this.isLine = value;
        }

        public Color GetColor()
        {
            return this.color;
        }

        public void SetColor(Color value)
        {
            this.color = value;
        }

        public string GetSummary2()
        {
            return this.summary;
        }

        public void SetSummary(string value)
        {
            this.summary = value;
        }

        /// <summary>The flow graph element the node places.</summary>
        public FlowNode Element => GetNode();

        public LayoutLink Cxj => this.mainLink;

        public LayoutLink CxK => this.alternateLink;

        public LayoutLink Cxk => this.secondAlternateLink;

        public FlowLayoutNode(ConnectorGrid ownerModel, Dictionary<FlowNode, FlowLayoutNode> map, FlowNode graphNode, int xOffset, int yOffset)
        {
            this.flowNode = graphNode;
            this.grid = ownerModel;
            // The node is registered before any exit is followed, so a cycle back to it finds it
            // in the map and goes to PlaceLink instead of recursing forever.
            map[this.flowNode] = this;
            this.SetPosition(xOffset);
            this.SetSpan(yOffset);
            // Nodes() keeps one entry per span: an unseen span is appended, and otherwise the
            // entry is replaced when this node lies further out. depth is still 0 here, so (0 + 2)
            // / 4 is 0; an entry at position 3 is replaced by xOffset 4 but not by 3.
            if (yOffset >= this.grid.Nodes().Count)
            {
                ownerModel.Nodes().Add(this);
            }
            else
            {
                if (xOffset > this.grid.Nodes()[yOffset].GetPosition() + (this.GetDepth() + 2) / 4)
                {
                    ownerModel.Nodes()[yOffset] = this;
                }
            }

            // A node with a step takes its breakpoint, marker, color and summary from the step; a
            // node without one, such as an end point, takes only the FlowNode's own color.
            if (graphNode.GetModel() is not null)
            {
                this.SetBreakpoint(graphNode.GetModel().Breakpoint != null);
                this.SetMarker(graphNode.GetModel() is StepInstance);

                this.SetColor(graphNode.GetModel().Color);
                this.SetSummary(graphNode.GetModel().GetSummary());
            }
            else
            {
                this.SetColor(graphNode.GetColor());
            }

            this.SetLine(graphNode.isConfigurable);

            // The main exit is handled first, so the main chain claims span + 1, span + 2 and so
            // on at the current position before the alternates bump the counter.
            if (graphNode.GetExitMain() is not null)
            {
                this.mainLink.label = graphNode.GetExitMain().GetExitLabel();
                var n = graphNode.GetExitMain().GetTarget();
                if (map.ContainsKey(n))
                {
                    // PlaceLink fills only the routing fields, so the target is assigned after it
                    // returns.
                    this.PlaceLink(ref this.mainLink, map[n], true);
                    this.mainLink.target = map[n];
                }
                else
                {
                    this.mainLink.linkType = HandleKind.None;
                    // A new main target goes one span down at the current counter value; the main
                    // chain does not increment the counter.
                    this.mainLink.target = new FlowLayoutNode(ownerModel, map, n, ownerModel.depth, yOffset + 1);
                }
            }

            if (graphNode.GetExitAlternate() is not null)
            {
                this.alternateLink.label = graphNode.GetExitAlternate().GetExitLabel();
                var n = graphNode.GetExitAlternate().GetTarget();
                if (map.ContainsKey(n))
                {
                    this.PlaceLink(ref this.alternateLink, map[n], false);
                    this.alternateLink.target = map[n];
                }
                else
                {
                    this.alternateLink.linkType = HandleKind.Option1;
                    // Without a second alternate, the alternate target shares this node's span;
                    // with one, it moves one span down, like the second alternate.
                    int node = yOffset + (graphNode.GetExitSecondAlternate() is not null ? 1 : 0);
                    // The counter is incremented before the call, so each new alternate branch
                    // starts at a position past every one handed out so far.
                    this.alternateLink.target = new FlowLayoutNode(ownerModel, map, n, ++ownerModel.depth, node);
                }
            }

            if (graphNode.GetExitSecondAlternate() is not null)
            {
                this.secondAlternateLink.label = graphNode.GetExitSecondAlternate().GetExitLabel();
                var n = graphNode.GetExitSecondAlternate().GetTarget();
                if (map.ContainsKey(n))
                {
                    this.PlaceLink(ref this.secondAlternateLink, map[n], false);
                    this.secondAlternateLink.target = map[n];
                }
                else
                {
                    this.secondAlternateLink.linkType = HandleKind.Option1;
                    this.secondAlternateLink.target = new FlowLayoutNode(ownerModel, map, n, ++ownerModel.depth, yOffset + 1);
                }
            }
        }

        public void PlaceLink(ref FlowLayoutNode.LayoutLink link, FlowLayoutNode target, bool isMain)
        {
            int targetSpan = target.GetSpan();
            int weight;
            FlowLayoutNode row;
            int first, last;
            bool isBackward = false;
            int maxWeight, currentDepth;
            // A target at or above this span makes a backward link, which passes every row from
            // the target's span through this node's own. A forward link passes only the rows
            // strictly between the two.
            if (targetSpan <= this.GetSpan())
            {
                first = targetSpan;
                last = this.GetSpan();
                isBackward = true;
            }
            else
            {
                first = this.GetSpan() + 1;
                last = targetSpan - 1;
                // The rows are adjacent, so nothing lies between. A target further out, or any
                // main link, is drawn straight as Option1. Otherwise this node takes a new lane
                // and the grid counter rises to at least position + 1.
                if (first > last)
                {
                    if (target.GetPosition() > this.GetPosition())
                    {
                        link.linkType = HandleKind.Option1;
                        return;
                    }

                    if (isMain)
                    {
                        link.linkType = HandleKind.Option1;
                        return;
                    }

                    link.linkType = HandleKind.Option2;
                    currentDepth = this.GetDepth();
                    this.SetDepth(currentDepth + 1);
                    link.depth = this.GetDepth();
                    link.position = this.GetPosition();
                    this.grid.depth = Math.Max(this.grid.depth, link.position + 1);
                    return;
                }
            }

            maxWeight = 0;
            // Each row passed gets one more lane, whatever the link ends up as. The weight 2 *
            // position + 1 + depth favours the outermost row and then the most lanes: rows
            // (position 0, depth 1) and (position 2, depth 1) weigh 2 and 6, so position 2 and
            // depth 1 are recorded. The strict > keeps the first of equal weights.
            for (int i = first; i <= last; i++)
            {
                row = this.grid.Nodes()[i];
                currentDepth = row.GetDepth();
                row.SetDepth(currentDepth + 1);
                weight = row.GetPosition() + 1 + row.GetPosition() + row.GetDepth();
                if (weight > maxWeight)
                {
                    link.position = row.GetPosition();
                    link.depth = row.GetDepth();
                    maxWeight = weight;
                }
            }

            // & and && bind before ||, so a forward main link is always Option1, and so is any
            // link whose recorded position and source position both lie before the target's.
            // Option1 clears depth.
            if (!isBackward & isMain || link.position < target.GetPosition() && this.GetPosition() < target.GetPosition())
            {
                link.linkType = HandleKind.Option1;
                link.depth = 0;
            }
            else
            {
                link.linkType = HandleKind.Option2;
                // Only forward alternate links get newDepth, one past the current counter, which
                // ExitState exposes as DetourRow.
                if (!isBackward && !isMain)
                {
                    link.newDepth = this.grid.depth + 1;
                }
            }

            // A link that keeps a lane bumps the counter, so later branches start beyond it.
            if (link.depth > 0)
            {
                this.grid.depth++;
            }
        }

        private void Traverse(Action<FlowLayoutNode> action, List<FlowLayoutNode> visited)
        {
            // visited makes each node run once even through cycles, in pre-order via main,
            // alternate, then second alternate. List.Contains makes the walk quadratic in the
            // number of nodes.
            if (!visited.Contains(this))
            {
                visited.Add(this);
                action.Invoke(this);
                if (this.mainLink.target != null)
                {
                    this.mainLink.target.Traverse(action, visited);
                }

                if (this.alternateLink.target != null)
                {
                    this.alternateLink.target.Traverse(action, visited);
                }

                if (this.secondAlternateLink.target != null)
                {
                    this.secondAlternateLink.target.Traverse(action, visited);
                }
            }
        }

        public int GetMaxPosition()
        {
            int maxPosition = -1;
            // The result is seeded with -1, and the start node itself is always visited, so its
            // own position counts.
            this.Traverse((env) => { if (env.GetPosition() > maxPosition) maxPosition = env.GetPosition(); }, new List<FlowLayoutNode>());
            return maxPosition;
        }

        public int GetMaxSpan()
        {
            int maxSpan = -1;
            this.Traverse((env) => { if (env.GetSpan() > maxSpan) maxSpan = env.GetSpan(); }, new List<FlowLayoutNode>());
            return maxSpan;
        }

        /// <summary>
        /// Routing result for one exit. The constructor sets target and label; linkType is None for
        /// a newly built main target and Option1 for a new alternate. PlaceLink fills linkType,
        /// depth, position and newDepth for targets already in the map.
        /// </summary>
        public struct LayoutLink
        {
            public HandleKind linkType;
            public int depth;
            public int newDepth;
            public int position;
            public FlowLayoutNode target;
            public string label;
        }
    }
}
