/*
 * Merges the geometry of several scene objects into one shared engine mesh under a unique name,
 * with the group itself supplying that geometry. Add takes ownership of an element: it records the
 * element, marks the cached piece list and the mesh stale, then tears down the element's own scene
 * presence. The piece list is rebuilt lazily from the items and serves three users: the Pieces
 * enumerator that feeds the mesh, query-flag lookups, and FindPieceIndex, which maps a path of
 * nested elements to a flat submesh index. Reference counts from holders decide whether the mesh
 * is loaded, invalidated or disposed.
 */
using System;
using System.Collections.Generic;
using OgreBindingInterfaces;
using AldaLix;

namespace App.ChartHosting
{
    internal class StaticGroup : ModelHelper.IStaticFormation, IDisposable, IGeometrySource
    {
        /// <summary>
        /// Shared by all groups so each mesh name is distinct; it is incremented before use, so the
        /// first group gets "StaticGroupMesh1".
        /// </summary>
        private static int meshCounter;
        private readonly SceneDisplay display;
        private readonly IOgreMeshInfo meshInfo;
        /// <summary>
        /// Number of holders that called AddReference and have not yet called ReleaseReference; it
        /// is clamped at zero.
        /// </summary>
        private int refCount;
        /// <summary>
        /// Set by Dispose; once set, losing the last reference disposes the mesh rather than only
        /// invalidating it.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Subtracted from every item's translation, so the merged mesh, hit tests and piece
        /// transforms all use positions relative to this point.
        /// </summary>
        private Vector3 offset = Vector3.ZERO;
        private readonly List<SceneDisplay.ISceneObject> items = new List<SceneDisplay.ISceneObject>();
        private object userData;
        /// <summary>
        /// Cleared by Add; EnsurePieces rebuilds the pieces list only while this is false.
        /// </summary>
        private bool piecesValid;
        /// <summary>
        /// Flat list of every piece of every item, in item order; a position in this list is a
        /// submesh index of the merged mesh.
        /// </summary>
        private readonly List<PieceEntry> pieces = new List<PieceEntry>();
        private struct PieceEntry
        {
            public SceneDisplay.ISceneObject Item;
            /// <summary>
            /// Index of the piece within its own item, not within the group.
            /// </summary>
            public int PieceIndex;
            /// <summary>
            /// Null for items that expose geometry through IGeometrySource2, whose pieces are then
            /// read through the item by index.
            /// </summary>
            public IGeometryPieceSource Piece;
            public uint QueryFlags;
        }
        private static int NextMeshId
        {
            get { return ++meshCounter; }
        }
        public StaticGroup(SceneDisplay sceneDisplay)
        {
            display = sceneDisplay;
            var meshName = "StaticGroupMesh" + NextMeshId;
            meshInfo = display.GetEngine().GetMeshCreator().SetupStandardMesh(meshName, this);
        }
        /// <summary>
        /// Load is requested on every new reference, not only the first.
        /// </summary>
        public void AddReference()
        {
            refCount++;
            meshInfo?.Load();
        }
        /// <summary>
        /// Returns true when the caller held the last reference, which tells it to release the mesh
        /// from the overlay layer. Reaching zero disposes the mesh if Dispose already ran, and
        /// otherwise invalidates it. A call that would take the count below zero resets it to 0 and
        /// returns true without touching the mesh. Example: a count of 1 drops to 0, invalidates
        /// the mesh and returns true; a count of 2 drops to 1 and returns false.
        /// </summary>
        public bool ReleaseReference()
        {
            refCount--;
            if (refCount < 0)
            {
                refCount = 0;
                return true;
            }
            else if (refCount <= 0)
            {
                if (disposed)
                {
                    meshInfo.Dispose();
                }
                else
                {
                    meshInfo.Invalidate();
                }
                return true;
            }
            return false;
        }

        public int RefCount { get { return refCount; } }

        /// <summary>
        /// While references remain, disposing the mesh waits for the ReleaseReference call that
        /// brings the count to zero.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            if (refCount == 0)
            {
                meshInfo.Dispose();
            }
        }

