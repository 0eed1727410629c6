/*
 * Owns the one display instance for a run space and rebuilds it when the kind of display needed
 * changes. CreateDisplay picks a flow line when points are set; otherwise it picks a static or
 * dynamic linear display by the symbol group's static flag, or a static formation when there is no
 * symbol group. Reconfigure stores new points, tracks the traveling entity's current link, and
 * either rebuilds or moves the existing elements into a newly given group. It always ends by
 * updating the instance's graphics, and the flow line reads its points back through GetPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using AgentPopulations;
using App.Containers;
using App.Facility;
using App.Gauges;
using App.ModelHelper;
using Displays;
using Engine;
using Csv;

namespace Presentation
{
    internal sealed class DisplayController : IDisposable
    {
        private IDisplayInstance displayInstance;
        private readonly Func<AttachedObjectType, ChartSettings> symbolGroupProvider;
        private readonly ObjectRunSpace runSpace;
        private readonly bool allowSegmented;
        private AttachedObjectType objectType;
        private IDisplayTransform group;
        private LinkRuntime currentLink;
        /// <summary>
        /// Non-null selects a flow-line display; null selects one of the symbol-based kinds.
        /// </summary>
        private Location2[] points;
        private IDisplayTransform topGroup;
        private bool isOverlayed;

        internal Location2[] GetPoints()
        {
            return points;
        }

        public DisplayController(AttachedObjectType objectType, IModelScene scene, ChangeKind change, ObjectRunSpace runSpace, IDisplayTransform initialGroup, Location2[] points, Func<AttachedObjectType, ChartSettings> symbolGroupProvider, bool allowSegmented)
        {
            this.runSpace = runSpace;
            this.symbolGroupProvider = symbolGroupProvider;
            this.objectType = objectType;
            group = initialGroup;
            this.points = points;
            this.allowSegmented = allowSegmented;
            CreateDisplay(scene, change, group);
        }

        public void Reconfigure(IModelScene scene, ChangeKind change, AldaLix.Vector3 scale, Location2[] newPoints, IDisplayTransform newGroup, ObjectRunSpace parentRunSpace, PlacementContext context)
        {
            bool hadPoints = points != null;
            points = newPoints;
            bool linkChanged = false;
            // The link is checked only when points exist before or after; the tail link wins over
            // the head, and a change by reference forces a rebuild.
            if (hadPoints || points != null)
            {
                LinkRuntime previousLink = currentLink;
                currentLink = null;
                if (runSpace is TravelingEntity travelingEntity)
                {
                    currentLink = travelingEntity.GetTailLink() ?? travelingEntity.GetHeadLink();
                }
                linkChanged = (currentLink != previousLink);
            }
            bool rebuild = true;
            // The display is kept only when the group is unchanged or not yet set, the definition
            // is the same object, and points did not newly appear; even then it is rebuilt if
            // points went away.
            if ((group == null || group == newGroup) && ReferenceEquals(objectType, runSpace.Definition) && (hadPoints || newPoints == null))
                rebuild = hadPoints && newPoints == null;
            if (rebuild || linkChanged)
            {
                // The old group is passed on so the old display is destroyed through the group
                // that held it.
                IDisplayTransform oldGroup = group;
                group = newGroup;
                objectType = runSpace.Definition as AttachedObjectType;
                CreateDisplay(scene, change, oldGroup);
            }
            else if (group == null && newGroup != null)
            {
                // A display built without a group is attached to the first group it receives.
                group = newGroup;
                foreach (IDrawingElement element in displayInstance.TopLevelDisplays)
                    group.Add(element);
            }
            displayInstance.UpdateGraphics(DisplayGroupKind.Dynamic, scene, change, scale, newGroup, parentRunSpace, context);
        }

        private void CreateDisplay(IModelScene scene, ChangeKind change, IDisplayTransform oldGroup)
        {
            // Reset so that only a new dynamic display with an overlay symbol group reports an
            // overlay.
            isOverlayed = false;
            if (displayInstance != null)
            {
                displayInstance.DestroyGraphics(oldGroup);
            }
            ChartSettings symbolGroup = symbolGroupProvider(objectType);
            if (points != null)
            {
                displayInstance = new FlowLineDisplay(this, scene, change, runSpace);
            }
            else if (symbolGroup != null)
            {
                if (symbolGroup.IsStatic())
                {
                    displayInstance = new StaticLinearDisplay(symbolGroup, scene, change, runSpace);
                }
                else
                {
                    displayInstance = new DynamicLinearDisplay(symbolGroup, scene, change, runSpace, allowSegmented);
                    isOverlayed = symbolGroup.IsOverlay();
                }
            }
            else
            {
                displayInstance = new StaticFormationDisplay(scene, change, runSpace);
            }
            // Only a first top-level element that is a transform becomes the top group and is
            // marked dynamic; otherwise the top group is null.
            topGroup = displayInstance.TopLevelDisplays.FirstOrDefault() as IDisplayTransform;
            if (topGroup != null)
                topGroup.SetDynamic(true);
            if (group != null)
            {
                foreach (IDrawingElement element in displayInstance.TopLevelDisplays)
                    group.Add(element);
            }
        }

        public IDrawingElement FindDisplayForAgent(Agent2 agent)
        {
            // Searches the child displays recursively, not the display itself, and returns the
            // first agent display found.
            foreach (IDisplayAgentSource source in SequenceHelper.SelectRecursive<IDisplayInstance>(displayInstance.ChildDisplays, child => child.ChildDisplays).OfType<IDisplayAgentSource>())
            {
                IDrawingElement display = source.DisplayForAgent(agent);
                if (display != null)
                    return display;
            }
            return null;
        }

        public void ClearGraphics()
        {
            displayInstance.DestroyGraphics(group);
        }

        public IEnumerable<IDrawingElement> GetTopLevelDisplays()
        {
            return displayInstance.TopLevelDisplays;
        }

        public IDisplayTransform GetTopGroup()
        {
            return topGroup;
        }

        public bool IsOverlayed()
        {
            return isOverlayed;
        }

        public bool HasDynamicAgents()
        {
            // Only a dynamic linear display can report true.
            if (displayInstance is DynamicLinearDisplay linearDisplay && linearDisplay.GetLabel())
                return true;
            return false;
        }

        public void Dispose()
        {
            if (displayInstance != null)
            {
                if (displayInstance is IDisposable disposable)
                    disposable.Dispose();
                displayInstance = null;
            }
        }
    }
}
