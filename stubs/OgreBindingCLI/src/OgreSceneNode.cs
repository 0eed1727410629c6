// Stand-in for the Ogre renderer plug-in (OgreBindingCLI.dll): the scene graph. Scene nodes hold their
// parent, children, position, orientation and scale and the objects attached to them; entities, manual
// objects, billboard sets and instanced entities keep their bounds in their node's space, so queries can
// find them in world space. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using AldaLix;
using OgreBindingInterfaces;

namespace OgreBindingCLI
{
    internal sealed class OgreSceneNode : IOgreSceneNode
    {
        private readonly OgreSceneManager manager;
        private readonly List<OgreSceneNode> children = new List<OgreSceneNode>();
        private readonly List<OgreMoveableObject> attached = new List<OgreMoveableObject>();
        private Quaternion orientation = Quaternion.IDENTITY;
        private Vector3 scale = Vector3.UNIT_SCALE;

        public OgreSceneNode(OgreSceneManager manager, string name)
        {
            this.manager = manager;
            Name = name;
        }

        public string Name { get; }

        public IOgreSceneNode ParentSceneNode => Parent;

        internal OgreSceneNode Parent { get; private set; }

        internal bool IsVisible { get; private set; } = true;

        internal IEnumerable<OgreSceneNode> Children => children;

        internal IEnumerable<OgreMoveableObject> Attached => attached;

        public IOgreSceneNode CreateChildSceneNode() => CreateChildSceneNode(manager.NextNodeName());

        public IOgreSceneNode CreateChildSceneNode(string name)
        {
            var child = manager.AddNode(name);
            AddChild(child);
            return child;
        }

        public void AddChild(IOgreSceneNode child)
        {
            var node = (OgreSceneNode)child;
            if (node.Parent != null)
                throw new InvalidOperationException("Node '" + node.Name + "' already has a parent.");
            node.Parent = this;
            children.Add(node);
        }

        public void RemoveChild(IOgreSceneNode child)
        {
            var node = (OgreSceneNode)child;
            if (children.Remove(node))
                node.Parent = null;
        }

        internal void Detach()
        {
            Parent?.RemoveChild(this);
        }

        private void Attach(OgreMoveableObject item)
        {
            if (item.Node != null)
                throw new InvalidOperationException("The object is already attached to node '" + item.Node.Name + "'.");
            item.Node = this;
            attached.Add(item);
        }

        internal void Detach(OgreMoveableObject item)
        {
            if (attached.Remove(item))
                item.Node = null;
        }

        public void AttachObject(IOgreEntity entity) => Attach((OgreMoveableObject)entity);

        public void DetachObject(IOgreEntity entity) => Detach((OgreMoveableObject)entity);

        public void AttachObject(IOgreManualObject entity) => Attach((OgreMoveableObject)entity);

        public void DetachObject(IOgreManualObject entity) => Detach((OgreMoveableObject)entity);

        public void AttachObject(IOgreBillboardSet entity) => Attach((OgreMoveableObject)entity);

        public void DetachObject(IOgreBillboardSet entity) => Detach((OgreMoveableObject)entity);

        public void AttachObject(IOgreInstancedEntity entity) => Attach((OgreMoveableObject)entity);

        public void DetachObject(IOgreInstancedEntity entity) => Detach((OgreMoveableObject)entity);

        public void DetachAllObjects()
        {
            foreach (OgreMoveableObject item in attached)
                item.Node = null;
            attached.Clear();
        }

        public Quaternion Orientation
        {
            set { orientation = value; }
        }

        internal Quaternion LocalOrientation => orientation;

        internal Vector3 LocalScale => scale;

        public void ResetOrientation()
        {
            orientation = Quaternion.IDENTITY;
        }

        public Vector3 Position { get; set; }

        public void SetScale(Vector3 scale)
        {
            this.scale = scale;
        }

        /// <summary>The world transform: the parent's applied to this node's scale, rotation and position.</summary>
        public Quaternion _getDerivedOrientation() => Parent == null ? orientation : Parent._getDerivedOrientation() * orientation;

