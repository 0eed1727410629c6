/*
 * Renders one referenced static group repeatedly along a polyline. GetPlacements walks the path,
 * optionally smoothed, and yields a position and segment-aligned rotation every spacing ×
 * relativeScale units, starting half a step in. UpdateReferences turns those placements into child
 * scene nodes under a single group node: it reuses existing nodes and entities, creates extra ones
 * from the mesh definition acquired from the overlay layer, and destroys the surplus. The same
 * placements drive ray picking and the geometry-source view, which merges all copies into one
 * vertex and index stream per piece. The StaticFormation setter manages the group's reference
 * count, adding the new reference before releasing the old one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LocalMaterial = App.ChartHosting.MaterialBuilder;

namespace App.Elements2
{
    using App.ChartHosting;
    using App.ModelHelper;
    using AgentPopulations;
    using Displays;
    using AldaLix;
    using OgreBindingInterfaces;
    using App.Services;

    class RepeatedGeometrySource : IDisplayFormation, IDrawingElement, IHighlightable, SceneDisplay.ISceneObject, SceneDisplay.IStaticnessDestroyable, IMaterialAssigner, IGeometrySource
    {
        /// <summary>
        /// counter for creating unique names (for manager)
        /// </summary>
        private static int nameCounter;

        /// <summary>
        /// an object representing our group node
        /// </summary>
        private IOgreSceneNode groupNode;

        /// <summary>
        /// list of locations to create references at
        /// </summary>
        private List<IOgreSceneNode> referenceNodes = new List<IOgreSceneNode>();

        /// <summary>
        /// our render handle for the thing we are referencing
        /// </summary>
        private StaticGroup staticGroup;

        /// <summary>
        /// list of handles for individual objects
        /// </summary>
        private List<MeshObjectBase> entities = new List<MeshObjectBase>();

        /// <summary>
        /// list of locations(on model) for each object
        /// </summary>
        private IList<Vector3> pathPoints;

        /// <summary>
        /// numerical representation of the spacing
        /// </summary>
        private double spacing;

        /// <summary>
        /// whether the path is smoothed before the objects are placed along it
        /// </summary>
        private bool smoothPath;

        /// <summary>
        /// Relative scale lets us determine the scale of the repeated 
        /// objects relative to the scale of the object source steatic formation object.
        /// </summary>
        private double relativeScale = 1.0;

        /// <summary>
        /// the model representing us in the manager
        /// </summary>
        private IPositionedObject positionedObject;

        /// <summary>
        /// our translation
        /// </summary>
        private Vector3 translation = Vector3.ZERO;

        /// <summary>
        /// the scene in which we wil live
        /// </summary>
        private SceneDisplay scene;

        /// <summary>
        /// our name
        /// </summary>
        private string name;

        /// <summary>
        /// data structure for remembering material assignments
        /// </summary>
        private Dictionary<int, LocalMaterial> materialAssignments = new Dictionary<int, LocalMaterial>();

        /// <summary>
        /// let's remember the manager too
        /// </summary>
        private MeshDefinition factory;

        /// <summary>
        /// increment the counter
        /// </summary>
        private static int NextId() { return nameCounter = nameCounter + 1; }

        /// <summary>
        /// constructor
        /// </summary>
        public RepeatedGeometrySource(SceneDisplay scene)
        {
            this.scene = scene;
            // The static counter is shared by all instances, so the first group node is named
            // GroupReferenceRepeating1; the name must be unique because nodes are later destroyed
            // by name.
            this.name = "GroupReferenceRepeating" + (NextId()).ToString();
            // create our renderer "handle"
            this.groupNode = this.scene.GetSceneManager().RootSceneNode.CreateChildSceneNode(this.name);
        }

        /// <summary>
        /// this will determine the locations of the headers to create references to
        /// and cause them to update
        /// </summary>
        /// <param name="rebuild"></param>
        private void UpdateReferences(bool rebuild = false)
        {
            MeshDefinition currentFactory = null;
            if (this.staticGroup != null)
            {
                // The mesh definition is fetched on every call, and its reference comparison with
                // the stored factory below decides whether the copies are laid out again.
                currentFactory = this.scene.GetOverlayLayer().AcquireMesh(this.staticGroup);
            }
            int used = 0;
            // Both lists start as copies of every current node and entity; reused entries are
            // taken off the front, so whatever remains afterwards is the surplus tail to destroy.
            var staleNodes = new List<IOgreSceneNode>(this.referenceNodes);
            var staleEntities = new List<MeshObjectBase>(this.entities);
            // The object casts force a reference comparison. Copies are laid out when the mesh
            // definition changed, or on a requested rebuild while one exists; a change to null
            // lays out nothing, which leaves every node stale.
            if (((object)this.factory != (object)currentFactory) || (rebuild && currentFactory != null))
            {
                this.factory = currentFactory;
                if (this.factory != null)
                {
                    //create new instances based on the repeat array
                    //only change ones that need to be changed
                    foreach (var placement in this.GetPlacements())
                    {
                        var position = placement.Position;
                        var orientation = placement.Orientation2;
                        IOgreSceneNode node = null;
                        // The node and entity lists are parallel, with the entity at index i
                        // attached to node i, so reusing node number used also reuses its entity.
                        if (used < this.referenceNodes.Count)
                        {
                            node = this.referenceNodes[used];
                            staleNodes.RemoveAt(0);
                            staleEntities.RemoveAt(0);
                        }
                        else
                        {
                            //if the array is too small make more
                            node = this.groupNode.CreateChildSceneNode();
                            this.referenceNodes.Add(node);
                            var entity = this.factory.CreateEntity(node);
                            this.entities.Add(entity);
                            entity.QueryFlags = 1;
                        }
                        used++;
                        //update locations
                        node.Position = position;
                        node.Orientation = orientation;
                        // Position and orientation come from the placement, and the uniform
                        // relativeScale scales the copy, matching the scaled step length in
                        // GetPlacements.
                        node.SetScale(new Vector3(this.relativeScale, this.relativeScale, this.relativeScale));
                    }
                }
            }
            // Example: with 5 nodes and 3 placements, three front entries leave the stale lists,
            // so 2 remain and firstStale is 3; removing at index 3 twice drops indices 3 and 4.
            // Without a rebuild and with an unchanged factory nothing was taken off, firstStale is
            // 0 and every copy goes.
            int firstStale = this.referenceNodes.Count - staleNodes.Count;
            foreach (var entity in staleEntities)
            {
                // Entities are disposed before their nodes are detached and destroyed below.
                entity.Dispose();
                this.entities.RemoveAt(firstStale);
            }
            foreach (var node in staleNodes)
            {
                this.groupNode.RemoveChild(node);
                node.DetachAllObjects();
                this.referenceNodes.RemoveAt(firstStale);
                // Each node is removed from the group node and stripped of attached objects before
                // the scene manager destroys it by name.
                this.scene.GetSceneManager().DestroySceneNode(node.Name);
            }
        }

        #region external interface

        /// <summary>
        /// set the thing we want references to
        /// </summary>
        public IStaticFormation StaticFormation
        {
            get
            {
                return this.staticGroup;
            }
            set
            {
                // Assigning the current group again does nothing, not even a frame.
                if ((object)this.staticGroup != (object)value)
                {
                    // Any value that is not a StaticGroup, including null, results in no group at
                    // all.
                    StaticGroup newGroup = value as StaticGroup;
                    if (newGroup != null)
                    {
                        // The new reference is added before anything is torn down; the old one is
                        // released only at the end, after the copies built from it are gone.
                        newGroup.AddReference();
                    }
                    var oldGroup = this.staticGroup;
                    this.staticGroup = newGroup;
                    //cleanup old
                    if (this.entities != null)
                    {
                        // Every copy is torn down here, so UpdateReferences starts from empty
                        // lists and creates a new node and entity for each placement of the new
                        // group.
                        foreach (var entity in this.entities)
                        {
                            entity.Dispose();
                        }
                        this.entities.Clear();
                    }
                    if (this.referenceNodes != null)
                    {
                        foreach (var node in this.referenceNodes)
                        {
                            // groupNode is null after ReleaseSceneNode, as when Destroy clears the
                            // formation; the nodes are then only destroyed by name.
                            if (this.groupNode != null)
                            {
                                this.groupNode.RemoveChild(node);
                            }
                            this.scene.GetSceneManager().DestroySceneNode(node.Name);
                        }
                        this.referenceNodes.Clear();
                    }

                    //update
                    this.UpdateReferences();

                    //deref the old if it was created internally (do not replace order or handles will be invalid)
                    if (oldGroup != null && oldGroup.ReleaseReference())
                    {
                        // The mesh is returned to the overlay layer only when ReleaseReference
                        // reports true.
                        this.scene.GetOverlayLayer().ReleaseMesh(oldGroup);
                    }
                    this.scene.RaiseFrame();
                }
            }
        }

        /// <summary>
        /// set the opints of the path to reference along
        /// </summary>
        public void SetVertices(IList<Vector3> vertices)
        {
            // The list is stored as given, not copied, so later changes by the caller show up the
            // next time placements are walked.
            this.pathPoints = vertices;
            // A forced rebuild lays out every copy again even though the mesh definition is
            // unchanged.
            this.UpdateReferences(true);
        }

        /// <summary>
        /// spacing data
        /// </summary>
        /// <param name="spacing"></param>
        /// <param name="smooth"></param>
        /// <param name="relativeScale"></param>
        public void SetParameters(double spacing, bool smooth, double relativeScale)
        {
            //only true if we change anything
            bool changed = (this.smoothPath != smooth || this.spacing != spacing || (this.relativeScale != relativeScale));
            // The doubles are compared exactly; any difference in one of the three values triggers
            // a full rebuild.
            this.smoothPath = smooth; this.spacing = spacing; this.relativeScale = relativeScale;
            //update
            if (changed)
            {
                this.UpdateReferences(true);
            }
        }

        /// <summary>
        /// basic
        /// </summary>
        public string MoveableName
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// we must simulate intersection
        /// </summary>
        public SceneDisplay.HitResult IntersectedBy(Ray ray, IOgreViewport viewport)
        {
            var result = new SceneDisplay.HitResult();
            // With no group or fewer than two path points there are no placements, so the loop
            // never touches staticGroup and NoHit is returned.
            foreach (var placement in this.GetPlacements())
            {
                var position = placement.Position;
                var orientation = placement.Orientation2;
                //transform ray into local coordinates
                var localRay = CameraGeometry.ToLocalRay(ray, position, orientation, Vector3.UNIT_SCALE * this.relativeScale);
                // The local ray is built with relativeScale, matching the nodes, so hits are
                // tested against the scaled group. The first placement that hits wins,
                // which is not necessarily the nearest one.
                result = this.staticGroup.IntersectRay(localRay, viewport);
                if (result.IsHit)
                {
                    var transform = new Matrix4();
                    transform.MakeTransform(position, Vector3.UNIT_SCALE * this.relativeScale, orientation);
                    // The hit point comes back in the group's local space and is mapped out with
                    // the same translate, scale and rotate transform used to build the local ray.
                    result = new SceneDisplay.HitResult(result.HitDisplayables, result.HitChildIndex, transform * result.HitPoint);
                    break;
                }
            }
            if (result.IsHit)
                return result;

            return SceneDisplay.HitResult.NoHit;
        }

        /// <summary>
        /// the proxy handles this when we re-embed relative stuff in world coords
        /// </summary>
        public void ReparentTo(IOgreSceneNode parent)
        {
            // The group node must still exist and have a parent; it starts under the root node.
            this.groupNode.ParentSceneNode.RemoveChild(this.groupNode);
            parent.AddChild(this.groupNode);
        }
        public IOgreSceneNode ParentSceneNode
        {
            get
            {
                return this.groupNode;
            }
        }
        public Vector3 Translation
        {
            get
            {
                return this.translation;
            }
        }
        public Vector3 Scale
        {
            get
            {
                return Vector3.UNIT_SCALE;
            }
        }
        public Quaternion Orientation
        {
            get
            {
                return Quaternion.IDENTITY;
            }
        }
        /// <summary>
        /// Update the render scene.
        /// </summary>
        public void SetSelected(bool selected)
        {
            // Selection changes nothing on the copies; only a frame is requested.
            this.scene.RaiseFrame();
        }
        /// <summary>
        /// Only the translation can be set; the orientation must conform to the line.
        /// </summary>
        public void MoveTo(Vector3 position)
        {
            // Only the stored value changes; no scene node moves and no frame is raised.
            this.translation = position;
        }
        /// <summary>
        /// release our scene node
        /// </summary>
        private void ReleaseSceneNode()
        {
            if (this.scene != null)
            {
                this.scene.UnregisterObject(this);
            }
            if (this.groupNode != null)
            {
                // The group node is removed and destroyed only while a scene manager is available,
                // but the field is cleared either way.
                if (this.scene?.GetSceneManager() != null)
                {
                    this.groupNode.ParentSceneNode.RemoveChild(this.groupNode);
                    this.scene?.GetSceneManager().DestroySceneNode(this.groupNode.Name);
                }
                this.groupNode = null;
            }
        }
        /// <summary>
        /// cleanup for static management
        /// </summary>
        public void DestroyForStaticness()
        {
            this.ReleaseSceneNode();
            if (this.staticGroup != null)
            {
                // Only the reference count is dropped here; the copies and the overlay mesh are
                // left as they are.
                this.staticGroup.ReleaseReference();
            }
        }
        /// <summary>
        /// cleanup
        /// </summary>
        public void Destroy()
        {
            this.ReleaseSceneNode();
            // Clearing the formation after the group node is gone disposes the entities, destroys
            // the child nodes by name and releases the group reference, and also its mesh if
            // ReleaseReference reports true.
            this.StaticFormation = null;
            //update
            this.scene.RaiseFrame();
        }
        /// <summary>
        /// our representation in the manager
        /// </summary>
        public IPositionedObject Object
        {
            get
            {
                return this.positionedObject;
            }
            set
            {
                this.positionedObject = value;
            }
        }
        public void SetUserLayerVisible(bool visible)
        {
            // A frame is raised only when at least one copy has an attached object to change.
            bool changed = false;
            foreach (var node in this.referenceNodes)
            {
                for (int index = 0; index < node.NumAttachedObjects(); index++)
                {
                    node.GetAttachedObject(index).Visible = visible;
                    changed = true;
                }
            }
            if (changed)
            {
                this.scene.RaiseFrame();
            }
        }
        public void SetHilighted(bool highlighted)
        {
            // Visibility flag 2 is added to or removed from every attached object, and the scene's
            // batch depth goes up or down once per call, so true and false calls have to be
            // paired.
            if (highlighted)
            {
                foreach (var node in this.referenceNodes)
                {
                    for (int index = 0; index < node.NumAttachedObjects(); index++)
                    {
                        node.GetAttachedObject(index).AddVisibilityFlags(2);
                    }
                }
                this.scene.IncrementBatchDepth();
            }
            else
            {
                foreach (var node in this.referenceNodes)
                {
                    for (int index = 0; index < node.NumAttachedObjects(); index++)
                    {
                        node.GetAttachedObject(index).RemoveVisibilityFlags(2);
                    }
                }
                this.scene.DecrementBatchDepth();
            }
            this.scene.RaiseFrame();
        }
        private string GetMaterialName(int pieceIndex)
        {
            // A missing or null entry yields null, which lets the piece data fall back to the
            // inner piece's own material.
            if (this.materialAssignments.ContainsKey(pieceIndex) && this.materialAssignments[pieceIndex] != null)
            {
                return this.materialAssignments[pieceIndex].A();
            }
            return null;
        }

        private void SetMaterialAssignment(int pieceIndex, LocalMaterial material)
        {
            // Assigning null deletes the entry instead of storing it.
            if (material == null)
            {
                this.materialAssignments.Remove(pieceIndex);
                return;
            }

            this.materialAssignments[pieceIndex] = material;
        }
        /// <summary>
        /// assign a material to the matching piece
        /// </summary>
        public void SetMaterial(IList<IDrawingElement> path, int index, IMaterial material)
        {
            // Nothing happens, not even a frame, when path is null; with no group or an unmatched
            // piece (index -1) only the frame is raised.
            if (path != null)
            {
                if (this.staticGroup != null)
                {
                    int pieceIndex = this.staticGroup.FindPieceIndex(path, index);
                    if (pieceIndex != -1)
                    {
                        // The cast requires material to be a MaterialBuilder or null; the
                        // assignment is kept so the geometry-source output picks it up too.
                        this.SetMaterialAssignment(pieceIndex, (LocalMaterial)material);
                        string defaultMaterial = MaterialNames.LitColorMaterial;
                        // The reset material is the mesh's own submesh material, falling back to
                        // LitColorMaterial when the mesh creator returns none.
                        string meshMaterial = this.scene.GetEngine().GetMeshCreator().GetMaterialForSubMeshOfMesh(this.staticGroup.MeshName, pieceIndex);
                        if (meshMaterial != null)
                        {
                            defaultMaterial = meshMaterial;
                        }
                        foreach (var entity in this.entities)
                        {
                            string materialName = ((object)material == null) ? defaultMaterial : ((LocalMaterial)material).A();
                            if (materialName != null)
                            {
                                // Each current copy gets the same material on that piece index.
                                entity.SetMaterial(pieceIndex, materialName);
                            }
                        }
                    }
                }
                // update
                this.scene.RaiseFrame();
            }
        }
        #endregion
        #region geometry source
        private struct PlacedPose
        {
            public readonly AldaLix.Vector3 Position;
            public readonly AldaLix.Quaternion Orientation2;
            public PlacedPose(AldaLix.Vector3 position, AldaLix.Quaternion orientation)
            {
                this.Position = position;
                this.Orientation2 = orientation;
            }
        }
        /// <summary>
        /// return the placements along the path at which the referenced object is rendered
        /// </summary>
        private IEnumerable<PlacedPose> GetPlacements()
        {
            //we do not do anything if there are not at least two point
            if (this.pathPoints != null && this.pathPoints.Count >= 2)
            {
                if (this.staticGroup != null)
                {
                    //positive distance
                    if (this.spacing > 0 && this.relativeScale > 0)
                    {
                        //determine distance to travel
                        double step = this.spacing * this.relativeScale;
                        // The step grows with relativeScale so scaled copies keep their relative
                        // spacing, and the first copy sits half a step in from the start.
                        Vector3 previous = this.pathPoints[0];
                        //begin at a percentage of the step to space items away from the line ends
                        double offset = step / 2.0;

                        IList<Vector3> points = this.pathPoints;
                        // Smoothing is redone each time placements are enumerated, because this
                        // method is a lazy iterator.
                        if (this.smoothPath)
                        {
                            //smooth the path first
                            CurveSmoother smoother = new CurveSmoother(false);
                            points = smoother.Smooth(this.pathPoints);
                        }

                        // Example: spacing 2 and scale 1 give step 2 and offset 1. On a 5-long
                        // segment copies land at 1 and 3; distance reaches 5, so offset carries 0.
                        // On a following 3-long segment they land at 0 and 2, and offset 1 carries
                        // onward.
                        for (int index = 1; index < points.Count; index++)
                        {
                            var current = points[index];
                            Vector3 segment = current - previous;
                            var direction = segment.NormalisedCopy;
                            double length = segment.Length;
                            double distance = offset;
                            //determine rotation of line orientation
                            var rotation = CameraGeometry.RotationFromDirection(segment);
                            while (distance < length)
                            {
                                Vector3 position = (previous + (direction * distance));
                                yield return new PlacedPose(position, rotation);
                                distance += step;
                            }
                            // The overshoot past the segment end carries into the next segment, so
                            // spacing stays even across corners.
                            offset = distance - length;
                            previous = current;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// geometry source
        /// </summary>
        private class OffsetPieceSourceData : IGeometryPieceSourceData, IDisposable
        {
            private readonly IGeometryPieceSourceData inner;
            private readonly RepeatedGeometrySource owner;
            private readonly int pieceIndex;

            public OffsetPieceSourceData(IGeometryPieceSourceData inner, int pieceIndex, RepeatedGeometrySource owner)
            {
                this.inner = inner;
                this.pieceIndex = pieceIndex;
                this.owner = owner;
            }
            public AldaLix.GeometryType Type
            {
                get
                {
                    return this.inner.Type;
                }
            }
            public string MaterialName
            {
                get
                {
                    // A material assigned through SetMaterial overrides the inner piece's
                    // material.
                    string materialName = this.owner.GetMaterialName(this.pieceIndex);
                    if (materialName != null)
                    {
                        return materialName;
                    }
                    return this.inner.MaterialName;
                }
            }
            public int NumVertices
            {
                get
                {
                    // Counts come from a separate walk of the placements, so they match the
                    // streams only if path and parameters do not change in between.
                    return this.owner.GetPlacements().Count<PlacedPose>() * this.inner.NumVertices;
                }
            }
            public IEnumerable<PNTCVert> Vertices
            {
                get
                {
                    foreach (var placement in this.owner.GetPlacements())
                    {
                        var position = placement.Position;
                        var orientation = placement.Orientation2;
                        var transform = new Matrix4();
                        // The mesh is scaled by relativeScale here, as picking also does.
                        transform.MakeTransform(position, Vector3.UNIT_SCALE * this.owner.relativeScale, orientation);

                        foreach (var vertex in this.inner.Vertices)
                        {
                            var placed = vertex;
                            placed.Position = transform.TransformAffine(placed.Position);
                            // Normals are rotated only; since relativeScale is uniform, rotation
                            // alone keeps them matching the scaled surface.
                            placed.Normal = orientation * placed.Normal;
                            yield return placed;
                        }
                    }
                }
            }
            public int NumTangents
            {
                get
                {
                    return 0;
                }
            }
            public IEnumerable<Vector4> Tangents
            {
                get
                {
                    return Enumerable.Empty<Vector4>();
                }
            }

            public int NumSkeletalVertices
            {
                get
                {
                    return 0;
                }
            }
            public IEnumerable<AldaLix.SkeletalVert> SkeletalVertices
            {
                get
                {
                    return null;
                }
            }
            public int NumIndices
            {
                get
                {
                    return this.owner.GetPlacements().Count() * this.inner.NumIndices;
                }
            }
            public IEnumerable<ushort> Indices
            {
                get
                {
                    // Each copy's indices are shifted by the vertices emitted before it, so with 4
                    // vertices per piece the third copy adds 8. The sum is cast to ushort, so this
                    // holds only while placements times NumVertices stays within 65536.
                    int vertexOffset = 0;
                    foreach (var placement in this.owner.GetPlacements())
                    {
                        foreach (var index in this.inner.Indices)
                        {
                            yield return (ushort)(index + vertexOffset);
                        }
                        vertexOffset += this.inner.NumVertices;
                    }
                }
            }
            /// <summary>
            /// Index-based access reads the inner piece directly, without any placement transform
            /// or offset.
            /// </summary>
            public ushort GetIndex(int index)
            {
                return this.inner.GetIndex(index);
            }
            public AldaLix.PNTCVert GetVertex(int index)
            {
                return this.inner.GetVertex(index);
            }
            public void Dispose()
            {
                ((IDisposable)this.inner).Dispose();
            }
        }
        private class OffsetPieceSource : IGeometryPieceSource
        {
            private readonly int pieceIndex;
            private readonly IGeometryPieceSource inner;
            private readonly RepeatedGeometrySource owner;
            public OffsetPieceSource(IGeometryPieceSource inner, int pieceIndex, RepeatedGeometrySource owner)
            {
                this.inner = inner;
                this.pieceIndex = pieceIndex;
                this.owner = owner;
            }
            /// <summary>
            /// Each call opens new inner data and wraps it; disposing the wrapper disposes that
            /// inner data.
            /// </summary>
            public IGeometryPieceSourceData OpenData()
            {
                IGeometryPieceSourceData data = this.inner.OpenData();
                return new OffsetPieceSourceData(data, this.pieceIndex, this.owner);
            }
        }
        private delegate bool PoseFilter(Vector3 p0, Quaternion p1);
        public IEnumerable<IGeometryPieceSource> Pieces
        {
            get
            {
                int index = 0;
                // The running index is the key looked up in materialAssignments, so the piece
                // order here must line up with the indices FindPieceIndex returns.
                foreach (var piece in this.staticGroup.Pieces)
                {
                    yield return new OffsetPieceSource(piece, index, this);
                    index++;
                }
            }
        }
        public IEnumerable<IGeometryAnimationSource> Animations
        {
            get
            {
                // The repeated geometry offers no animations or skeleton: these members return
                // null, and the piece data reports no tangents or skeletal vertices.
                return null;
            }
        }
        public ushort[] BoneHierarchy
        {
            get
            {
                return null;
            }
        }
        public SkeletonBonePosition[] BoneBindingPose
        {
            get
            {
                return null;
            }
        }
        #endregion
    }
}
