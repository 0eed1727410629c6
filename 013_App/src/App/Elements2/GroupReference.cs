/*
 * Places one instance of a static group's shared mesh in the scene through its own scene node and
 * entity, with its own position, scale and orientation. Assigning StaticFormation takes a
 * reference on the new group and acquires its mesh from the overlay layer to build the entity. It
 * then releases the previous group, handing its mesh back when the last reference goes. Per-piece
 * material overrides are applied to the entity and also reported through Pieces, so a containing
 * group that merges this reference keeps them. Hit tests delegate to the group.
 */
using System;
using OgreBindingInterfaces;
using AldaLix;
using System.Collections.Generic;
using App.ModelHelper;
using App.ChartHosting;

namespace App.Elements2
{
    internal class GroupReference : Displays.IDisplayStaticFormation, IDrawingElement, SceneDisplay.ISceneObject, SceneDisplay.IStaticnessDestroyable, IMaterialAssigner, IGeometrySource
    {
        /// <summary>
        /// Shared by all instances to give each scene node a distinct name.
        /// </summary>
        private static int instanceCounter;
        private OgreBindingInterfaces.IOgreSceneNode sceneNode;
        private SceneDisplay display;
        /// <summary>
        /// Entity of the current mesh on the scene node; it is replaced whenever the mesh changes.
        /// </summary>
        private MeshObjectBase entity;
        /// <summary>
        /// Mesh the entity was built from; setting it to null forces a new entity on the next
        /// SetMesh.
        /// </summary>
        private MeshDefinition currentMesh;
        private readonly String name;
        private StaticGroup formation;
        private Vector3 ScaleValue { get; set; } = Vector3.UNIT_SCALE;
        private AldaLix.Quaternion orientation;
        private AldaLix.Vector3 PositionValue { get; set; } = Vector3.ZERO;
        private bool destroyed;
        /// <summary>
        /// Keyed by the submesh index that the formation's FindPieceIndex returns.
        /// </summary>
        private readonly Dictionary<int, MaterialBuilder> materialOverrides = new Dictionary<int, MaterialBuilder>();
        private AgentPopulations.IPositionedObject PositionedObject { get; set; }

        private static int NextInstanceId
        {
            get { return ++instanceCounter; }
        }

        public GroupReference(SceneDisplay sceneDisplay)
        {
            display = sceneDisplay;
            name = "GroupReference" + NextInstanceId;
            sceneNode = display.GetSceneManager().RootSceneNode.CreateChildSceneNode(name);
        }

        /// <summary>
        /// Does nothing once the scene node has been released. When the mesh changes, the old
        /// entity's query flags carry over to the new one (1 for the first entity), and the old
        /// entity is disposed before the new one is created.
        /// </summary>
        private void SetMesh(MeshDefinition mesh)
        {
            if (destroyed)
            {
                return;
            }
            if (currentMesh != mesh)
            {
                var queryFlags = 1u;
                if (entity != null)
                {
                    queryFlags = entity.QueryFlags;
                    entity.Dispose();
                    entity = null;
                }
                entity = mesh.CreateEntity(sceneNode);
                entity.QueryFlags = queryFlags;
                currentMesh = mesh;
            }
        }

        /// <summary>
        /// Setting a value that is not a StaticGroup clears the formation. The new group is
        /// referenced and its mesh acquired before the previous group is released. No reference is
        /// taken once destroyed, which lets Destroy drop its group through this setter without
        /// adding another.
        /// </summary>
        public IStaticFormation StaticFormation
        {
            get { return GetFormation(); }
            set
            {
                var group = value as StaticGroup;
                if ((object)formation != value)
                {
                    if (!destroyed && group != null)
                    {
                        group.AddReference();
                    }
                    var previous = formation;
                    formation = group;
                    if (materialOverrides.Count > 0)
                    {
                        // The entity carries the old overrides; a fresh one restores the defaults.
                        currentMesh = null;
                    }
                    materialOverrides.Clear();
                    if (formation != null)
                    {
                        SetMesh(display.GetOverlayLayer().AcquireMesh(formation));
                    }
                    // ReleaseReference returns true when this was the last holder, and only then
                    // is the mesh handed back.
                    if (previous != null && previous.ReleaseReference())
                    {
                        display.GetOverlayLayer().ReleaseMesh(previous);
                    }
                    display?.RaiseFrame();
                }
            }
        }

        internal StaticGroup GetFormation()
        {
            return formation;
        }

        /// <summary>
        /// The stored scale and orientation, not the node's, feed Scale and Orientation, which a
        /// containing StaticGroup uses to transform this reference's pieces.
        /// </summary>
        public void SetParameters(Vector3 scale, Vector3 direction)
        {
            ScaleValue = scale;
            orientation = CameraGeometry.RotationFromDirection(direction);
            if (sceneNode != null)
            {
                sceneNode.SetScale(ScaleValue);
                sceneNode.Orientation = orientation;
            }
        }