        public Vector3 _getDerivedScale() => Parent == null ? scale : Parent._getDerivedScale() * scale;

        public Vector3 _getDerivedPosition() =>
            Parent == null ? Position : Parent._getDerivedOrientation() * (Parent._getDerivedScale() * Position) + Parent._getDerivedPosition();

        /// <summary>A point in this node's space, in world space.</summary>
        internal Vector3 ToWorld(Vector3 local) => _getDerivedOrientation() * (_getDerivedScale() * local) + _getDerivedPosition();

        public bool IsSameNode(IOgreSceneNode node) => ReferenceEquals(this, node);

        public int NumChildren() => children.Count;

        public IOgreSceneNode GetSceneNodeChild(int index) => children[index];

        public int NumAttachedObjects() => attached.Count;

        public IOgreMoveableObject GetAttachedObject(int index) => attached[index];

        public IOgreEntity GetAttachedEntity(int index) => attached[index] as IOgreEntity;

        /// <summary>Derived values are worked out when asked for, so there is nothing to bring up to date.</summary>
        public void _update(bool bUpdateChildren, bool bParentHasChanged)
        {
        }

        /// <summary>Shows or hides the objects of this node and of all below it.</summary>
        public bool Visible
        {
            set
            {
                IsVisible = value;
                foreach (OgreMoveableObject item in attached)
                    item.Visible = value;
                foreach (OgreSceneNode child in children)
                    child.Visible = value;
            }
        }

        /// <summary>Whether this node hangs under the scene's root.</summary>
        internal bool InScene => Parent == null ? ReferenceEquals(this, manager.RootSceneNode) : Parent.InScene;
    }

    /// <summary>What every attachable object holds: its node, flags, visibility and its bounds in its node's space.</summary>
    internal abstract class OgreMoveableObject : IOgreMoveableObject
    {
        protected OgreMoveableObject(string name, uint visibilityFlags)
        {
            Name = name;
            VisibilityFlags = visibilityFlags;
        }

        public string Name { get; }

        internal OgreSceneNode Node { get; set; }

        public IOgreSceneNode ParentSceneNode => Node;

        /// <summary>The bounds in the node's space; null when the object has no extent.</summary>
        internal abstract AxisAlignedBox LocalBounds { get; }

        internal bool IsVisible { get; private set; } = true;

        /// <summary>The corners of the local bounds carried into world space; a null box while detached or empty.</summary>
        public AxisAlignedBox GetWorldBoundingBox(bool bDerive)
        {
            var box = new AxisAlignedBox();
            AxisAlignedBox local = LocalBounds;
            if (Node == null || local == null || local.IsNull)
                return box;
            foreach (Vector3 corner in local.GetAllCorners())
                box.Merge(Node.ToWorld(corner));
            return box;
        }

        public uint QueryFlags { get; set; } = uint.MaxValue;

        public uint VisibilityFlags { get; set; }

        public void AddVisibilityFlags(uint flags)
        {
            VisibilityFlags |= flags;
        }

        public void RemoveVisibilityFlags(uint flags)
        {
            VisibilityFlags &= ~flags;
        }

        public bool Visible
        {
            set { IsVisible = value; }
        }

        public byte RenderQueueGroup { set; get; } = 50;

        public bool CastShadows { set; get; }
    }

    internal sealed class OgreEntity : OgreMoveableObject, IOgreEntity
    {
        private readonly OgreMesh mesh;
        private readonly List<OgreSubEntity> subEntities = new List<OgreSubEntity>();
        private readonly Dictionary<object, IOgreEntityRenderingListener> listeners = new Dictionary<object, IOgreEntityRenderingListener>();
        private string materialName;

        public OgreEntity(string name, OgreMesh mesh, uint visibilityFlags) : base(name, visibilityFlags)
        {
            this.mesh = mesh;
        }

        public string MeshName => mesh.Name;

