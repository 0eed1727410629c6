using System;
using System.Collections.Generic;
using AgentPopulations;
using AldaLix;
using App.Facility;
using App.ModelHelper;

namespace Displays
{
    /// <summary>
    /// The display of a graphic drawn as one scene element (a placed symbol's group, a link's line):
    /// the graphic draws the element again, at the display's offset, on each update.
    /// </summary>
    internal class ElementDisplay : IDisplayInstance
    {
        private IDrawingElement element;
        private readonly Action<Vector3> redraw;

        public ElementDisplay(IDisplayContainer source, IDrawingElement element, Vector3 offset, Action<Vector3> redraw)
        {
            Source = source;
            Offset = offset;
            this.element = element;
            this.redraw = redraw;
            redraw(offset);
        }

        public void UpdateGraphics(DisplayGroupKind groupKind, IModelScene host, ChangeKind context, Vector3 offset, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
        {
            if (element != null)
            {
                redraw(Offset);
            }
        }

        /// <summary>
        /// Destroys through the parent when there is one, so the parent drops its reference too;
        /// repeat calls do nothing.
        /// </summary>
        public void DestroyGraphics(IDisplayTransform transform)
        {
            if (element == null)
            {
                return;
            }
            if (transform != null)
            {
                transform.DestroyChild(element);
            }
            else
            {
                element.Destroy();
            }
            element = null;
        }

        public IEnumerable<IDrawingElement> TopLevelDisplays
        {
            get
            {
                if (element != null)
                {
                    yield return element;
                }
            }
        }

        public Vector3 Offset { get; set; }

        public IEnumerable<IDisplayInstance> ChildDisplays => null;

        public IDisplayContainer Source { get; }

        public IEnumerable<IMaterial> AppliedMaterials => null;
    }
}