        /// <summary>
        /// Only a real change of offset invalidates the mesh, because every piece transform depends
        /// on it.
        /// </summary>
        public void SetParameters(Vector3 newOffset)
        {
            Vector3 previous = offset;
            offset = newOffset;
            if (previous != offset)
            {
                InvalidateMesh();
            }
        }
        /// <summary>
        /// The element is stored as an ISceneObject, and its own scene presence is then torn down.
        /// DestroyForStaticness is preferred so the element can keep state the group still reads
        /// from it, such as a group reference's formation.
        /// </summary>
        public void Add(ModelHelper.IDrawingElement element)
        {
            SceneDisplay.ISceneObject item = element as SceneDisplay.ISceneObject;
            items.Add(item);
            piecesValid = false;
            InvalidateMesh();
            if (element is SceneDisplay.IStaticnessDestroyable destroyable) 
            {
                destroyable.DestroyForStaticness();
            }
            else 
            {
                element.Destroy();
            }
        }
        public object UserData
        {
            get { return userData; }
            set { userData = value; }
        }
        internal bool ContainsItem(ModelHelper.IDrawingElement element)
        {
            return items.Contains(element as SceneDisplay.ISceneObject);
        }
        private void InvalidateMesh()
        {
            meshInfo.Invalidate();
        }

        /// <summary>
        /// Rebuilds the piece list first if it is stale; index is a position in the flat list and
        /// must be in range.
        /// </summary>
        internal uint GetPieceQueryFlags(int index)
        {
            EnsurePieces();
            return pieces[index].QueryFlags;
        }
        /// <summary>
        /// Polylines get flag 8. Group references and nested groups take the flags of the same
        /// piece index in their own group, which works because their pieces map one to one and in
        /// the same order. Anything else gets 0.
        /// </summary>
        private static uint ComputeQueryFlags(SceneDisplay.ISceneObject item, int index)
        {
            if (item is Elements2.PolylineObject)
            {
                return 8;
            }
            uint? flags = (item as Elements2.GroupReference)?.GetFormation()?.GetPieceQueryFlags(index);
            if (flags == null) 
            {
                flags = (item as StaticGroup)?.GetPieceQueryFlags(index);
            }
            return flags ?? 0;
        }
        /// <summary>
        /// The list is cleared and refilled from items in order, so its positions stay aligned with
        /// submesh order.
        /// </summary>
        private void EnsurePieces()
        {
            if (!piecesValid)
            {
                pieces.Clear();
                items.ForEach(new Action<SceneDisplay.ISceneObject>(CollectPieces));
                piecesValid = true;
            }
        }

        public int FindPieceIndex(IList<ModelHelper.IDrawingElement> path, int pieceIndex)
        {
            return FindPieceIndex(path, 0, pieceIndex);
        }

        /// <summary>
        /// Reads the piece list as last built and does not rebuild it. At each depth the target is
        /// path[depth], or the first piece's item when the path is empty. For a group reference or
        /// repeated source, the search recurses into its static group at depth + 1 and offsets the
        /// result by the first position of the target's pieces here. Example: pieces [A0, A1, G0,
        /// G1, G2] and path [G, X] give a start of 2; if X's piece sits at 1 in G's group, the
        /// result is 3. Otherwise it matches both piece index and item directly, or returns -1.
        /// </summary>
        private int FindPieceIndex(IList<ModelHelper.IDrawingElement> path, int depth, int pieceIndex)
        {
            ModelHelper.IDrawingElement target = null;
            if (path.Count == 0 && pieces != null && pieces.Count > 0) 
            {
                target = pieces[0].Item as ModelHelper.IDrawingElement;
            }
            else if (depth < path.Count) 
            {
                target = path[depth];
            }
            
            if(pieces != null)
            {
                if (target is Elements2.GroupReference || target is Elements2.RepeatedGeometrySource)
                {
                    var start = pieces.FindIndex(c => (object)c.Item == target);
                    StaticGroup nested = null;
                    if (target is Elements2.GroupReference groupReference)
                    {
                        nested = groupReference.StaticFormation as StaticGroup;
                    }
                    else if (target is Elements2.RepeatedGeometrySource repeatedSource)
                    {
                        nested = repeatedSource.StaticFormation as StaticGroup;
                    }
                    if (nested != null)
                    {
                        var nestedIndex = nested.FindPieceIndex(path, depth + 1, pieceIndex);
                        if (nestedIndex != -1)
                        {
                            return start + nestedIndex;
                        }
                    }
                }
                return pieces.FindIndex(d => d.PieceIndex == pieceIndex && d.Item as ModelHelper.IDrawingElement == target);
            }
            return -1;
        }

