/*
 * Groups drawable elements under one child scene node of the root so they move, turn, scale, hide
 * and get destroyed together. Add reparents each scene object into the group's node. Transform
 * setters update the node, force a recompute of derived transforms and then refresh the children
 * that track world positions. Hit tests go to the children in order, with the ray moved into each
 * child's local space. For geometry export, the children's pieces are collected lazily into a
 * cached list and emitted with each child's transform applied to the vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentPopulations;
using App.ChartHosting;
using App.ModelHelper;
using Displays;
using OgreBindingInterfaces;
using AldaLix;

namespace App.Elements2;

internal class SceneGroup : IDisplayTransform, IDrawingElement, SceneDisplay.ISceneObject, SceneDisplay.IStaticnessDestroyable, IGeometrySource
{
    /// <summary>
    /// Shared across all groups, so scene node names run "Group1", "Group2", and so on without
    /// repeating.
    /// </summary>
    private static int groupCounter;
    private readonly SceneDisplay display;
    private OgreBindingInterfaces.IOgreSceneNode sceneNode;
    private bool isDynamic;
    /// <summary>
    /// Set only by MoveTo. GetTranslation reads the node's position instead, while Translation
    /// returns this field.
    /// </summary>
    private Vector3 translation;
    private IPositionedObject positionedObject;
    /// <summary>
    /// False whenever the children change, so Pieces rebuilds the list from the children before
    /// using it.
    /// </summary>
    private bool piecesValid;
    private readonly List<IDrawingElement> children = [];
    private Quaternion orientation = Quaternion.IDENTITY;
    private Vector3 scale = Vector3.UNIT_SCALE;
    private List<PieceEntry> pieces = [];

    public SceneGroup(SceneDisplay display)
    {
        this.display = display;
        var paramString = "Group" + NextGroupId();
        this.sceneNode = this.display.GetSceneManager().RootSceneNode.CreateChildSceneNode(paramString);
    }

    private static int NextGroupId()
    {
        return groupCounter += 1;
    }

    public Vector3 GetTranslation()
    {
        return this.sceneNode.Position;
    }

    public Quaternion WorldOrientation
    {
        get { return this.sceneNode._getDerivedOrientation(); }
    }

    /// <summary>
    /// Starts from the scene bounds of the node's tree, then adds a unit box centred on the group's
    /// position for each NodePointDisplayable child. A group at (2, 0, 0) adds the box from (1.5,
    /// -0.5, -0.5) to (2.5, 0.5, 0.5). A destroyed group returns the null box.
    /// </summary>
    public AxisAlignedBox ComputeBounds()
    {
        var accumulator = new BoundsAccumulator(this);
        if (sceneNode == null)
        {
            return AxisAlignedBox.NullBox;
        }
        accumulator.bounds = CameraGeometry.ComputeSceneBounds(this.sceneNode, CameraGeometry.IncludeFlags(), null);
        this.children.ForEach(accumulator.MergeChildBounds);
        return accumulator.bounds;
    }

    /// <summary>
    /// Duplicates are skipped and only scene objects are taken; any other element is ignored and
    /// not added. Three known types get a back-reference to this group before they move under its
    /// node.
    /// </summary>
    public void Add(IDrawingElement element)
    {
        if (this.children.Contains(element))
        {
            return;
        }
        if (element is SceneDisplay.ISceneObject sceneObject)
        {
            if (sceneObject is SceneObjectDisplay)
            {
                ((SceneObjectDisplay)sceneObject).selfDisplayable = this;
            }
            else if (sceneObject is HighlightNode)
            {
                ((HighlightNode)sceneObject).Gbh = this;
            }
            else if (sceneObject is NodePointDisplayable)
            {
                ((NodePointDisplayable)sceneObject).SetAttachedItem(this);
            }
            sceneObject.ReparentTo(this.sceneNode);
            this.children.Add(element);
            // Applied after reparenting, so objects just added pick up the dynamic query bit when
            // the group is dynamic.
            ApplyDynamicFlags();
            this.piecesValid = false;
        }
    }

    /// <summary>
    /// Only children of this group are destroyed; other elements, and null, are ignored.
    /// </summary>
    public void DestroyChild(IDrawingElement element)
    {
        if (element != null && this.children.Contains(element))
        {
            element.Destroy();
            this.children.Remove(element);
            this.piecesValid = false;
        }
    }

    /// <summary>
    /// Acts only on a changed value, then refreshes the children and requests a frame.
    /// </summary>
    public void SetDirection(Quaternion paramQuaternion)
    {
        if (this.orientation != paramQuaternion)
        {
            this.orientation = paramQuaternion;
            this.sceneNode.Orientation = this.orientation;
            UpdateChildren();
            this.display.RaiseFrame();
        }
    }

    public void SetScale(Vector3 paramVector)
    {
        if (this.scale != paramVector)
        {
            this.scale = paramVector;
            this.sceneNode.SetScale(this.scale);
            UpdateChildren();
            this.display.RaiseFrame();
        }
    }

    public void SetDynamic(bool paramBoolean)
    {
        if (this.isDynamic != paramBoolean)
        {
            this.isDynamic = paramBoolean;
            ApplyDynamicFlags();
            this.display.RaiseFrame();
        }
    }

    /// <summary>
    /// Only sets flags, and only while the group is dynamic.
    /// </summary>
    private void ApplyDynamicFlags()
    {
        if (this.isDynamic)
        {
            SetDynamicQueryFlags(this.sceneNode, this.isDynamic);
        }
    }

    /// <summary>
    /// Walks the node and all its descendant nodes. When true it sets bit 8 on every attached
    /// object's query flags, and when false it clears it, since 4294967287 is every bit except 8.
    /// </summary>
    private static void SetDynamicQueryFlags(OgreBindingInterfaces.IOgreSceneNode paramIOgreSceneNode, bool paramBoolean)
    {
        int i;
        for (i = 0; i < paramIOgreSceneNode.NumAttachedObjects(); i += 1)
        {
            var ogreMoveableObject = paramIOgreSceneNode.GetAttachedObject(i);
            if (paramBoolean)
            {
                ogreMoveableObject.QueryFlags |= 8u;
            }
            else
            {
                ogreMoveableObject.QueryFlags &= 4294967287u;
            }
        }
        for (i = 0; i < paramIOgreSceneNode.NumChildren(); i += 1)
        {
            var sceneNodeChild = paramIOgreSceneNode.GetSceneNodeChild(i);
            if (sceneNodeChild != null)
            {
                SetDynamicQueryFlags(sceneNodeChild, paramBoolean);
            }
        }
    }

    /// <summary>
    /// Only two child types take selection; the others ignore it.
    /// </summary>
    public void SetSelected(bool paramBoolean)
    {
        foreach (var child in this.children)
        {
            (child as SceneObjectDisplay)?.SetSelected(paramBoolean);
            (child as NodePointDisplayable)?.SetSelected(paramBoolean);
        }
        this.display.RaiseFrame();
    }

    public void MoveTo(Vector3 paramVector)
    {
        // Skipped when the value is unchanged or after the group has been destroyed.
        if (translation != paramVector && sceneNode != null)
        {
            translation = paramVector;
            sceneNode.Position = paramVector;
            UpdateChildren();
            display.RaiseFrame();
        }
    }

    private void UpdateChildren()
    {
        // Ogre's node update with updateChildren false and parentHasChanged true refreshes this
        // node's derived transform first. The children refreshed below then read current world
        // values.
        sceneNode?._update(false, true);
        foreach (IDrawingElement child in children)
        {
            (child as NodePointDisplayable)?.Refresh();
            (child as SceneGroup)?.RefreshTransforms();
            (child as GroupReference)?.UpdateSceneNode();
            (child as DynamicTextureMoveable)?.RefreshNode();
            (child as Polyline)?.Refresh();
        }
    }

    public void RefreshTransforms()
    {
        UpdateChildren();
    }

    public void Destroy()
    {
        // Destroy also empties the children list, while DestroyForStaticness leaves it filled.
        DestroyCore(false);
        children.Clear();
    }

    public void DestroyForStaticness()
    {
        DestroyCore(true);
    }

    /// <summary>
    /// Unregisters from the display and destroys every child, through the staticness path when
    /// asked and when the child supports it. It then detaches the node and destroys it by name. The
    /// node is nulled, so MoveTo and MoveableName treat the group as gone.
    /// </summary>
    private void DestroyCore(bool paramBoolean)
    {
        if (display != null)
        {
            display.UnregisterObject(this);
        }
        if (sceneNode != null)
        {
            foreach (IDrawingElement child in children)
            {
                var staticnessDestroyable = child as SceneDisplay.IStaticnessDestroyable;
                if (staticnessDestroyable != null & paramBoolean)
                {
                    staticnessDestroyable.DestroyForStaticness();
                }
                else
                {
                    child.Destroy();
                }
            }
            sceneNode.ParentSceneNode.RemoveChild(sceneNode);
            this.display?.GetSceneManager().DestroySceneNode(sceneNode.Name);
            sceneNode = null;
            display?.RaiseFrame();
        }
    }

    public IPositionedObject Object
    {
        get { return positionedObject; }
        set { positionedObject = value; }
    }

    public void SetUserLayerVisible(bool paramBoolean)
    {
        // The group's node and every child get the same visibility, so children that rebuild their
        // shapes react too.
        sceneNode.Visible = paramBoolean;
        foreach (IDrawingElement child in children)
        {
            child.SetUserLayerVisible(paramBoolean);
        }
        display.RaiseFrame();
    }

    public string MoveableName
    {
        get { return sceneNode?.Name; }
    }

    /// <summary>
    /// Returns the first child hit, in insertion order. The ray is moved into the child's local
    /// space. The result lists the child first, then any hits it reports, and its hit point is
    /// taken back out through the child's transform matrix.
    /// </summary>
    public SceneDisplay.HitResult IntersectedBy(Ray paramRay, IOgreViewport paramIOgreViewport)
    {
        foreach (SceneDisplay.ISceneObject sceneObject in children.OfType<SceneDisplay.ISceneObject>())
        {
            var ray = CameraGeometry.ToLocalRay(paramRay, sceneObject.Translation, sceneObject.Orientation, sceneObject.Scale);
            var result = sceneObject.IntersectedBy(ray, paramIOgreViewport);
            if (result.IsHit)
            {
                var list = new List<IDrawingElement>
                {
                    (IDrawingElement)sceneObject
                };
                if (result.HitDisplayables != null)
                {
                    list.AddRange(result.HitDisplayables);
                }
                var matrix = new Matrix4();
                matrix.MakeTransform(sceneObject.Translation, sceneObject.Scale, sceneObject.Orientation);
                return new SceneDisplay.HitResult(list, result.HitChildIndex, matrix * result.HitPoint);
            }
        }
        return SceneDisplay.HitResult.NoHit;
    }

    public void ReparentTo(OgreBindingInterfaces.IOgreSceneNode paramIOgreSceneNode)
    {
        // Moves the node under the new parent, then refreshes the children because their world
        // transforms changed.
        sceneNode.ParentSceneNode.RemoveChild(sceneNode);
        paramIOgreSceneNode.AddChild(sceneNode);
        UpdateChildren();
    }

    public OgreBindingInterfaces.IOgreSceneNode ParentSceneNode
    {
        get { return sceneNode?.ParentSceneNode; }
    }

    private void EnsurePieces()
    {
        if (!piecesValid)
        {
            pieces.Clear();
            children.ForEach(CollectPieces);
            piecesValid = true;
        }
    }

    public Vector3 Translation
    {
        get { return translation; }
    }

    public Vector3 Scale
    {
        get { return scale; }
    }

    public Quaternion Orientation
    {
        get { return orientation; }
    }

    /// <summary>
    /// Each entry gets its own PieceTransform, so each delegate keeps its own matrix. Pieces from
    /// IGeometrySource are wrapped directly. Entries from IGeometrySource2 carry only the child and
    /// an index, and go through ProvidedPieceSource.
    /// </summary>
    public IEnumerable<IGeometryPieceSource> Pieces
    {
        get
        {
            EnsurePieces();
            foreach (PieceEntry item in pieces)
            {
                var pieceTransform = new PieceTransform();
                pieceTransform.entry = item;
                pieceTransform.transform = new Matrix4();
                pieceTransform.transform.MakeTransform(item.source.Translation, item.source.Scale, item.source.Orientation);
                Func<PNTCVert, PNTCVert> transforms = pieceTransform.TransformVertex;
                if (item.piece != null)
                {
                    yield return new TransformedPiece(item.piece, transforms, null);
                    continue;
                }
                yield return new ProvidedPieceSource(item.source, item.index, transforms);
            }
        }
    }

    /// <summary>
    /// A group exports no animations or skeleton data.
    /// </summary>
    public IEnumerable<IGeometryAnimationSource> Animations
    {
        get { return null; }
    }

    public ushort[] BoneHierarchy
    {
        get { return null; }
    }

    public SkeletonBonePosition[] BoneBindingPose
    {
        get { return null; }
    }

    /// <summary>
    /// IGeometrySource is checked first, so an element implementing both interfaces is collected
    /// only through the first. Indices count from 0 for each element, so a child with three
    /// geometries adds entries 0, 1 and 2.
    /// </summary>
    private void CollectPieces(IDrawingElement element)
    {
        if (element is IGeometrySource geometrySource)
        {
            var num = 0;
            foreach (var geometryPieceSource in geometrySource.Pieces)
            {
                pieces.Add(new PieceEntry
                {
                    source = element as SceneDisplay.ISceneObject,
                    piece = geometryPieceSource,
                    index = num
                });
                num++;
            }
        }
        else if (element is IGeometrySource2 geometryProvider)
        {
            for (int i = 0; i < geometryProvider.NumberOfGeometry; i++)
            {
                pieces.Add(new PieceEntry
                {
                    source = element as SceneDisplay.ISceneObject,
                    piece = null,
                    index = i
                });
            }
        }
    }

    private sealed class BoundsAccumulator
    {
        public AxisAlignedBox bounds;
        public SceneGroup group;

        public BoundsAccumulator(SceneGroup group)
        {
            this.group = group;
        }

        /// <summary>
        /// Only NodePointDisplayable children add anything, and the box is centred on the group's
        /// position, not the child's.
        /// </summary>
        internal void MergeChildBounds(IDrawingElement element)
        {
            if (element is NodePointDisplayable)
            {
                var vector = Vector3.UNIT_SCALE * 0.5;
                bounds.Merge(new AxisAlignedBox(this.group.GetTranslation() - vector, this.group.GetTranslation() + vector));
            }
        }
    }

    private struct PieceEntry
    {
        public SceneDisplay.ISceneObject source;
        public int index;
        public IGeometryPieceSource piece;
    }

    private sealed class PieceTransform
    {
        public Matrix4 transform;
        public SceneGroup.PieceEntry entry;

        /// <summary>
        /// Positions get the full matrix, with translation and scale. Normals are only rotated by
        /// the source orientation. Color and texture coordinates pass through unchanged.
        /// </summary>
        internal PNTCVert TransformVertex(PNTCVert paramPNTCVert)
        {
            return new PNTCVert(this.transform * paramPNTCVert.Position, 
                  this.entry.source.Orientation * paramPNTCVert.Normal, paramPNTCVert.Color, paramPNTCVert.TexCoord);
        }
    }
}