        internal override AxisAlignedBox LocalBounds => mesh.Bounds;

        /// <summary>One per sub-mesh of the mesh as loaded, with the sub-mesh's material unless the entity was given one.</summary>
        private List<OgreSubEntity> SubEntities
        {
            get
            {
                List<string> materials = mesh.SubMeshMaterials;
                while (subEntities.Count < materials.Count)
                    subEntities.Add(new OgreSubEntity { MaterialName = materialName ?? materials[subEntities.Count] });
                return subEntities;
            }
        }

        public void SetMaterialName(string materialName)
        {
            this.materialName = materialName;
            foreach (OgreSubEntity sub in subEntities)
                sub.MaterialName = materialName;
        }

        public void _initialise(bool bForceReinitialise)
        {
        }

        public int NumSubEntities => SubEntities.Count;

        public IOgreSubEntity GetSubEntity(int index) => SubEntities[index];

        public object SetRenderingListener(IOgreEntityRenderingListener listener)
        {
            object handle = new object();
            listeners[handle] = listener;
            return handle;
        }

        public void ClearRenderingListener(object handle)
        {
            listeners.Remove(handle);
        }

        internal bool HasRenderingListeners => listeners.Count > 0;

        internal void NotifyRendering(IOgreCamera camera)
        {
            foreach (IOgreEntityRenderingListener listener in listeners.Values.ToList())
                listener.ObjectRendering(camera);
        }

        public string AnimationName { get; private set; }

        public void SetAnimation(string animationName, double timeOffsetInSeconds, bool bLoop)
        {
            AnimationName = animationName;
        }
    }

    internal sealed class OgreSubEntity : IOgreSubEntity
    {
        public string MaterialName { get; set; }
    }

    /// <summary>Geometry built section by section; its bounds are those of the positions given, unless set.</summary>
    internal sealed class OgreManualObject : OgreMoveableObject, IOgreManualObject
    {
        private sealed class Section
        {
            public string Material;
            public OgreRenderOperation Operation;
            public readonly List<Vector3> Positions = new List<Vector3>();
            public readonly List<int> Indices = new List<int>();
        }

        private readonly List<Section> sections = new List<Section>();
        private Section current;
        private AxisAlignedBox explicitBounds;

        public OgreManualObject(string name, uint visibilityFlags) : base(name, visibilityFlags)
        {
        }

        internal override AxisAlignedBox LocalBounds
        {
            get
            {
                if (explicitBounds != null)
                    return explicitBounds;
                var box = new AxisAlignedBox();
                foreach (Vector3 position in sections.SelectMany(s => s.Positions))
                    box.Merge(position);
                return box;
            }
        }

        public bool Dynamic { set; get; }

        public void EstimateVertexCount(int estimate)
        {
        }

        public void EstimateIndexCount(int estimate)
        {
        }

        public void Begin(string materialName) => Begin(materialName, OgreRenderOperation.TriangleList);

        public void Begin(string materialName, OgreRenderOperation operation)
        {
            if (current != null)
                throw new InvalidOperationException("A section is already begun.");
            current = new Section { Material = materialName, Operation = operation };
            sections.Add(current);
        }

        public void BeginUpdate(int index)
        {
            if (current != null)
                throw new InvalidOperationException("A section is already begun.");
            current = sections[index];
            current.Positions.Clear();
            current.Indices.Clear();
        }

        private Section Current => current ?? throw new InvalidOperationException("No section is begun.");

        public void Position(Vector3 pos) => Current.Positions.Add(pos);

        public void Position(double x, double y, double z) => Position(new Vector3(x, y, z));

        public void Colour(ColourValue c)
        {
        }

        public void TextureCoord(double u, double v)
        {
        }

        public void Normal(Vector3 normal)
        {
        }

        public void Index(int i) => Current.Indices.Add(i);

        public void Triangle(int i0, int i1, int i2)
        {
            Index(i0);
            Index(i1);
            Index(i2);
        }

