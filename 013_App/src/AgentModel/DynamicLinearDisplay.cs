/*
 * Draws one run space through the shared symbol graphics and hangs an attached display for each
 * container of its model object under a private child group. The constructor builds that child
 * group before any child is added, then tags the main group with the run space. Each
 * UpdateGraphics call first lets the base class place and scale the symbol, then cancels that
 * scale on the child group. It resyncs the children when the model object's container version
 * moves, updates every child, and creates, refreshes or drops a dynamic label. When segmented
 * drawing applies, the layout path comes from the entity's own segment or edge locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentPopulations;
using App.Containers;
using App.Drawing;
using App.Expressions;
using App.Facility;
using App.ModelHelper;
using Displays;
using Engine;

namespace AgentModel
{
    internal class DynamicLinearDisplay : SymbolGraphics
    {
        /// <summary>
        /// The child group must exist before CreateAdditionalGraphics runs, because AddChild puts
        /// each child's top-level elements into it.
        /// </summary>
        public DynamicLinearDisplay(ChartSettings symbolGroup, IModelScene scene, ChangeKind change, ObjectRunSpace runSpace, bool allowSegmented) : base(symbolGroup, scene, change, DisplayRole.Primary, AldaLix.Vector3.ZERO, false)
        {
            this.runSpace = runSpace;
            this.allowSegmented = allowSegmented;

            childGroup = scene.CreateGroup();
            Group.Add(childGroup);
            CreateAdditionalGraphics(scene, change);
            Group.Object = new RunSpaceTarget(runSpace);
        }
        private readonly ObjectRunSpace runSpace;
        /// <summary>
        /// Segmented layout needs both this flag and a segmented draw type on the model object;
        /// either one alone keeps the base layout.
        /// </summary>
        private readonly bool allowSegmented;
        private IDisplayTransform childGroup;
        /// <summary>
        /// Maps each attached container to the display built for it, so a version change can be
        /// diffed against the container list and a removed container's graphics destroyed.
        /// </summary>
        private readonly Dictionary<IDisplayContainer, IDisplayInstance> children = new Dictionary<IDisplayContainer, IDisplayInstance>();
        private ITextBounds dynamicLabel;
        /// <summary>
        /// Starts at -1, so the first UpdateGraphics resyncs the children unless the model reports
        /// that same version.
        /// </summary>
        private int containersVersion = -1;

        protected override bool UseLabel => false;

        protected override bool UseIndicator => false;

        protected override bool DoStaticLocationUpdates => false;

        protected override bool UseFlowMaterialEllipse => false;

        /// <summary>
        /// Negates the model object's placement origin, so children drawn under this display have
        /// that origin taken back out: an origin at (3, 0, 2) gives an offset of (-3, 0, -2).
        /// </summary>
        private AldaLix.Vector3 GetChildOffset()
        {
            return -GeometryConverter.FromEqVector(ModelObject.GetPlacement().Origin);
        }

        /// <summary>
        /// Builds the attached display at the current child offset, records it, and puts its
        /// top-level elements under the child group rather than the main group.
        /// </summary>
        private void AddChild(IDisplayContainer container, IModelScene scene, ChangeKind change)
        {
            IDisplayInstance child = container.CreateDisplayInstance(scene, change, DisplayRole.Attached, GetChildOffset());
            children[container] = child;
            foreach (IDrawingElement element in child.TopLevelDisplays)
                childGroup.Add(element);
        }

        private void RemoveChild(IDisplayContainer container)
        {
            IDisplayInstance child = null;
            // A container that was never added, or was already removed, is ignored.
            if (children.TryGetValue(container, out child))
            {
                child.DestroyGraphics(childGroup);
                children.Remove(container);
            }
        }

        /// <summary>
        /// Ignores the candidate: lookups and children always use the run space given at
        /// construction.
        /// </summary>
        protected override ObjectRunSpace GetRunSpace(ObjectRunSpace candidate)
        {
            return runSpace;
        }

        protected override ObjectRunSpace GetParentRunSpace(ObjectRunSpace candidate)
        {
            // A null candidate yields null instead of throwing.
            if (candidate != null)
                return candidate.CurrentParentObjectRunSpace;
            return null;
        }

        protected override IStaticSymbol GetInitialStaticSymbol(ChangeKind change)
        {
            // Only a lookup that finds a target element overrides the base choice; otherwise, or
            // with no run space, the base class picks the symbol.
            if (runSpace != null)
            {
                SymbolLookupResult lookup = ModelObject.FindSymbol(runSpace, GetParentRunSpace(runSpace), -1);
                if (lookup.TargetElement != null)
                    return lookup.TargetElement;
            }
            return base.GetInitialStaticSymbol(change);
        }

        protected override void CreateAdditionalGraphics(IModelScene scene, ChangeKind change)
        {
            // With no container list, no children are made here, but the base still adds its own
            // graphics.
            if (ModelObject.AttachedContainers != null)
            {
                foreach (IDisplayContainer container in ModelObject.AttachedContainers)
                    AddChild(container, scene, change);
            }
            base.CreateAdditionalGraphics(scene, change);
        }

        public bool GetLabel()
        {
            return ModelObject.HasDynamicAgents();
        }

        private bool IsSegmented()
        {
            return ModelObject.GetDrawType() == EvlaRex.EntityDrawType.Segmented && allowSegmented;
        }

        protected override bool PutStaticSymbolInGroup => !IsSegmented();

        protected override List<AldaLix.Vector3> LayoutVertices
        {
            get
            {
                if (!IsSegmented())
                    return base.LayoutVertices;
                // Segment locations come first from a traveling entity; if it supplies none and
                // the run space is an agent, the path falls back to the agent's back and front
                // edges.
                List<Location2> locations = new List<Location2>(10);
                if (runSpace is TravelingEntity travelingEntity)
                {
                    travelingEntity.AddSegmentLocations(locations);
                }
                Agent2 agent = runSpace as Agent2;
                if (locations.Count == 0 && agent != null)
                {
                    locations.Add(agent.BackEdgeLocation);
                    locations.Add(agent.FrontEdgeLocation);
                }
                // Two identical points would give a zero-length path, so the first is moved back
                // against the front edge direction by the maximum size: with both at (5, 0),
                // direction (1, 0) and size 2, it becomes (3, 0).
                if (locations.Count == 2 && locations[0] == locations[1])
                {
                    locations[0] = locations[0] + -agent.FrontEdgeDirection * runSpace.GetMaximumSize();
                }
                // Reversing makes the vertices run from the last collected location to the first;
                // in the case above they come out as (5, 0) then (3, 0).
                locations.Reverse();
                List<AldaLix.Vector3> vertices = new List<AldaLix.Vector3>(locations.Count);
                foreach (Location2 location in locations)
                    vertices.Add(location.ToVector3());
                return vertices;
            }
        }

        protected override IPositionedObject LinearSourceObject
        {
            get
            {
                return new RunSpaceTarget(runSpace);
            }
        }

        public override void UpdateGraphics(DisplayGroupKind kind, IModelScene scene, ChangeKind change, AldaLix.Vector3 scale, IDisplayTransform parentGroup, ObjectRunSpace parentRunSpace, PlacementContext context)
        {
            base.UpdateGraphics(kind, scene, change, scale, parentGroup, parentRunSpace, context);
            if (childGroup != null)
            {
                // Dividing the unit scale by this display's current scale cancels it for the
                // children: a current scale of 2 gives the child group 0.5.
                childGroup.SetScale(AldaLix.Vector3.UNIT_SCALE / CurrentScale);
            }
            if (ModelObject != null)
            {
                // Containers are diffed only when the version has moved since the last sync, so
                // calls with an unchanged version skip the set comparisons.
                if (containersVersion != ModelObject.GetContainersVersion())
                {
                    IEnumerable<IDisplayContainer> added = null;
                    if (ModelObject.AttachedContainers != null)
                        added = ModelObject.AttachedContainers.Except(children.Keys);
                    IEnumerable<IDisplayContainer> removed = null;
                    if (ModelObject.AttachedContainers != null)
                        removed = children.Keys.Except(ModelObject.AttachedContainers);
                    else
                        removed = children.Keys;

                    if (added != null)
                    {
                        // Except is lazy and reads children.Keys, so each result is copied with
                        // ToArray before AddChild or RemoveChild changes the dictionary underneath
                        // it.
                        foreach (IDisplayContainer container in added.ToArray())
                            AddChild(container, scene, change);
                    }
                    if (removed != null)
                    {
                        foreach (IDisplayContainer container in removed.ToArray())
                            RemoveChild(container);
                    }
                    containersVersion = ModelObject.GetContainersVersion();
                }
                foreach (IDisplayInstance child in children.Values)
                {
                    // The offset is recomputed on every call so children follow a moved placement
                    // origin. Each child is parented to the child group and gets this display's
                    // run space, whatever parent run space was passed in.
                    child.Offset = GetChildOffset();
                    child.UpdateGraphics(kind, scene, change, scale, childGroup, GetRunSpace(parentRunSpace), context);
                }
                string labelText = ModelObject.GetDynamicLabel(runSpace, GetParentRunSpace(runSpace));
                // The label is created on the first non-blank text and destroyed once the text
                // turns empty or whitespace.
                if (!string.IsNullOrWhiteSpace(labelText))
                {
                    if (dynamicLabel == null)
                    {
                        dynamicLabel = scene.CreateDynamicLabel();
                        Group.Add(dynamicLabel);
                    }
                    dynamicLabel.SetParameters(labelText);
                }
                else if (dynamicLabel != null)
                {
                    Group.DestroyChild(dynamicLabel);
                    dynamicLabel = null;
                }
            }
        }

        public override void DestroyGraphics(IDisplayTransform parentGroup)
        {
            // Children are destroyed from the child group before that group itself is removed, and
            // the base cleanup runs last.
            foreach (KeyValuePair<IDisplayContainer, IDisplayInstance> entry in children)
                entry.Value.DestroyGraphics(childGroup);
            children.Clear();
            if (childGroup != null)
            {
                Group.DestroyChild(childGroup);
                childGroup = null;
            }
            if (dynamicLabel != null)
            {
                Group.DestroyChild(dynamicLabel);
                dynamicLabel = null;
            }
            base.DestroyGraphics(parentGroup);
        }

        public override IEnumerable<IDisplayInstance> ChildGraphics
        {
            get
            {
                // Base child graphics come first, then the attached children in dictionary order.
                return Enumerable.Concat(base.ChildGraphics, children.Values);
            }
        }
    }
}
