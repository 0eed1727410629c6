/*
 * Holds one node point billboard: its colors for normal, selected and highlighted states, and a
 * world position measured from an optional parent scene node. The geometry and transform members
 * report no geometry, an identity transform and no ray hit, so picking for these points goes
 * through the billboard manager instead. The attached item is what NodeBillboardSet returns or
 * ranks on when it picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldaLix;
using OgreBindingInterfaces;
using App.ChartHosting;
using App.Expressions;
using App.ModelHelper;

namespace App.Elements2
{
    class NodePointDisplayable : DisplayItem, IColorable, IDrawingElement, IHighlightable, SceneDisplay.ISceneObject, IGeometrySource2
    {
        public NodePointDisplayable(NodeBillboardSet owner, Vector3 position) : base(owner, position)
        {
            baseColor = System.Drawing.Color.Empty;
            baseColor = DefaultColor;
            // Selected color doubles each channel, treating 0 as 32 and capping at 255. The
            // default Gray (128,128,128) becomes (255,255,255), and (0,100,200) would become
            // (64,200,255).
            selectedColor = System.Drawing.Color.FromArgb(
                Math.Min(255, (baseColor.R != 0 ? baseColor.R : 32) * 2),
                Math.Min(255, (baseColor.G != 0 ? baseColor.G : 32) * 2),
                Math.Min(255, (baseColor.B != 0 ? baseColor.B : 32) * 2));
        }

        private System.Drawing.Color baseColor;
        protected override System.Drawing.Color DefaultColor { get { return System.Drawing.Color.Gray; } }

        private bool isSelected;

        /// <summary>
        /// Recolors only on a real change, but always forwards the call to the base class.
        /// </summary>
        public override void SetSelected(bool value)
        {
            if (isSelected != value)
            {
                isSelected = value;
                UpdateColor();
            }
            base.SetSelected(value);
        }

        protected override void UpdateColor()
        {
            if (isSelected)
            {
                this.ApplyColor(selectedColor);
            }
            else
            {
                this.ApplyColor(baseColor);
            }
        }

        private System.Drawing.Color selectedColor;
        /// <summary>
        /// An unchanged color returns early, so there is no recolor and no extra RaiseFrame.
        /// Otherwise the selected color is re-derived with the same rule as the constructor, and a
        /// frame is requested so the change shows.
        /// </summary>
        public void SetParameters(System.Drawing.Color c)
        {
            if (c != baseColor)
            {
                baseColor = c;
                selectedColor = System.Drawing.Color.FromArgb(
                    Math.Min(255, (baseColor.R != 0 ? baseColor.R : 32) * 2),
                    Math.Min(255, (baseColor.G != 0 ? baseColor.G : 32) * 2),
                    Math.Min(255, (baseColor.B != 0 ? baseColor.B : 32) * 2));
                UpdateColor();
                GetManager().GetHost().RaiseFrame();
            }
        }

        private bool isHighlighted;
        /// <summary>
        /// Each change in highlight state moves the host's batch depth by exactly one, and the
        /// equality guard stops repeated calls with the same value from unbalancing it.
        /// </summary>
        public void SetHilighted(bool h)
        {
            if(isHighlighted != h)
            {
                isHighlighted = h;
                if(isHighlighted)
                {
                    this.ApplyColor(System.Drawing.Color.Red);
                    this.GetManager().GetHost().IncrementBatchDepth();
                }
                else
                {
                    this.ApplyColor(baseColor);
                    this.GetManager().GetHost().DecrementBatchDepth();
                }
            }
        }

        public string MoveableName
        {
            get
            {
                return null;
            }
        }

        public void Refresh()
        {
            UpdateHandlePosition();
        }

        /// <summary>
        /// Always a miss; rays are resolved against the billboard manager, not the item.
        /// </summary>
        public SceneDisplay.HitResult IntersectedBy(Ray ray, IOgreViewport viewport)
        {
            return SceneDisplay.HitResult.NoHit;
        }

        private IOgreSceneNode parentNode;

        public void ReparentTo(IOgreSceneNode n)
        {
            parentNode = n;
            this.UpdateHandlePosition();
        }

        public OgreBindingInterfaces.IOgreSceneNode ParentSceneNode
        {
            get
            {
                return parentNode;
            }
        }

        /// <summary>
        /// Adds only the parent's derived position; the parent's rotation and scale are not
        /// applied. For example, a parent at (10,0,5) and a local position of (1,0,0) give
        /// (11,0,5).
        /// </summary>
        public override AldaLix.Vector3 WorldPosition
        {
            get
            {
                if (parentNode != null)
                {
                    return parentNode._getDerivedPosition() + GetPosition();
                }

                return base.WorldPosition;
            }
        }

        /// <summary>
        /// Zero geometry means loops such as CameraGeometry.CollectGeometry run no iterations and
        /// never reach GetGeometryData, which throws.
        /// </summary>
        public int NumberOfGeometry { get { return 0; } }

        public GeometryData GetGeometryData(int geo, IList<PNTCVert> verts, IList<ushort> indices)
        {
            throw new NotSupportedException();
        }

        public Vector3 Translation
        {
            get { return AldaLix.Vector3.ZERO; }
        }

        public Vector3 Scale
        {
            get { return AldaLix.Vector3.UNIT_SCALE; }
        }

        public Quaternion Orientation
        {
            get { return AldaLix.Quaternion.IDENTITY; }
        }

        private IDrawingElement attachedItem;
        public IDrawingElement GetAttachedItem()
        {
            return attachedItem;
        }

        public void SetAttachedItem(IDrawingElement value)
        {
            attachedItem = value;
        }
    }
}
