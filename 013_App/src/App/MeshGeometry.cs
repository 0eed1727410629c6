/*
 * Holds mesh geometry and adapts it into piece sources that consumers open for reading.
 * MeshGeometry wraps its vertex, skeletal-vertex and index lists so that any edit clears its
 * cached per-group bounds. ProvidedPieceSource and GeometrySource pull pieces from a scene object
 * through GetGeometryData, BufferedPieceSource serves lists it already holds, and
 * TransformedPieceSource wraps another source and maps vertices and material names as they are
 * read. MeshSkeletonData converts skeleton poses and frames into bone-location arrays.
 * GeometryBuffer holds one imported piece, and PenStyle gathers such pieces with an optional
 * skeleton, edits them, picks animations by speed, caches a scene definition keyed by a version
 * counter and round-trips everything through XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;

namespace App
{
    /// <summary>
    /// Keeps one mesh's buffers behind change-tracking wrappers, so that GetBounds can cache its
    /// boxes and rebuild them only after an edit.
    /// </summary>
    internal class MeshGeometry
    {
        public MeshGeometry()
        {
            // Each list is wrapped with this object as owner. Add, Insert, RemoveAt, Clear, a
            // successful Remove and an indexer set then call OnBuffersChanged, while reads and
            // enumeration do not.
            Vertices = new MeshGeometry.ChangeTrackingList<PNTCVert>(this, global::Resources.ListFactory.Create<PNTCVert>());
            SkeletalVertices = new MeshGeometry.ChangeTrackingList<SkeletalVert>(this, global::Resources.ListFactory.Create<SkeletalVert>());
            Indices = new MeshGeometry.ChangeTrackingList<UInt16>(this, global::Resources.ListFactory.Create<UInt16>());
        }

        /// <summary>
        /// Only clears the flag, and the next GetBounds call rebuilds every box. A change the
        /// wrapped lists do not see needs this call, or GetBounds keeps returning the old boxes.
        /// </summary>
        public void MarkBoundsDirty()
        {
            this.boundsValid = false;
        }

        /// <summary>
        /// The sender, which is the list that changed, is ignored: a change to any one of the three
        /// lists invalidates all the boxes.
        /// </summary>
        internal void OnBuffersChanged(object sender)
        {
            this.MarkBoundsDirty();
        }

        /// <summary>
        /// Splits the index list into consecutive groups of 1500 and builds one box per group from
        /// the positions those indices point to. For example, 3200 indices give 3200 / 1500 = 2
        /// with remainder 200, so 3 groups covering indices 0–1499, 1500–2999 and 3000–3199. With
        /// no indices the result is an empty list. The result is cached until boundsValid is
        /// cleared.
        /// </summary>
        private List<AxisAlignedBox> GetBounds()
        {
            if (!this.boundsValid)
            {
                // A new list replaces the old one rather than being refilled, so a list returned
                // by an earlier call keeps its old boxes.
                this.bounds = new List<AxisAlignedBox>();
                // Ceiling division: the remainder check adds one group for a partial last group.
                int num = this.Indices.Count / 1500;
                if (this.Indices.Count % 1500 != 0)
                {
                    num++;
                }

                for (int i = 0; i < num; i++)
                {
                    // The box is added to the list first and then grown by merging the positions
                    // of its group.
                    AxisAlignedBox axisAlignedBox = new AxisAlignedBox();
                    this.bounds.Add(axisAlignedBox);
                    // Math.Min stops the last group at the final index instead of running a full
                    // 1500.
                    for (int j = i * 1500; j < Math.Min(this.Indices.Count, (i + 1) * 1500); j++)
                    {
                        // Each index selects a vertex whose Position widens the box. Skeletal
                        // vertices play no part in the bounds.
                        axisAlignedBox.Merge(this.Vertices[(int)this.Indices[j]].Position);
                    }
                }

                this.boundsValid = true;
            }

            return this.bounds;
        }

        /// <summary>
        /// Returns the wrapping list itself, so edits that callers make through it still invalidate
        /// the bounds.
        /// </summary>
        public IList<PNTCVert> GetVertices()
        {
            return this.Vertices;
        }

        public IList<SkeletalVert> GetSkeletalVertices()
        {
            return this.SkeletalVertices;
        }

        public IList<UInt16> GetIndices()
        {
            return this.Indices;
        }

        public GeometryType GetPieceType()
        {
            return this.PieceType;
        }

        public void SetPieceType(GeometryType type)
        {
            this.PieceType = type;
        }

        public string GetMaterialName()
        {
            return this.MaterialName;
        }

        public void SetMaterialName(string name)
        {
            this.MaterialName = name;
        }

        /// <summary>
        /// False until the first GetBounds call, and false again after any change made through the
        /// wrapped lists.
        /// </summary>
        private bool boundsValid;

        private const int SmallGroupSize = 500;

        /// <summary>
        /// The group size that GetBounds uses when it splits the indices into boxes.
        /// </summary>
        private const int BoundsGroupSize = 1500;

        /// <summary>
        /// Set to a ChangeTrackingList by the constructor. A subclass that assigns a plain list
        /// here would stop the bounds from being invalidated.
        /// </summary>
        protected IList<PNTCVert> Vertices;

        protected IList<SkeletalVert> SkeletalVertices;

        protected IList<ushort> Indices;

        protected GeometryType PieceType;

        protected string MaterialName;

        /// <summary>
        /// Starts empty, so bounds is not null even before the first GetBounds call.
        /// </summary>
        private List<AxisAlignedBox> bounds = new List<AxisAlignedBox>();

        /// <summary>
        /// Forwards every IList member to the inner list and reports each mutating call to the
        /// owner after the inner call returns. If the inner call throws, no notification is sent.
        /// IsReadOnly reports false whatever the inner list says.
        /// </summary>
        protected class ChangeTrackingList<T0> : IList<T0>
        {
            public ChangeTrackingList(MeshGeometry owner, IList<T0> inner)
            {
                this.inner = inner;
                this.owner = owner;
            }

            private void NotifyChanged()
            {
                this.owner.OnBuffersChanged(this);
            }

            /// <summary>
            /// Returns 0 in every case: positions in this list start at zero.
            /// </summary>
            public int GetFirstIndex()
            {
                return 0;
            }

            public int IndexOf(T0 item)
            {
                return this.inner.IndexOf(item);
            }

            public void Insert(int index, T0 item)
            {
                this.inner.Insert(index, item);
                this.NotifyChanged();
            }

            public void RemoveAt(int index)
            {
                this.inner.RemoveAt(index);
                this.NotifyChanged();
            }

            /// <summary>
            /// A set notifies the owner even when the new value equals the old one.
            /// </summary>
            public T0 this[int index]
            {
                get
                {
                    return this.inner[index];
                }
                set
                {
                    this.inner[index] = value;
                    this.NotifyChanged();
                }
            }

            public void Add(T0 item)
            {
                this.inner.Add(item);
                this.NotifyChanged();
            }

            public void Clear()
            {
                this.inner.Clear();
                this.NotifyChanged();
            }

            public bool Contains(T0 item)
            {
                return this.inner.Contains(item);
            }

            public void CopyTo(T0[] array, int arrayIndex)
            {
                this.inner.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return this.inner.Count; }
            }

            public bool IsReadOnly { get { return false; } }

            /// <summary>
            /// Notifies the owner only when an item was actually removed, so a failed Remove keeps
            /// the bounds valid.
            /// </summary>
            public bool Remove(T0 item)
            {
                bool flag = this.inner.Remove(item);
                if (flag)
                    this.NotifyChanged();
                return flag;
            }

            /// <summary>
            /// Enumeration goes straight to the inner list and sends no notifications.
            /// </summary>
            public IEnumerator<T0> GetEnumerator()
            {
                return this.inner.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.inner.GetEnumerator();
            }

            private readonly IList<T0> inner;

            private readonly MeshGeometry owner;
        }
    }

    /// <summary>
    /// Takes a snapshot of one piece of a scene object in its constructor. The geometry is fetched
    /// into pooled lists and the vertices are transformed once, so later reads see fixed data.
    /// Dispose hands the lists back to ListPools, and the lists must not be read after that.
    /// </summary>
    internal class ProvidedPieceData : IGeometryPieceSourceData, IDisposable
    {
        public ProvidedPieceData(ChartHosting.SceneDisplay.ISceneObject sceneObject, int pieceIndex, Func<PNTCVert, PNTCVert> transform)
        {
            this.sceneObject = sceneObject;
            this.pieceIndex = pieceIndex;
            this.transform = transform;
            this.vertices = ListPools.RentVertexList();
            this.indices = ListPools.RentIndexList();
            // The scene object must implement IGeometrySource2. Otherwise the as cast gives null
            // and this call throws. The call fills the rented lists and returns the data whose
            // Kind and MaterialName back Type and MaterialName.
            this.data = (this.sceneObject as IGeometrySource2).GetGeometryData(this.pieceIndex, this.vertices, this.indices);
            // The transform runs once per vertex, in place, at construction. A null transform
            // leaves the vertices as fetched. Indices are not touched.
            if (this.transform != null)
                for (int i = 0; i < this.vertices.Count; i++)
                    this.vertices[i] = this.transform(this.vertices[i]);
        }

        public GeometryType Type { get { return this.data.Kind; } }

        public string MaterialName { get { return this.data.MaterialName; } }

        public int NumVertices
        {
            get { return this.vertices.Count; }
        }

        public IEnumerable<PNTCVert> Vertices
        {
            get { return this.vertices; }
        }

        /// <summary>
        /// This source carries no tangents and no skeletal vertices.
        /// </summary>
        public int NumTangents { get { return 0; } }
        public IEnumerable<Vector4> Tangents { get { return Enumerable.Empty<Vector4>(); } }

        public int NumSkeletalVertices
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Null rather than an empty sequence, so consumers must check NumSkeletalVertices before
        /// they enumerate.
        /// </summary>
        public IEnumerable<SkeletalVert> SkeletalVertices { get { return null; } }

        public int NumIndices
        {
            get { return this.indices.Count; }
        }

        public IEnumerable<ushort> Indices
        {
            get { return this.indices; }
        }

        public ushort GetIndex(int i)
        {
            return this.indices[i];
        }

        public PNTCVert GetVertex(int i)
        {
            return this.vertices[i];
        }

        /// <summary>
        /// Gives both rented lists back to the pool. Vertices, Indices, GetVertex and GetIndex must
        /// not be used after this.
        /// </summary>
        public void Dispose()
        {
            ListPools.ReturnIndexList(this.vertices);
            ListPools.ReturnIndexList(this.indices);
        }

        private readonly ChartHosting.SceneDisplay.ISceneObject sceneObject;

        private readonly int pieceIndex;

        private readonly Func<PNTCVert, PNTCVert> transform;

        private List<PNTCVert> vertices;

        private List<ushort> indices;

        private GeometryData data;
    }

    /// <summary>
    /// Holds only what is needed to fetch a piece. Each OpenData call queries the scene object
    /// again and rents new lists, so each returned data object must be disposed on its own.
    /// </summary>
    internal class ProvidedPieceSource : IGeometryPieceSource
    {
        public ProvidedPieceSource(ChartHosting.SceneDisplay.ISceneObject sceneObject, int pieceIndex, Func<PNTCVert, PNTCVert> transform)
        {
            this.sceneObject = sceneObject;
            this.pieceIndex = pieceIndex;
            this.transform = transform;
        }

        public IGeometryPieceSourceData OpenData()
        {
            return new ProvidedPieceData(this.sceneObject, this.pieceIndex, this.transform);
        }

        private readonly ChartHosting.SceneDisplay.ISceneObject sceneObject;

        private readonly int pieceIndex;

        private readonly Func<PNTCVert, PNTCVert> transform;
    }

    /// <summary>
    /// Wraps another data object and applies the transforms on every read rather than once.
    /// Vertices and GetVertex call vertexTransform each time, and MaterialName calls
    /// materialTransform each time. Counts, indices, tangents and skeletal vertices pass through
    /// unchanged. For example, enumerating Vertices twice runs the transform twice for each vertex.
    /// </summary>
    internal class TransformedPieceData : IGeometryPieceSourceData, IDisposable
    {
        public TransformedPieceData(IGeometryPieceSourceData source, Func<PNTCVert, PNTCVert> vertexTransform, Func<string, string> materialTransform)
        {
            this.source = source;
            this.vertexTransform = vertexTransform;
            this.materialTransform = materialTransform;
        }

        public GeometryType Type { get { return this.source.Type; } }

        public string MaterialName
        {
            get
            {
                // A null materialTransform passes the source's name through unchanged.
                if (this.materialTransform != null)
                    return this.materialTransform(this.source.MaterialName);
                return this.source.MaterialName;
            }
        }

        public int NumVertices
        {
            get { return this.source.NumVertices; }
        }

        /// <summary>
        /// This is an iterator, so nothing is read from the source until enumeration starts. The
        /// null check on the transform runs once per vertex.
        /// </summary>
        public IEnumerable<PNTCVert> Vertices
        {
            get
            {
                foreach (PNTCVert vertex in this.source.Vertices)
                {
                    if (this.vertexTransform != null)
                    {
                        yield return this.vertexTransform(vertex);
                    }
                    else
                    {
                        yield return vertex;
                    }
                }
            }
        }

        public int NumTangents { get { return this.source.NumTangents; } }

        public IEnumerable<Vector4> Tangents
        {
            get { return this.source.Tangents; }
        }

        public int NumSkeletalVertices
        {
            get { return this.source.NumSkeletalVertices; }
        }

        public IEnumerable<SkeletalVert> SkeletalVertices
        {
            get { return this.source.SkeletalVertices; }
        }

        public int NumIndices
        {
            get { return this.source.NumIndices; }
        }

        public IEnumerable<ushort> Indices
        {
            get { return this.source.Indices; }
        }

        public ushort GetIndex(int i)
        {
            return this.source.GetIndex(i);
        }

        /// <summary>
        /// Transforms only the requested vertex, so GetVertex(i) matches the i-th item of Vertices.
        /// </summary>
        public PNTCVert GetVertex(int i)
        {
            if (this.vertexTransform != null)
                return this.vertexTransform(this.source.GetVertex(i));
            return this.source.GetVertex(i);
        }

        /// <summary>
        /// Disposes the wrapped data, which therefore must implement IDisposable, or this cast
        /// throws InvalidCastException.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this.source).Dispose();
        }

        private readonly IGeometryPieceSourceData source;

        private readonly Func<PNTCVert, PNTCVert> vertexTransform;

        private readonly Func<string, string> materialTransform;
    }

    /// <summary>
    /// Each OpenData call opens the inner source and wraps its data, and disposing the wrapper
    /// disposes the inner data. Sources can be nested. For example, over a ProvidedPieceSource the
    /// provided transform runs once when the data is opened, and this source's vertexTransform runs
    /// on every read.
    /// </summary>
    internal class TransformedPieceSource : IGeometryPieceSource
    {
        public TransformedPieceSource(IGeometryPieceSource source, Func<PNTCVert, PNTCVert> vertexTransform, Func<string, string> materialTransform)
        {
            this.source = source;
            this.vertexTransform = vertexTransform;
            this.materialTransform = materialTransform;
        }

        public IGeometryPieceSourceData OpenData()
        {
            return new TransformedPieceData(this.source.OpenData(), this.vertexTransform, this.materialTransform);
        }

        private readonly IGeometryPieceSource source;

        private readonly Func<PNTCVert, PNTCVert> vertexTransform;

        private readonly Func<string, string> materialTransform;
    }

    /// <summary>
    /// Keeps its values as given. If frames is a lazy sequence, it is evaluated again on each
    /// enumeration of Frames.
    /// </summary>
    internal class MeshAnimation : IOgreMeshAnimation
    {
        public MeshAnimation(string name, double length, IEnumerable<OgreMeshAnimationFrame> frames)
        {
            this.name = name;
            this.length = length;
            this.frames = frames;
        }

        public string Name { get { return this.name; } }

        public double Length { get { return this.length; } }

        public IEnumerable<OgreMeshAnimationFrame> Frames { get { return this.frames; } }

        private string name;

        private double length;

        private IEnumerable<OgreMeshAnimationFrame> frames;
    }

    /// <summary>
    /// Converts skeleton data into bone-location arrays. The getters return null until SetSkeleton
    /// has run. Each AddAnimation call appends another animation, and nothing removes them.
    /// </summary>
    internal class MeshSkeletonData
    {
        public ushort[] GetBoneHierarchy()
        {
            return this.boneHierarchy;
        }

        public OgreMeshBoneLocation[] GetBindingPose()
        {
            return this.bindingPose;
        }

        public IEnumerable<IOgreMeshAnimation> GetAnimations()
        {
            return this.animations;
        }

        /// <summary>
        /// The hierarchy array is stored as given and shared with the caller, not copied. The pose
        /// is converted into a new array that keeps only the position and orientation of each bone.
        /// A null pose throws ArgumentNullException from the query.
        /// </summary>
        public void SetSkeleton(ushort[] hierarchy, SkeletonBonePosition[] pose)
        {
            this.boneHierarchy = hierarchy;
            this.bindingPose = (from position in pose
                select new OgreMeshBoneLocation { Position = position.Position, Orientation = position.Orientation }).ToArray<OgreMeshBoneLocation>();
        }

        public void AddAnimation(string name, double length, IEnumerable<SkeletonAnimationFrame> frames)
        {
            // The frame query is not run here. MeshAnimation stores the sequence itself, so each
            // enumeration of its Frames converts the frames again and sees any later changes to
            // the given frames.
            this.animations.Add(new MeshAnimation(name, length, from frame in frames
                select new OgreMeshAnimationFrame
                {
                    Time = frame.Time,
                    BoneLocations = (from position in frame.Positions
                        select new OgreMeshBoneLocation { Position = position.Position, Orientation = position.Orientation }).ToArray<OgreMeshBoneLocation>(),
                    BoneLocationsUsed = frame.PositionsUsed
                }));
        }

        private ushort[] boneHierarchy;

        private OgreMeshBoneLocation[] bindingPose;

        private List<IOgreMeshAnimation> animations = new List<IOgreMeshAnimation>();
    }

    /// <summary>
    /// Adapts an IGeometrySource2 to IGeometrySource. Each geometry becomes a BufferedPieceSource,
    /// and the adapter reports no skeleton and no animations.
    /// </summary>
    internal class GeometrySource : IGeometrySource
    {
        public GeometrySource(IGeometrySource2 source)
        {
            this.source = source;
        }

        /// <summary>
        /// This is an iterator: each piece is fetched only when the consumer moves on to it, and
        /// NumberOfGeometry is read again at every step.
        /// </summary>
        public IEnumerable<IGeometryPieceSource> Pieces
        {
            get
            {
                for (int i = 0; i < this.source.NumberOfGeometry; i++)
                {
                    IList<PNTCVert> list = null;
                    IList<ushort> list2 = null;
                    GeometryData data = GeometryData.Empty;
                    // If the source also implements ChartHosting.IGeometrySource2, the out
                    // overload may hand back lists of its own. If either comes back null, both
                    // lists are replaced by new ones filled through the plain overload, whose data
                    // also replaces what the first call returned.
                    ChartHosting.IGeometrySource2 directSource = this.source as ChartHosting.IGeometrySource2;
                    if (directSource != null)
                        data = directSource.GetGeometryData(i, out list, out list2);
                    if (list == null || list2 == null)
                    {
                        list = new List<PNTCVert>();
                        list2 = new List<ushort>();
                        data = this.source.GetGeometryData(i, list, list2);
                    }

                    // The lists go into the piece without being copied.
                    yield return new BufferedPieceSource(list, list2, data);
                }
            }
        }

        public IEnumerable<IGeometryAnimationSource> Animations
        {
            get { return Enumerable.Empty<IGeometryAnimationSource>(); }
        }

        /// <summary>
        /// There is no skeleton here, so both skeleton members return null.
        /// </summary>
        public ushort[] BoneHierarchy { get { return null; } }

        public SkeletonBonePosition[] BoneBindingPose { get { return null; } }

        private readonly IGeometrySource2 source;
    }

    /// <summary>
    /// Keeps the lists and the data. Every OpenData call returns a view over the same lists, so
    /// changes to them show in every view.
    /// </summary>
    internal class BufferedPieceSource : IGeometryPieceSource
    {
        public BufferedPieceSource(IList<PNTCVert> vertices, IList<ushort> indices, GeometryData data)
        {
            this.vertices = vertices;
            this.indices = indices;
            this.data = data;
        }

        public IGeometryPieceSourceData OpenData()
        {
            return new BufferedPieceData(this.vertices, this.indices, this.data);
        }

        private readonly IList<PNTCVert> vertices;

        private readonly IList<ushort> indices;

        private readonly GeometryData data;
    }

    /// <summary>
    /// A view over lists it does not own. The counts treat a null list as empty, but Vertices and
    /// Indices return a null list as is, and GetVertex and GetIndex index into it directly. Dispose
    /// has nothing to release.
    /// </summary>
    internal class BufferedPieceData : IGeometryPieceSourceData, IDisposable
    {
        public BufferedPieceData(IList<PNTCVert> vertices, IList<ushort> indices, GeometryData data)
        {
            this.vertices = vertices;
            this.indices = indices;
            this.data = data;
        }

        public GeometryType Type { get { return this.data.Kind; } }

        public string MaterialName { get { return this.data.MaterialName; } }

        public int NumVertices
        {
            get
            {
                IList<PNTCVert> list = this.vertices;
                if (list == null)
                {
                    return 0;
                }

                return list.Count;
            }
        }

        public IEnumerable<PNTCVert> Vertices
        {
            get { return this.vertices; }
        }

        public int NumTangents { get { return 0; } }

        public IEnumerable<Vector4> Tangents { get { return Enumerable.Empty<Vector4>(); } }

        public int NumSkeletalVertices
        {
            get { return 0; }
        }

        public IEnumerable<SkeletalVert> SkeletalVertices { get { return null; } }

        public int NumIndices
        {
            get
            {
                IList<ushort> list = this.indices;
                if (list == null)
                {
                    return 0;
                }

                return list.Count;
            }
        }

        public IEnumerable<ushort> Indices
        {
            get { return this.indices; }
        }

        public void Dispose()
        {
        }

        public ushort GetIndex(int i)
        {
            return this.indices[i];
        }

        public PNTCVert GetVertex(int i)
        {
            return this.vertices[i];
        }

        private readonly IList<PNTCVert> vertices;

        private readonly IList<ushort> indices;

        private readonly GeometryData data;
    }

    /// <summary>
    /// Pairs a drawing element with an offset. The fields are readonly, so a value never changes
    /// after construction.
    /// </summary>
    internal struct PlacedReference
    {
        public PlacedReference(IDrawingElement handle, Vector3 offset)
        {
            this.Handle = handle;
            this.Offset = offset;
        }

        /// <summary>
        /// Has no element and a zero offset.
        /// </summary>
        public static readonly PlacedReference Empty = new PlacedReference(null, Vector3.ZERO);

        public readonly IDrawingElement Handle;

        public readonly Vector3 Offset;
    }
}

namespace Displays
{
    /// <summary>
    /// One piece of imported geometry: its vertices, skeletal vertices, 16-bit indices, the kind
    /// of primitive they make and the material it is drawn with. Importers fill the lists in
    /// place; a piece holds at most 65535 vertices, as its indices are ushort.
    /// </summary>
    internal class GeometryBuffer : IGeometryPieceSource
    {
        /// <summary>
        /// Only the material is set here. All the lists start null, and GeometryType keeps its
        /// default until an importer fills them.
        /// </summary>
        public GeometryBuffer(MaterialBase material)
        {
            Material = material;
        }

        public IList<PNTCVert> Vertices;

        public IList<SkeletalVert> SkeletalVertices;

        /// <summary>
        /// Tangents are kept here, but neither ByteCount nor OpenData reads them.
        /// </summary>
        public IList<Vector4> Tangents;

        public IList<ushort> Indices;

        public GeometryType GeometryType;

        public MaterialBase Material;

        /// <summary>
        /// EgN, Egn, CWb and CWB read and write the same fields as Vertices, Indices, GeometryType
        /// and Material.
        /// </summary>
        public IList<PNTCVert> EgN { get { return Vertices; } set { Vertices = value; } }

        public IList<ushort> Egn { get { return Indices; } set { Indices = value; } }

        public GeometryType CWb { get { return GeometryType; } set { GeometryType = value; } }

        public MaterialBase CWB { get { return Material; } set { Material = value; } }

        /// <summary>
        /// The memory the piece's buffers take: each vertex and skeletal vertex at its structure's
        /// size, each index 2 bytes.
        /// </summary>
        public int ByteCount
        {
            // Marshal.SizeOf gives the unmanaged size of each structure, and null lists count as
            // zero. For example, 100 vertices, no skeletal vertices and 300 indices give 100 ×
            // SizeOf(PNTCVert) + 600.
            get
            {
                int byteCount = 0;
                if (Vertices != null)
                {
                    byteCount += Vertices.Count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(PNTCVert));
                }

                if (SkeletalVertices != null)
                {
                    byteCount += SkeletalVertices.Count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(SkeletalVert));
                }

                if (Indices != null)
                {
                    byteCount += Indices.Count * sizeof(ushort);
                }

                return byteCount;
            }
        }

        /// <summary>
        /// The piece's lists are shared with the data object, not copied.
        /// </summary>
        public IGeometryPieceSourceData OpenData()
        {
            // Only the vertices, the indices, the material name and the type reach the data.
            // BufferedPieceData reports zero tangents and zero skeletal vertices. A null material
            // gives a null material name.
            return new App.BufferedPieceData(Vertices, Indices, new App.GeometryData(Material != null ? Material.Name : null, GeometryType));
        }
    }
}

namespace AgentPopulations
{
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using Displays;
    using Parsing;
    using Presentation;

    /// <summary>
    /// The geometry an import gives: its pieces (Buffers), each with its own vertices, indices and
    /// material, and an optional skeleton with the animations drawn on it. Graphics draw it through
    /// a definition made for their scene; the version moves on each change so that cached sizes
    /// are refreshed.
    /// </summary>
    internal class PenStyle : IGeometrySource
    {
        /// <summary>
        /// These are the element names of the XML format. Read and ReadPiece match the same names,
        /// so renaming one makes files written earlier unreadable.
        /// </summary>
        private const string GeometryElement = "GeometryData";
        private const string PieceElement = "Piece";
        private const string VerticesElement = "Vertices";
        private const string SkeletalVerticesElement = "SkeletalVertices";
        private const string IndicesElement = "Indices";

        /// <summary>
        /// Starts at 0 and is raised by RemoveAnimation, ReduceBones and Rotate.
        /// </summary>
        private int version;
        /// <summary>
        /// The scene and the definition that GetDefinition cached for it.
        /// </summary>
        private IModelScene definitionScene;
        private DefinitionBase definition;
        /// <summary>
        /// -1 cannot match version, which starts at 0 and only goes up, so the first GetDefinition
        /// call builds a definition.
        /// </summary>
        private int definitionVersion = -1;

        public PenStyle(List<GeometryBuffer> buffers) : this(buffers, null)
        {
        }

        public PenStyle(List<GeometryBuffer> buffers, Skeleton skeleton)
        {
            // A null list becomes an empty one, so Buffers is never null.
            Buffers = buffers ?? new List<GeometryBuffer>();
            HtT = skeleton;
        }

        /// <summary>
        /// The pieces of the geometry.
        /// </summary>
        public List<GeometryBuffer> Buffers { get; }

        /// <summary>
        /// The skeleton and its animations; null for geometry without one.
        /// </summary>
        public Skeleton HtT { get; set; }

        /// <summary>
        /// An animation as a graphic plays it against the speed of what it draws: the clip and the
        /// speed at which it shows its motion as recorded, the distance its root bone travels
        /// over its length.
        /// </summary>
        public struct AnimationClipSpeed
        {
            public readonly AnimationClip Clip;
            public readonly double Speed;

            public AnimationClipSpeed(AnimationClip clip)
            {
                Clip = clip;
                // Distance divided by length in seconds. A missing clip, or one with no positive
                // length, gets speed 0. For example, a clip that covers 3 units in 2 seconds has
                // speed 1.5.
                Speed = clip != null && clip.LengthInSeconds > 0 ? clip.GetDistance() / clip.LengthInSeconds : 0;
            }
        }

        /// <summary>
        /// The number of bones of the skeleton; 0 without one.
        /// </summary>
        public int GetBoneCount()
        {
            // Bones are counted by the length of the parent-index array.
            return HtT != null && HtT.ParentIndices() != null ? HtT.ParentIndices().Length : 0;
        }

        /// <summary>
        /// Removes the animation: the skeleton and the pieces' skeletal vertices.
        /// </summary>
        public void RemoveAnimation()
        {
            // The skeletal vertices go with the skeleton, because their bone indices point into
            // it.
            HtT = null;
            foreach (GeometryBuffer buffer in Buffers)
            {
                buffer.SkeletalVertices = null;
            }
            // Moving the version makes GetDefinition rebuild the definition on its next call.
            version++;
        }

        /// <summary>
        /// Readies imported geometry: a skeleton without any animation is removed with its
        /// skeletal vertices.
        /// </summary>
        public void PrepareImported()
        {
            if (HtT != null && !HasAnimation())
            {
                RemoveAnimation();
            }
        }

        /// <summary>
        /// One attempt to lower the bone count: the skeleton keeps only the bones some skeletal
        /// vertex gives a weight to (the others' motion passes to the kept descendants), and the
        /// skeletal vertices are renumbered to the kept bones.
        /// </summary>
        public void ReduceBones()
        {
            if (HtT == null || HtT.ParentIndices() == null)
            {
                return;
            }
            // Collects every bone that some vertex weights. An index whose weight is 0 or less
            // does not keep its bone.
            HashSet<ushort> used = new HashSet<ushort>();
            foreach (GeometryBuffer buffer in Buffers.Where(o => o.SkeletalVertices != null))
            {
                foreach (SkeletalVert vertex in buffer.SkeletalVertices)
                {
                    if (vertex.Weight0 > 0) used.Add(vertex.Index0);
                    if (vertex.Weight1 > 0) used.Add(vertex.Index1);
                    if (vertex.Weight2 > 0) used.Add(vertex.Index2);
                    if (vertex.Weight3 > 0) used.Add(vertex.Index3);
                }
            }
            // Indices at or beyond the bone count are dropped from the kept set.
            used.RemoveWhere(o => o >= HtT.ParentIndices().Length);
            // Returns with the version unchanged when no bone is weighted or when every bone
            // already is.
            if (used.Count == 0 || used.Count == HtT.ParentIndices().Length)
            {
                return;
            }
            Dictionary<ushort, ushort> indexMap;
            // The extraction fills indexMap from old bone indices to new ones, and the renumbering
            // below looks up each weighted index in it.
            HtT = HtT.ExtractSubskeleton(used, out indexMap);
            foreach (GeometryBuffer buffer in Buffers.Where(o => o.SkeletalVertices != null))
            {
                for (int i = 0; i < buffer.SkeletalVertices.Count; i++)
                {
                    SkeletalVert vertex = buffer.SkeletalVertices[i];
                    // Unweighted slots are set to bone 0 rather than mapped, because their old
                    // index may belong to a dropped bone and so have no entry in the map.
                    vertex.Index0 = vertex.Weight0 > 0 ? indexMap[vertex.Index0] : (ushort)0;
                    vertex.Index1 = vertex.Weight1 > 0 ? indexMap[vertex.Index1] : (ushort)0;
                    vertex.Index2 = vertex.Weight2 > 0 ? indexMap[vertex.Index2] : (ushort)0;
                    vertex.Index3 = vertex.Weight3 > 0 ? indexMap[vertex.Index3] : (ushort)0;
                    buffer.SkeletalVertices[i] = vertex;
                }
            }
            version++;
        }

        /// <summary>
        /// Turns the whole geometry by <paramref name="turn"/>: the pieces' vertices and normals,
        /// and, with a skeleton, the root bones in the bind pose and in every animation frame, so
        /// the skinned geometry turns with them.
        /// </summary>
        public void Rotate(Quaternion turn)
        {
            foreach (GeometryBuffer buffer in Buffers.Where(o => o.Vertices != null))
            {
                for (int i = 0; i < buffer.Vertices.Count; i++)
                {
                    PNTCVert vertex = buffer.Vertices[i];
                    // Positions turn about the origin. Normals turn by the same quaternion, which
                    // keeps their length.
                    vertex.Position = turn * vertex.Position;
                    vertex.Normal = turn * vertex.Normal;
                    buffer.Vertices[i] = vertex;
                }
            }
            if (HtT != null && HtT.ParentIndices() != null)
            {
                ushort[] parents = HtT.ParentIndices();
                // Works on a clone of the pose array, which then replaces the stored pose through
                // SetBindingPositions.
                SkeletonBonePosition[] pose = (SkeletonBonePosition[])HtT.BindingPositions().Clone();
                for (int bone = 0; bone < parents.Length && bone < pose.Length; bone++)
                {
                    // Only bones whose parent entry is ushort.MaxValue are turned. Other bones
                    // keep their stored values.
                    if (parents[bone] == ushort.MaxValue)
                    {
                        pose[bone].Position = turn * pose[bone].Position;
                        pose[bone].Orientation = turn * pose[bone].Orientation;
                    }
                }
                HtT.SetBindingPositions(pose);
                foreach (AnimationClip clip in HtT.Animations())
                {
                    SkeletonAnimationFrame[] frames = clip.Frames();
                    for (int f = 0; f < frames.Length; f++)
                    {
                        // The loop bound checks Positions for null on every step, so a frame
                        // without positions is skipped. The bone count and the frame's length both
                        // bound the loop.
                        for (int bone = 0; frames[f].Positions != null && bone < parents.Length && bone < frames[f].Positions.Length; bone++)
                        {
                            if (parents[bone] == ushort.MaxValue)
                            {
                                frames[f].Positions[bone].Position = turn * frames[f].Positions[bone].Position;
                                frames[f].Positions[bone].Orientation = turn * frames[f].Positions[bone].Orientation;
                            }
                        }
                    }
                }
            }
            // The version is raised even when there are no vertices and no skeleton.
            version++;
        }

        /// <summary>
        /// The version, moved on when the skeleton changes, which graphics compare to know when to
        /// refresh their cached sizes and definitions.
        /// </summary>
        public int GetVersion()
        {
            return version;
        }

        /// <summary>
        /// True when the geometry has a skeleton with at least one animation.
        /// </summary>
        public bool HasAnimation()
        {
            return HtT != null && HtT.Animations() != null && HtT.Animations().Length > 0;
        }

        /// <summary>
        /// The size of the box around all vertices of all pieces; zero without vertices.
        /// </summary>
        public Vector3 GetSize()
        {
            // The first vertex seeds both corners, so the box does not start from the origin and
            // geometry away from the origin measures correctly. For example, positions (1,2,3) and
            // (4,0,5) give a size of (3,2,2).
            bool any = false;
            Vector3 min = Vector3.ZERO;
            Vector3 max = Vector3.ZERO;
            foreach (GeometryBuffer buffer in Buffers)
            {
                if (buffer.Vertices == null)
                {
                    continue;
                }
                foreach (PNTCVert vertex in buffer.Vertices)
                {
                    Vector3 p = vertex.Position;
                    if (!any)
                    {
                        min = p;
                        max = p;
                        any = true;
                        continue;
                    }
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
            }
            return any ? max - min : Vector3.ZERO;
        }

        /// <summary>
        /// The moving animation for a speed: of the clips that travel, the one whose recorded speed
        /// is nearest to it; an empty entry when no clip travels.
        /// </summary>
        public AnimationClipSpeed GetMovingAnimation(double speed)
        {
            // Starts from an entry with no clip and speed 0, which the first travelling clip
            // replaces.
            AnimationClipSpeed best = new AnimationClipSpeed(null);
            if (HtT == null || HtT.Animations() == null)
            {
                return best;
            }
            foreach (AnimationClip clip in HtT.Animations())
            {
                // Clips with zero or negative distance are skipped here. These are exactly the
                // clips that GetIdleAnimation chooses from.
                if (clip == null || clip.GetDistance() <= 0)
                {
                    continue;
                }
                AnimationClipSpeed candidate = new AnimationClipSpeed(clip);
                // Only a strictly nearer speed wins, so on a tie the earlier clip stays. For
                // example, for speed 2, clips at 1.5 and 2.5 tie at 0.5 and the first one is kept.
                if (best.Clip == null || Math.Abs(candidate.Speed - speed) < Math.Abs(best.Speed - speed))
                {
                    best = candidate;
                }
            }
            return best;
        }

        /// <summary>
        /// An idle animation drawn with the given generator from the clips that do not travel;
        /// null when there is none.
        /// </summary>
        public AnimationClip GetIdleAnimation(Random random)
        {
            if (HtT == null || HtT.Animations() == null)
            {
                return null;
            }
            List<AnimationClip> idle = HtT.Animations().Where(o => o != null && o.GetDistance() <= 0).ToList();
            if (idle.Count == 0)
            {
                return null;
            }
            // random.Next(n) gives a value from 0 to n−1, so each idle clip is equally likely to
            // be chosen. A null generator throws.
            return idle[random.Next(idle.Count)];
        }

        /// <summary>
        /// The definition the scene draws this geometry with. It is made once per scene and made
        /// again after the geometry changes.
        /// </summary>
        public DefinitionBase GetDefinition(IModelScene scene)
        {
            // Rebuilt when there is no definition yet, when the scene differs or when the version
            // has moved. Only one scene is cached, so switching back and forth between two scenes
            // rebuilds the definition on every switch.
            if (definition == null || definitionScene != scene || definitionVersion != version)
            {
                definition = scene.CreateGeometryDefinition(this);
                definitionScene = scene;
                definitionVersion = version;
            }
            return definition;
        }

        #region IGeometrySource
        public IEnumerable<IGeometryPieceSource> Pieces
        {
            // The buffers are handed out directly, since each GeometryBuffer is its own
            // IGeometryPieceSource.
            get { return Buffers; }
        }

        public IEnumerable<IGeometryAnimationSource> Animations
        {
            get { return HtT != null ? HtT.AsGeometryAnimationSources() : Enumerable.Empty<IGeometryAnimationSource>(); }
        }

        public ushort[] BoneHierarchy
        {
            get { return HtT != null ? HtT.ParentIndices() : null; }
        }

        public SkeletonBonePosition[] BoneBindingPose
        {
            get { return HtT != null ? HtT.BindingPositions() : null; }
        }
        #endregion

        /// <summary>
        /// Writes the geometry as one GeometryData element: each piece with its kind, material
        /// reference, vertices, skeletal vertices and indices, then the skeleton. Read(reader,
        /// context) reads it back.
        /// </summary>
        public void Write(XmlWriter writer, ModelWriter context, string modelName)
        {
            writer.WriteStartElement(GeometryElement);
            foreach (GeometryBuffer buffer in Buffers)
            {
                writer.WriteStartElement(PieceElement);
                // The type is written by its enum name, which ReadPiece parses back with
                // Enum.TryParse.
                writer.WriteAttributeString("Type", buffer.GeometryType.ToString());
                if (buffer.Material != null)
                {
                    buffer.Material.WriteReference(writer, context);
                }
                // A null list is left out of the file, so on reading its element is absent and the
                // list stays null.
                if (buffer.Vertices != null)
                {
                    writer.WriteElementString(VerticesElement, FormatVertices(buffer.Vertices));
                }
                if (buffer.SkeletalVertices != null)
                {
                    writer.WriteElementString(SkeletalVerticesElement, FormatSkeletalVertices(buffer.SkeletalVertices));
                }
                if (buffer.Indices != null)
                {
                    // Indices are written space-separated in the invariant culture.
                    writer.WriteElementString(IndicesElement, string.Join(" ", buffer.Indices.Select(o => o.ToString(CultureInfo.InvariantCulture))));
                }
                writer.WriteEndElement();
            }
            // The skeleton follows all the pieces inside the same element.
            if (HtT != null)
            {
                HtT.WriteXml(modelName, writer, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a GeometryData element written by Write(writer, context, modelName). Null, with the
        /// reader left where it was, when the reader is on another element.
        /// </summary>
        public static PenStyle Read(XmlReader reader, ModelReader context)
        {
            List<GeometryBuffer> buffers = new List<GeometryBuffer>();
            Skeleton skeleton = null;
            // The delegate receives each child and returns true when it has consumed it. Piece
            // elements become buffers, anything that Skeleton.ReadSkeleton accepts becomes the
            // skeleton (a later one replaces an earlier one), and any other child returns false.
            bool read = XmlHelper.A(reader, GeometryElement, null, delegate (XmlReader child)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == PieceElement)
                {
                    buffers.Add(ReadPiece(child, context));
                    return true;
                }
                Skeleton readSkeleton = Skeleton.ReadSkeleton(child, context);
                if (readSkeleton != null)
                {
                    skeleton = readSkeleton;
                    return true;
                }
                return false;
            });
            // Returns null when read is false. Otherwise it returns a PenStyle, even one with no
            // pieces.
            return read ? new PenStyle(buffers, skeleton) : null;
        }

        private static GeometryBuffer ReadPiece(XmlReader reader, ModelReader context)
        {
            // Starts with no material. The material-reference child may set one later through the
            // callback.
            GeometryBuffer buffer = new GeometryBuffer(null);
            XmlHelper.A(reader, PieceElement,
                delegate (XmlReader attributes)
                {
                    GeometryType type;
                    // An absent or unknown Type leaves GeometryType at its default.
                    if (Enum.TryParse(attributes.GetAttribute("Type"), out type))
                    {
                        buffer.GeometryType = type;
                    }
                },
                delegate (XmlReader child)
                {
                    // Material references are tried first, before the check for an element node.
                    if (MaterialBase.ReadReference(child, context, material => buffer.Material = material))
                    {
                        return true;
                    }
                    // A node that is neither a material reference nor an element is declined.
                    if (child.NodeType != XmlNodeType.Element)
                    {
                        return false;
                    }
                    if (child.Name == VerticesElement)
                    {
                        buffer.Vertices = ParseVertices(child.ReadElementContentAsString());
                        return true;
                    }
                    if (child.Name == SkeletalVerticesElement)
                    {
                        buffer.SkeletalVertices = ParseSkeletalVertices(child.ReadElementContentAsString());
                        return true;
                    }
                    if (child.Name == IndicesElement)
                    {
                        // ushort.Parse throws on a value outside 0 to 65535 and on text that is
                        // not a number.
                        buffer.Indices = Split(child.ReadElementContentAsString(), ' ').Select(o => ushort.Parse(o, CultureInfo.InvariantCulture)).ToList();
                        return true;
                    }
                    return false;
                });
            return buffer;
        }

        private static IEnumerable<string> Split(string text, char separator)
        {
            // Null text reads as empty. RemoveEmptyEntries means doubled or trailing separators
            // add no entries, so an empty element gives an empty list.
            return (text ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Format(params double[] values)
        {
            // The "R" round-trip format writes text that parses back to the same double, so saving
            // and loading does not drift.
            return string.Join(" ", values.Select(o => o.ToString("R", CultureInfo.InvariantCulture)));
        }

        private static double[] ParseNumbers(string text)
        {
            // Each token is parsed in the invariant culture, and a token that is not a number
            // throws FormatException.
            return Split(text, ' ').Select(o => double.Parse(o, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// One vertex per ';'-separated entry: position, normal, colour (r g b a) and texture
        /// coordinate.
        /// </summary>
        private static string FormatVertices(IList<PNTCVert> vertices)
        {
            return string.Join(";", vertices.Select(v => Format(v.Position.x, v.Position.y, v.Position.z, v.Normal.x, v.Normal.y, v.Normal.z, v.Color.r, v.Color.g, v.Color.b, v.Color.a, v.TexCoord.x, v.TexCoord.y)));
        }

        /// <summary>
        /// Reads the twelve numbers by position, in the order FormatVertices writes them. An entry
        /// with fewer than twelve numbers throws, and extra numbers are ignored.
        /// </summary>
        private static List<PNTCVert> ParseVertices(string text)
        {
            List<PNTCVert> vertices = new List<PNTCVert>();
            foreach (string entry in Split(text, ';'))
            {
                double[] n = ParseNumbers(entry);
                vertices.Add(new PNTCVert(new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5]), new ColourValue(n[6], n[7], n[8], n[9]), new Vector2(n[10], n[11])));
            }
            return vertices;
        }

        /// <summary>
        /// One skeletal vertex per ';'-separated entry: the four bone indices, each followed by its
        /// weight.
        /// </summary>
        private static string FormatSkeletalVertices(IList<SkeletalVert> vertices)
        {
            // The ushort indices widen to double so that they can go through Format along with the
            // weights.
            return string.Join(";", vertices.Select(v => Format(v.Index0, v.Weight0, v.Index1, v.Weight1, v.Index2, v.Weight2, v.Index3, v.Weight3)));
        }

        private static List<SkeletalVert> ParseSkeletalVertices(string text)
        {
            List<SkeletalVert> vertices = new List<SkeletalVert>();
            foreach (string entry in Split(text, ';'))
            {
                double[] n = ParseNumbers(entry);
                SkeletalVert vertex = new SkeletalVert();
                // The indices were written as whole numbers in round-trip form, so casting them
                // back restores them exactly. For example, the entry "3 0.75 7 0.25 0 0 0 0" gives
                // bones 3 and 7 with weights 0.75 and 0.25.
                vertex.Index0 = (ushort)n[0];
                vertex.Weight0 = n[1];
                vertex.Index1 = (ushort)n[2];
                vertex.Weight1 = n[3];
                vertex.Index2 = (ushort)n[4];
                vertex.Weight2 = n[5];
                vertex.Index3 = (ushort)n[6];
                vertex.Weight3 = n[7];
                vertices.Add(vertex);
            }
            return vertices;
        }
    }
}