        public void SetSelected(bool selected)
        {
            display.RaiseFrame();
        }
        /// <summary>
        /// The redraw is skipped when the position has not changed.
        /// </summary>
        public void MoveTo(Vector3 position)
        {
            if (PositionValue != position)
            {
                PositionValue = position;
                if (sceneNode != null)
                {
                    sceneNode.Position = PositionValue;
                }
                display.RaiseFrame();
            }
        }
        /// <summary>
        /// destroyed is set first so later SetMesh calls do nothing; the entity is disposed before
        /// its node is detached and destroyed.
        /// </summary>
        private void ReleaseSceneNode()
        {
            destroyed = true;
            display?.UnregisterObject(this as SceneDisplay.ISceneObject);
            if (sceneNode != null)
            {
                entity?.Dispose();
                sceneNode.ParentSceneNode.RemoveChild(sceneNode);
                display.GetSceneManager().DestroySceneNode(sceneNode.Name);
            }
            sceneNode = null;
            entity = null;
        }
        /// <summary>
        /// Used when a StaticGroup absorbs this element. The scene node is removed and the group
        /// reference released, but the formation field is kept so the absorbing group can still
        /// read Pieces, Scale and Orientation.
        /// </summary>
        public void DestroyForStaticness()
        {
            ReleaseSceneNode();
            if (formation != null)
            {
                if (formation.ReleaseReference())
                {
                    display.GetOverlayLayer().ReleaseMesh(formation);
                }
            }
        }
        /// <summary>
        /// Unlike DestroyForStaticness, this clears the formation through the setter, which
        /// releases the group.
        /// </summary>
        public void Destroy()
        {
            ReleaseSceneNode();
            StaticFormation = null;
            display.RaiseFrame();
        }

        public AgentPopulations.IPositionedObject Object
        {
            get { return PositionedObject; }
            set { PositionedObject = value; }
        }

        public void SetUserLayerVisible(bool visible)
        {
            sceneNode.Visible = visible;
            display.RaiseFrame();
        }

        public string MoveableName
        {
            get { return name; }
        }

        public SceneDisplay.HitResult IntersectedBy(AldaLix.Ray ray, IOgreViewport viewport)
        {
            var group = GetFormation();
            return group != null ? group.IntersectRay(ray, viewport) : SceneDisplay.HitResult.NoHit;
        }

        /// <summary>
        /// Moves the scene node from its current parent to the given one.
        /// </summary>
        public void ReparentTo(OgreBindingInterfaces.IOgreSceneNode parent)
        {
            sceneNode.ParentSceneNode.RemoveChild(sceneNode);
            parent.AddChild(sceneNode);
        }

        public OgreBindingInterfaces.IOgreSceneNode ParentSceneNode
        {
            get { return sceneNode; }
        }

        public Vector3 Translation
        {
            get { return PositionValue; }
        }

        public Vector3 Scale
        {
            get { return ScaleValue; }
        }

        public AldaLix.Quaternion Orientation
        {
            get { return orientation; }
        }

        internal void UpdateSceneNode()
        {
            sceneNode?._update(false, true);
        }

        /// <summary>
        /// Returns null when the piece has no override, so callers can fall back to a default.
        /// </summary>
        private string GetMaterialOverride(int pieceIndex)
        {
            return materialOverrides.ContainsKey(pieceIndex) && materialOverrides[pieceIndex] != null ? materialOverrides[pieceIndex].GetMaterialName() : null;
        }

        /// <summary>
        /// Returns true only when the same builder is already stored for that index, meaning
        /// nothing needs to be applied. A null material removes the override and returns false, so
        /// the caller restores the default.
        /// </summary>
        private bool SetMaterialOverride(int pieceIndex, MaterialBuilder material)
        {
            if (material == null)
            {
                materialOverrides.Remove(pieceIndex);
            }
            else
            {
                if (materialOverrides.TryGetValue(pieceIndex, out MaterialBuilder existing) && existing == material)
                {
                    return true;
                }
                materialOverrides[pieceIndex] = material;
            }
            return false;
        }

        public void SetMaterial(IList<IDrawingElement> path, int index, IMaterial material)
        {
            ApplyMaterial(path, index, material, null);
            display.RaiseFrame();
        }

        /// <summary>
        /// A null group means this reference's own formation. The override is recorded even without
        /// an entity, but it is only pushed to the entity when the piece is found and the override
        /// has changed. Clearing an override uses the mesh's own submesh material, falling back to
        /// LitColorMaterial when that lookup gives null.
        /// </summary>
        private void ApplyMaterial(IList<IDrawingElement> path, int index, IMaterial material, StaticGroup group)
        {
            if (group == null)
            {
                group = formation;
            }
            if (path != null && group != null)
            {
                var pieceIndex = group.FindPieceIndex(path, index);
                if (pieceIndex != -1 && !SetMaterialOverride(pieceIndex, (MaterialBuilder)material) && entity != null)
                {
                    var defaultMaterial = MaterialNames.LitColorMaterial;
                    var meshMaterial = display.GetEngine().GetMeshCreator().GetMaterialForSubMeshOfMesh(group.MeshName, pieceIndex);
                    if (meshMaterial != null)
                    {
                        defaultMaterial = meshMaterial;
                    }
                    var materialName = material == null ? defaultMaterial : ((MaterialBuilder)material).GetMaterialName();
                    if (materialName != null)
                    {
                        entity.SetMaterial(pieceIndex, materialName);
                    }
                }
            }
        }

        #region IGeometrySorce
        /// <summary>
        /// Pieces pass through in the group's order with no vertex transform of their own, because
        /// the containing group applies this reference's transform. Each material name resolves to
        /// the override for that piece's position, or else to the default.
        /// </summary>
        public IEnumerable<IGeometryPieceSource> Pieces
        {
            get
            {
                var group = GetFormation();
                if (group != null)
                {
                    var index = 0;
                    foreach (var piece in group.Pieces)
                    {
                        // Copied because index keeps changing after the closure is created.
                        int pieceIndex = index;
                        Func<string, string> resolveMaterialName = defaultName =>
                        {
                            var overrideName = GetMaterialOverride(pieceIndex);
                            return overrideName ?? defaultName;
                        };
                        yield return new TransformedPiece(piece, null, resolveMaterialName);
                        ++index;
                    }
                }
            }
        }

        /// <summary>
        /// No animation or skeleton data is provided.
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

        #endregion

    }
}