        public void End()
        {
            if (current == null)
                throw new InvalidOperationException("No section is begun.");
            current = null;
            explicitBounds = null;
        }

        public int NumSections => sections.Count;

        public void SetMaterialName(int index, string materialName)
        {
            sections[index].Material = materialName;
        }

        public AxisAlignedBox BoundingBox
        {
            set { explicitBounds = value; }
        }

        public bool IsAttached => Node != null;
    }

    /// <summary>Camera-facing quads; its bounds are those set, else those of its billboards.</summary>
    internal sealed class OgreBillboardSet : OgreMoveableObject, IOgreBillboardSet
    {
        private readonly List<OgreBillboard> billboards = new List<OgreBillboard>();
        private AxisAlignedBox explicitBounds;
        private double defaultWidth = 100, defaultHeight = 100;

        public OgreBillboardSet(string name, uint visibilityFlags) : base(name, visibilityFlags)
        {
        }

        internal override AxisAlignedBox LocalBounds
        {
            get
            {
                if (explicitBounds != null)
                    return explicitBounds;
                var box = new AxisAlignedBox();
                foreach (OgreBillboard billboard in billboards)
                {
                    double half = Math.Max(billboard.Width ?? defaultWidth, billboard.Height ?? defaultHeight) / 2;
                    box.Merge(billboard.Place - new Vector3(half));
                    box.Merge(billboard.Place + new Vector3(half));
                }
                return box;
            }
        }

        public IOgreBillboard CreateBillboard(Vector3 position)
        {
            var billboard = new OgreBillboard { Position = position };
            billboards.Add(billboard);
            return billboard;
        }

        public void RemoveBillboard(IOgreBillboard billboard)
        {
            billboards.Remove((OgreBillboard)billboard);
        }

        public string MaterialName { set; get; }

        public void SetBounds(AxisAlignedBox bbox, double radius)
        {
            explicitBounds = bbox;
        }

        public void SetDefaultDimensions(double x, double y)
        {
            defaultWidth = x;
            defaultHeight = y;
        }

        public int BillboardCount => billboards.Count;
    }

    internal sealed class OgreBillboard : IOgreBillboard
    {
        internal Vector3 Place;
        internal double? Width, Height;

        public void SetDimensions(double x, double y)
        {
            Width = x;
            Height = y;
        }

        public System.Drawing.Color Color { set; get; }

        public Vector3 Position
        {
            set { Place = value; }
        }
    }

    internal sealed class OgreInstanceManager : IOgreInstanceManager
    {
        public OgreInstanceManager(string name, OgreMesh mesh, int subMeshIndex)
        {
            Name = name;
            Mesh = mesh;
            SubMeshIndex = subMeshIndex;
        }

        public string Name { get; }

        internal OgreMesh Mesh { get; }

        internal int SubMeshIndex { get; }
    }

    /// <summary>An instance of an instance manager's mesh; one that shares another's transforms follows its animation.</summary>
    internal sealed class OgreInstancedEntity : OgreMoveableObject, IOgreInstancedEntity
    {
        private readonly OgreInstanceManager manager;
        private readonly List<OgreInstancedEntity> subordinates = new List<OgreInstancedEntity>();

        public OgreInstancedEntity(string name, string materialName, OgreInstanceManager manager, uint visibilityFlags) : base(name, visibilityFlags)
        {
            this.manager = manager;
            MaterialName = materialName;
        }

        internal string MaterialName { get; }

        internal string AnimationName { get; private set; }

        internal override AxisAlignedBox LocalBounds => manager.Mesh.Bounds;

        public void ShareTransformsWith(IOgreInstancedEntity subordinate)
        {
            var entity = (OgreInstancedEntity)subordinate;
            subordinates.Add(entity);
            entity.AnimationName = AnimationName;
        }

        public void SetAnimation(string animationName, double timeOffsetInSeconds, bool bLoop)
        {
            AnimationName = animationName;
            foreach (OgreInstancedEntity entity in subordinates)
                entity.AnimationName = animationName;
        }
    }
}