        /// <summary>
        /// Tests every item in its own local space and keeps the hit closest to the ray origin,
        /// measured in group space. The reported path starts with the item and continues with
        /// the nested elements hit.
        /// </summary>
        public SceneDisplay.HitResult IntersectRay(Ray ray, IOgreViewport viewport)
        {
            var result = SceneDisplay.HitResult.NoHit;
            var closest = double.MaxValue;
            foreach (var item in items)
            {
                // The ray is moved into the item's local space using the same offset-relative
                // translation the mesh uses.
                var localRay = CameraGeometry.ToLocalRay(ray, item.Translation - offset, item.Orientation, item.Scale);
                var hit = item.IntersectedBy(localRay, viewport);
                if (hit.IsHit)
                {
                    var hitPath = new List<ModelHelper.IDrawingElement>(new ModelHelper.IDrawingElement[] { (ModelHelper.IDrawingElement)item });
                    if (hit.HitDisplayables != null)
                    {
                        hitPath.AddRange(hit.HitDisplayables);
                    }
                    // The local hit point is mapped back into group space so that distances from
                    // different items can be compared.
                    var transform = new Matrix4();
                    transform.MakeTransform(item.Translation - offset, item.Scale, item.Orientation);
                    var distance = (transform * hit.HitPoint - ray.Origin).Length;
                    if (distance < closest)
                    {
                        closest = distance;
                        result = new SceneDisplay.HitResult(hitPath, hit.HitChildIndex, transform * hit.HitPoint);
                    }
                }
            }
            return result;
        }

        public string MeshName { get { return meshInfo.MeshName; } }
        public IOgreMeshInfo MeshInfo { get { return meshInfo; } }

        /// <summary>
        /// IGeometrySource is checked first, so an item implementing both interfaces contributes
        /// its Pieces; an item implementing neither contributes nothing.
        /// </summary>
        private void CollectPieces(SceneDisplay.ISceneObject item)
        {
            if (item is IGeometrySource source)
            {
                uint index = 0;
                foreach (var piece in source.Pieces)
                {
                    var entry = new PieceEntry{ 
                        Item = item,
                        Piece = piece, 
                        PieceIndex = (int)index, 
                        QueryFlags = ComputeQueryFlags(item, (int)index)
                        };
                    pieces.Add(entry);
                    ++index;
                }
            }
            else if (item is App.IGeometrySource2 geometrySource)
            {
                // Items of this kind are counted by NumberOfGeometry, and their entries keep a
                // null Piece.
                for (var i = 0; i < geometrySource.NumberOfGeometry; i++)
                {
                    var entry = new PieceEntry 
                        {
                            Item = item, 
                            PieceIndex = i, 
                            QueryFlags = ComputeQueryFlags(item, i) 
                        };
                    pieces.Add(entry);
                }
            }
        }

        /// <summary>
        /// Each yielded piece carries a vertex transform built from its item's translation minus
        /// offset, its scale and its orientation. Positions go through the full matrix, while
        /// normals are only rotated. Entries with a Piece wrap it, and the others read the item's
        /// geometry by index. The matrix is created per entry, so each closure keeps its own.
        /// </summary>
        public IEnumerable<IGeometryPieceSource> Pieces
        {
            get
            {
                EnsurePieces();
                foreach (var entry in pieces)
                {
                    var transform = new Matrix4();
                    transform.MakeTransform(entry.Item.Translation - offset, entry.Item.Scale, entry.Item.Orientation);
                    Func<PNTCVert, PNTCVert> transformVertex = v => new PNTCVert(transform * v.Position, entry.Item.Orientation * v.Normal, v.Color, v.TexCoord);
                    if (entry.Piece != null)
                    {
                        yield return new TransformedPieceSource(entry.Piece, transformVertex, null);
                    }
                    else
                    {
                        yield return new ProvidedPieceSource(entry.Item, entry.PieceIndex, transformVertex);
                    }
                }
            }
        }

        /// <summary>
        /// The merged mesh exposes no animations or skeleton.
        /// </summary>
        public IEnumerable<IGeometryAnimationSource> Animations
        {
            get
            {
                return null;
            }
        }

        public ushort[] BoneHierarchy
        {
            get { return null; }
        }

        public SkeletonBonePosition[] BoneBindingPose
        {
            get { return null; }
        }

    }
}
