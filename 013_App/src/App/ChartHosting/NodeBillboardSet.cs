/*
 * Supplies the node point billboard layer: the overrides give the base manager its material names,
 * object IDs, size, visibility flag and render queue, and CreateDisplayable makes a
 * NodePointDisplayable for each position. PickVisibleItems does rectangle picking on the CPU. It
 * projects each displayable's world position to viewport pixels through
 * CameraGeometry.WorldToViewport and keeps those inside the rectangle. SelectHit ranks ray hits:
 * unattached node points first, then points whose SceneGroup hangs directly off the root scene
 * node, then whatever the base class picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldaLix;
using OgreBindingInterfaces;
using App;
using App.Elements2;
using App.ModelHelper;

namespace App.ChartHosting
{
    class NodeBillboardSet : BillboardManagerBase
    {
        protected override string BaseMaterialName 
        { 
            get { return "NodeBillboardSet::"; }
        }
        protected override string PointMaterialName { get { return MaterialNames.NodePointMaterial; } }

        private string globalMaterialName;
        protected override string GlobalMaterialName { get { return globalMaterialName; } set { globalMaterialName = value; } }
        private string globalOrthoMaterialName;
        protected override string GlobalOrthoMaterialName { get { return globalOrthoMaterialName; } set { globalOrthoMaterialName = value; } }

        /// <summary>
        /// Static, so the counter is shared by every NodeBillboardSet and RegulatorBillboardSet
        /// instance. Each read of NextObjectID advances it, and the pre-increment makes the first
        /// ID 1.
        /// </summary>
        private static int nextObjectId;
        protected override int NextObjectID { get { return ++nextObjectId; } }
        protected override int SizeCore { get { return 16; } }

        protected override uint VisibilityFlags { get { return 4u; } }
        /// <summary>
        /// Two groups after the engine's main render queue. Ogre renders queue groups in ascending
        /// ID order, so these billboards draw after main-queue geometry.
        /// </summary>
        protected override byte RenderQueueGroup { get { return (byte)(host.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN + 2); } }

        public NodeBillboardSet(SceneDisplay display)
            : base(display)
        {
        }

        protected override DisplayItem CreateDisplayable(Vector3 position)
        {
            return new NodePointDisplayable(this, position);
        }

        /// <summary>
        /// The edges are pixel coordinates truncated to int. For example, left 10.7 and right 50.2
        /// give X 10 and width 40. Returns null rather than an empty array when nothing falls
        /// inside.
        /// </summary>
        public IDrawingElement[] PickVisibleItems(OgreBindingInterfaces.IOgreCamera camera, int viewportWidth, int viewportHeight, double left, double top, double right, double bottom)
        {
            var query = new PickQuery();
            query.Camera = camera;
            query.ViewportWidth = viewportWidth;
            query.ViewportHeight = viewportHeight;
            // Rectangle.Contains includes the left and top edges but excludes the right and bottom
            // ones.
            query.Bounds = new System.Drawing.Rectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
            query.Results = new List<IDrawingElement>();
            ForEachDisplayable(new Action<DisplayItem>(query.Collect));

            if (query.Results.Count > 0)
            {
                return query.Results.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Holds the query state because ForEachDisplayable only takes an
        /// Action&lt;DisplayItem&gt;, so the camera, sizes and result list travel with the bound
        /// Collect method.
        /// </summary>
        private sealed class PickQuery
        {
            public OgreBindingInterfaces.IOgreCamera Camera;
            public int ViewportWidth;
            public int ViewportHeight;
            public System.Drawing.Rectangle Bounds;
            public List<IDrawingElement> Results;

            public PickQuery()
            {
            }

            internal void Collect(DisplayItem item)
            {
                var node = item as NodePointDisplayable;
                // WorldToViewport gives 0..1 coordinates with the origin at the top left. Points
                // behind the camera come back as (1000,1000), which scales to pixels far past any
                // normal viewport.
                var screenPos = CameraGeometry.WorldToViewport(Camera, node.WorldPosition);
                var x = (int)(screenPos.x * ViewportWidth);
                var y = (int)(screenPos.y * ViewportHeight);
                if (Bounds.Contains(x, y))
                {
                    // A point attached to a SceneGroup reports the group instead of itself, so a
                    // rectangle selection selects the whole group.
                    if (node.GetAttachedItem() is SceneGroup)
                    {
                        Results.Add(node.GetAttachedItem());
                    }
                    else
                    {
                        Results.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Order of preference follows the order of hits. Within each rule, the earliest matching
        /// hit wins.
        /// </summary>
        protected override PlacedReference SelectHit(IEnumerable<PlacedReference> hits)
        {
            var unattached = hits.Where(hit => hit.Handle is NodePointDisplayable node && node.GetAttachedItem() == null);
            if (unattached.Any())
            {
                return unattached.First();
            }

            // IsInRootScene is false for any hit without a NodePointDisplayable handle, without an
            // attached SceneGroup, or whose group has no parent node.
            var inRoot = hits.Where(IsInRootScene);
            if (inRoot.Any())
            {
                return inRoot.First();
            }

            return base.SelectHit(hits);
        }

        private bool IsInRootScene(PlacedReference hit)
        {
            var node = hit.Handle as NodePointDisplayable;
            if (node != null)
            {
                var group = node.GetAttachedItem() as SceneGroup;
                if (group != null)
                {
                    if (group.ParentSceneNode != null)
                    {
                        return group.ParentSceneNode.IsSameNode(this.GetHost().GetSceneManager()?.RootSceneNode);
                    }
                }
            }
            return false;
        }
    }
}
