#pragma warning disable 0168
#pragma warning disable 1573
#pragma warning disable 1591
namespace App.Model2
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using App.Elements;
    using App.Tables;
    using App.Tokens;
    using AgentModel;
    using Engine;
    using StepDefinitions;
    using Dorvetec.Containers;
    using Csv;

    /// <summary>
    /// A graph node for a step or for a bare endpoint. exitMain, exitAlternate and
    /// exitSecondAlternate are outgoing links, while exits holds the incoming links whose target is
    /// this node. Begin steps get role Option1, end steps Option2, and model-less endpoints
    /// Option3.
    /// </summary>
    internal class FlowNode
    {
        private ConstructionMode role;
        private readonly string name;
        private readonly bool isStepDefinition;
        public readonly bool isConfigurable;
        private readonly StepBase model;
        private FlowLink exitMain;
        private FlowLink exitAlternate;
        private FlowLink exitSecondAlternate;
        public readonly bool isSmooth = true;
        private readonly List<FlowLink> exits = new List<FlowLink>();
        private readonly Color color = Color.Empty;

        /// <summary>
        /// Gets a value indicating the role of the node.
        /// </summary>
        public ConstructionMode GetRole()
        {
            return this.role;
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        public string GetName()
        {
            // Nodes backed by a model take the model's name. Endpoints made by the parameterless
            // constructor have no name, so this returns null for them.
            if (this.model != null)
            {
                return this.model.dVy.Name;
            }

            return this.name;
        }

        /// <summary>
        /// Gets a value indicating whether the node is for a step instance.
        /// </summary>
        public bool IsBreakpointModel()
        {
            if (this.model != null)
            {
                return this.model is StepInstance;
            }

            return this.isStepDefinition;
        }

        public FlowNode(StepBase obj, Dictionary<StepBase, FlowNode> nodesLookup)
        {
            this.model = obj;
            // The node registers itself before its exits are built. A loop that leads back to this
            // step then reuses this node instead of recursing forever.
            nodesLookup[this.model] = this;
            this.role = ConstructionMode.Option0;
            if (this.model is BeginStepInstance)
            {
                this.role = ConstructionMode.Option1;
            }
            else
            {
                if (this.model is EndStepInstance)
                {
                    this.role = ConstructionMode.Option2;
                }
            }

            // End steps get no outgoing links, even when their model defines exits.
            if (this.role != ConstructionMode.Option2)
            {
                this.AddExit(ref this.exitMain, StepExitType.Main, this.model.PrimaryExit, nodesLookup);
                this.AddExit(ref this.exitAlternate, StepExitType.Alternate, this.model.AlternateExit, nodesLookup);
                this.AddExit(ref this.exitSecondAlternate, StepExitType.SecondAlternate, this.model.SecondAlternateExit, nodesLookup);
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FlowNode"/>
        /// </summary>
        private FlowNode(Step2 proc, Color color)
        {
            this.isSmooth = true;
            this.exits = new List<FlowLink>();
            this.color = Color.Empty;
            this.name = proc.Name;
            this.isStepDefinition = proc is StepDefinition;
            var step = proc as MultipleDefinition;
            if (step != null)
            {
                this.isConfigurable = true;
                this.isSmooth = step.AllowMultiple;
            }

            // Only steps whose GetIndex() is above 2 get an alternate link, which leads to a fresh
            // Option3 endpoint. This constructor creates no main exit.
            if (proc.GetIndex() > 2)
            {
                this.exitAlternate = new FlowLink(this, new FlowNode() { role = ConstructionMode.Option3 }, StepExitType.Alternate, null);
            }

            this.color = color;
        }

        /// <summary>
        /// Creates a node for a process or a step.
        /// </summary>
        public static FlowNode Create(Step2 step, Color color)
        {
            return new FlowNode(step, color);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FlowNode"/>
        /// </summary>
        private FlowNode()
        {
            this.role = ConstructionMode.Option0;
        }

        /// <summary>
        /// Creates the link for an exit.
        /// </summary>
        private void AddExit(ref FlowLink pnode, StepExitType exitType, Connector exit, Dictionary<StepBase, FlowNode> nodesLookup)
        {
            if (exit != null)
            {
                // The exit name is kept only when the owning step's index is above 2; otherwise
                // the link has no label.
                var name = ((Step2)exit.OwnerStep.dVy).GetIndex() > 2 ? exit.Name : null;
                if (exit.LinkedEntryPoint != null)
                {
                    StepBase dest = (StepBase)exit.LinkedEntryPoint.BW().dvn;
                    // A step reached by several exits shares one node, and each of those links is
                    // added to that node's incoming list.
                    if (nodesLookup.ContainsKey(dest))
                    {
                        pnode = new FlowLink(this, nodesLookup[dest], exitType, name);
                        nodesLookup[dest].exits.Add(pnode);
                    }
                    else
                    {
                        // The new node registers itself and builds its own exits recursively, so
                        // construction walks every reachable step depth-first.
                        FlowNode n = new FlowNode(dest, nodesLookup);

                        pnode = new FlowLink(this, n, exitType, name);
                        n.exits.Add(pnode);
                    }
                }
                else
                {
                    // this is an end point
                    var endpoint = new FlowNode();

                    // Every exit without a destination gets its own endpoint node; endpoints are
                    // never shared.
                    endpoint.role = ConstructionMode.Option3;

                    pnode = new FlowLink(this, endpoint, exitType, name);
                    endpoint.exits.Add(pnode);
                }
            }
        }

        /// <summary>
        /// Gets the name of the corresponding system object.
        /// </summary>
        public string GetInstanceName()
        {
            if (this.model != null)
            {
                return this.model.InstanceName;
            }
            else
            {
                return null;
            }
        }

        private FlowNode Find(StepBase obj)
        {
            return this.Find(obj, new List<FlowNode>());
        }

        /// <summary>
        /// Depth-first search along outgoing links in the order main, alternate, second alternate.
        /// The visited list ends loops, and a node already visited yields null.
        /// </summary>
        private FlowNode Find(StepBase obj, List<FlowNode> visited)
        {
            if (!visited.Contains(this))
            {
                visited.Add(this);
                if (obj == this.model)
                {
                    return this;
                }

                FlowNode found = null;
                if ((found = this.FindThrough(this.GetExitMain(), obj, visited)) != null)
                {
                    return found;
                }

                if ((found = this.FindThrough(this.exitAlternate, obj, visited)) != null)
                {
                    return found;
                }

                if ((found = this.FindThrough(this.exitSecondAlternate, obj, visited)) != null)
                {
                    return found;
                }
            }

            return null;
        }

        private FlowNode FindThrough(FlowLink source, StepBase obj, List<FlowNode> visited)
        {
            if (source != null)
            {
                return source.GetTarget().Find(obj, visited);
            }

            return null;
        }

        private static FlowLink FirstIncoming(FlowNode node)
        {
            return (FlowLink)IncomingExitChooser.Choose(node.exits.ConvertAll<IExitInfo>(env => env));
        }

        /// <summary>
        /// Gets a value indicating whether the node is reached from the begin node other than through the given link.
        /// </summary>
        public bool HasCycleThrough(FlowLink n)
        {
            var visited = new HashSet<FlowNode>();
            visited.Add(this);
            var others = new List<FlowLink>(this.GetExits());
            // Removes only the first reference to n; if n is not an incoming link, nothing is
            // removed.
            others.Remove(n);
            if (others.Any(env => env.GetSource().ReachesBegin(visited)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recursive function to determine if a node is reached from the begin node
        /// </summary>
        private bool ReachesBegin(HashSet<FlowNode> visited)
        {
            // short circut for a loop
            if (visited.Contains(this))
            {
                return false;
            }

            // short circut at the begin node
            if (this.GetRole() == ConstructionMode.Option1)
            {
                return true;
            }

            visited.Add(this);
            var others = new List<FlowLink>(this.GetExits());
            if (others.Any(env => env.GetSource().ReachesBegin(visited)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Insert the destination on the source 
        /// </summary>
        public static bool RelinkMain(FlowNode parent, FlowNode newNode, StepBase step, StepExitType exitType)
        {
            var source = parent.Find(step);
            if (source == null)
            {
                return false;
            }

            var exit = FirstIncoming(source);
            exit.SetTarget(newNode);
            source.exits.Remove(exit);
            newNode.exits.Add(exit);
            newNode.exitMain = new FlowLink(newNode, source, StepExitType.Main, null);
            source.exits.Add(newNode.GetExitMain());

            return true;
        }

        /// <summary>
        /// Insert the new node on the given exit of the source
        /// </summary>
        public static bool RelinkExit(FlowNode parent, FlowNode newNode, StepBase step, StepExitType exitType)
        {
            var source = parent.Find(step);
            if (source == null)
            {
                return false;
            }

            FlowLink alternateExit = null;
            switch (exitType)
            {
                case StepExitType.Main:
                    {
                        alternateExit = source.GetExitMain();
                        break;
                    }

                case StepExitType.Alternate:
                    {
                        alternateExit = source.exitAlternate;
                        break;
                    }

                case StepExitType.SecondAlternate:
                    {
                        alternateExit = source.exitSecondAlternate;
                        break;
                    }
            }

            if (alternateExit != null)
            {
                var laterNode = alternateExit.GetTarget();
                // The link must leave the old target's incoming list before it is retargeted,
                // since afterwards it no longer leads back to the old target.
                laterNode.exits.Remove(alternateExit);

                alternateExit.SetTarget(newNode);
                newNode.exitMain = new FlowLink(newNode, laterNode, StepExitType.Main, null);
                newNode.exits.Add(alternateExit);

                laterNode.exits.Add(newNode.GetExitMain());
            }
            return true;
        }

        /// <summary>
        /// Remove a node and heal the hole in the graph
        /// </summary>
        public static FlowNode DetachNode(FlowNode parent, StepBase step)
        {
            var node = parent.Find(step);
            if (node != null)
            {
                var preNode = node.GetExitMain().GetTarget();
                preNode.GetExits().Remove(node.GetExitMain());

                foreach (var headNext in new List<FlowLink>(node.exits))
                {
                    preNode.GetExits().Add(headNext);
                    node.exits.Remove(headNext);

                    headNext.SetTarget(preNode);
                }

                return node;
            }

            return null;
        }

        /// <summary>
        /// Point the given exit of a node at another node or at a new end point.
        /// </summary>
        public static FlowNode ReplaceExitTarget(FlowNode parent, StepBase step, StepExitType exitType, StepBase futureStep)
        {
            var node = parent.Find(step);
            if (node != null)
            {
                FlowLink ne = null;
                switch (exitType)
                {
                    case StepExitType.Main:
                        {
                            ne = node.GetExitMain();
                            break;
                        }

                    case StepExitType.Alternate:
                        {
                            ne = node.exitAlternate;
                            break;
                        }

                    case StepExitType.SecondAlternate:
                        {
                            ne = node.exitSecondAlternate;
                            break;
                        }
                }

                if (ne != null)
                {
                    var preNode = ne.GetTarget();
                    FlowNode futureNode = null;
                    if (futureStep != null)
                    {
                        futureNode = parent.Find(futureStep);
                        if (futureNode == null)
                        {
                            return null;
                        }
                    }

                    preNode.exits.Remove(ne);

                    if (futureStep != null)
                    {
                        ne.SetTarget(futureNode);
                        futureNode.exits.Add(ne);
                    }
                    else
                    {
                        var endpoint = new FlowNode();

                        endpoint.role = ConstructionMode.Option3;

                        ne.SetTarget(endpoint);
                        endpoint.exits.Add(ne);
                    }
                }

                return node;
            }

            return null;
        }

        /// <summary>
        /// Gets the model object represented by this node.
        /// </summary>
        public StepBase GetModel()
        {
            return this.model;
        }

        /// <summary>
        /// Gets the main exit of the node.
        /// </summary>
        public FlowLink GetExitMain()
        {
            return this.exitMain;
        }

        /// <summary>
        /// Gets the alternate exit of the node.
        /// </summary>
        public FlowLink GetExitAlternate()
        {
            return this.exitAlternate;
        }

        /// <summary>
        /// Gets the second alternate exit of the node.
        /// </summary>
        public FlowLink GetExitSecondAlternate()
        {
            return this.exitSecondAlternate;
        }

        /// <summary>
        /// Gets the incoming edges to the node.
        /// </summary>
        public List<FlowLink> GetExits()
        {
            return this.exits;
        }

        /// <summary>
        /// Gets the color associated with the node.
        /// </summary>
        public Color GetColor()
        {
            return this.color;
        }

        public bool CxG => this.isSmooth;

        // The same members under the names the process grid's renderer reads them by.
        public StepBase Step => GetModel();

        public List<FlowLink> Inputs => GetExits();

        public FlowLink MainExit => GetExitMain();

        public FlowLink AlternateExit => GetExitAlternate();

        public static FlowNode A(Step2 step, Color color) => Create(step, color);

        public static bool A(FlowNode parent, FlowNode newNode, StepBase step, StepExitType exitType) => RelinkMain(parent, newNode, step, exitType);

        public static bool a(FlowNode parent, FlowNode newNode, StepBase step, StepExitType exitType) => RelinkExit(parent, newNode, step, exitType);

        public static FlowNode A(FlowNode parent, StepBase step) => DetachNode(parent, step);

        public static FlowNode A(FlowNode parent, StepBase step, StepExitType exitType, StepBase futureStep) => ReplaceExitTarget(parent, step, exitType, futureStep);

        /// <summary>
        /// Represents an edge between two nodes
        /// </summary>
        public class FlowLink : IExitInfo
        {
            private FlowNode target;
            private readonly FlowNode source;
            private readonly StepExitType exitType;
            private readonly string exitLabel;

            public FlowLink(FlowNode parent, FlowNode dest, StepExitType mode, string name)
            {
                this.source = parent;
                this.SetTarget(dest);
                this.exitType = mode;
                this.exitLabel = name;
            }

            /// <summary>
            /// Gets the node that the edge leads to.
            /// </summary>
            public FlowNode GetTarget()
            {
                return this.target;
            }

            /// <summary>
            /// Sets the node that the edge leads to.
            /// </summary>
            public void SetTarget(FlowNode value)
            {
                this.target = value;
            }

            /// <summary>
            /// Gets the node that the edge leaves.
            /// </summary>
            public FlowNode GetSource()
            {
                return this.source;
            }

            /// <summary>
            /// Gets the type of the exit that the edge represents
            /// </summary>
            public StepExitType GetExitType()
            {
                return this.exitType;
            }

            public FlowNode From => GetSource();

            public FlowNode Element => GetTarget();

            /// <summary>
            /// Gets the name of the exit.
            /// </summary>
            public string GetExitLabel()
            {
                return this.exitLabel;
            }

            /// <summary>
            /// Gets a value indicating whether the edge is an alternate exit.
            /// </summary>
            public bool IsAlternateExit
            {
                get { return this.GetExitType() == StepExitType.Alternate || this.GetExitType() == StepExitType.SecondAlternate; }
            }

            /// <summary>
            /// Gets a value indicating whether the edge has a source node.
            /// </summary>
            public bool HasSource
            {
                get
                {
                    return this.GetSource() != null;
                }
            }

            /// <summary>
            /// Gets the number of edges incoming to the source node.
            /// </summary>
            public int SourceIncomingCount
            {
                // Counts the links coming into the source node, not links leaving it.
                get { return this.GetSource().GetExits().Count; }
            }

            /// <summary>
            /// Gets a value indicating whether the source node is the beginning of a process.
            /// </summary>
            public bool SourceIsBegin
            {
                get
                {
                    return this.GetSource().GetRole() == ConstructionMode.Option1;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the edge connects the source to itself.
            /// </summary>
            public bool LoopsToSource
            {
                get { return this.GetSource() == this.GetTarget(); }
            }

            public IList<IExitInfo> ExitsIntoSource
            {
                // Builds a new list on each call, so changes to it never reach the source node.
                get { return this.GetSource().GetExits().ConvertAll<IExitInfo>(env => env); }
            }

            public object ActualObject
            {
                get { return this; }
            }
        }

        public enum LinkDirection
        {
            Forward = 0,
            Backward = 1,
        }
    }
}
