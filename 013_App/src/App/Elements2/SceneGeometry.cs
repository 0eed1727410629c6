/*
 * Places one shared, reference-counted geometry definition in the scene under its own child node
 * of the root, and answers ray picks against it. Setting Definition references the new definition,
 * asks the point hit tester for its runtime and builds a render entity on the node. It then
 * releases the old definition and disposes that definition's runtime once no references remain.
 * The object also acts as a geometry source: its pieces are the definition's pieces with per-index
 * material overrides, and its transform is whatever MoveTo and SetParameters last set. Picking
 * tests each piece chunk by chunk, checking cached bounding boxes before any primitives.
 */
using System;
using System.Collections.Generic;
using AgentPopulations;
using App.ChartHosting;
using App.ModelHelper;
using Displays;
using OgreBindingInterfaces;
using AldaLix;
using App.Facility;

namespace App.Elements2
{

    //------------------------------------------------------------
    // Implements the spatial query interface for scene nodes.
    // Contains methods to intersect and reparent nodes.
    //------------------------------------------------------------
    internal sealed class SceneGeometry : IDisplayDefinitionHost, IDrawingElement, SceneDisplay.ISceneObject, IMaterialAssigner, IGeometrySource, SceneDisplay.IStaticnessDestroyable
    {
        private static int nextMachineVisualId = 0;

        /// <summary>
        /// Pre-increments a shared counter, so the first object's node is named Geometry1.
        /// </summary>
        private static int NextVisualId
        {
            get
            {
                return ++nextMachineVisualId;
            }
        }

        public SceneGeometry( SceneDisplay scene )
        {
            this.sceneUI = scene;
            this.materialAssignments = new Dictionary<int, MaterialBuilder>();

            this.moveableName = "Geometry" + NextVisualId.ToString();

            this.myNode = this.sceneUI.GetSceneManager().RootSceneNode.CreateChildSceneNode( this.moveableName );
        }

        /// <summary>
        /// Does nothing after DestroyEntities has run or when the runtime is unchanged. Otherwise
        /// the old entity is replaced by one created from the new runtime on this node.
        /// </summary>
        private void SetupPieceRuntime( MeshDefinition pieceRuntime )
        {
            if ( this.alreadyDeleted )
            {
                return;
            }
            if ( this.renderRuntime != pieceRuntime )
            {
                // A first entity gets these default query flags; a replacement inherits the
                // previous entity's flags instead.
                uint queryFlags = 1;
                if ( this.renderEntity != null )
                {
                    // When replacing the entities, make sure we save the query flags
                    // so userlayer objects don't revert back to solid.
                    queryFlags = this.renderEntity.QueryFlags;

                    this.renderEntity.Dispose();
                    this.renderEntity = null;
                }

                this.renderEntity = pieceRuntime.CreateRenderInstance( this.myNode );
                this.renderEntity.QueryFlags = queryFlags;

                this.renderRuntime = pieceRuntime;
            }
        }

        public DefinitionBase Definition
        {
            get
            {
                return this.myDefSource;
            }
            set
            {
                // Any value that is not a GeometryDefinition becomes null here, so assigning one
                // clears the definition just as null does.
                GeometryDefinition geomDef = value as GeometryDefinition;
                if ( this.myDefSource != value )
                {
                    // The new definition is referenced before the old one is released. No
                    // reference is taken once the entities have been destroyed.
                    if ( !this.alreadyDeleted && geomDef != null )
                    {
                        geomDef.AddReference();
                    }

                    GeometryDefinition oldDefSource = this.myDefSource;
                    this.myDefSource = geomDef;
                    // Material assignments and the piece cache are keyed by piece index of the old
                    // definition, so both are reset.
                    this.materialAssignments.Clear();
                    this.renderPieces = null;
                    if ( this.myDefSource != null )
                    {
                        this.SetupPieceRuntime( this.sceneUI.GetPointHitTester().SetupGeometryRuntime( this.myDefSource ) );
                    }
                    // The old runtime is disposed only when this was its last reference, so other
                    // objects sharing the definition keep theirs.
                    if ( oldDefSource != null && oldDefSource.ReleaseReference() )
                    {
                        this.sceneUI.GetPointHitTester().DisposeGeometryRuntime( oldDefSource );
                    }
                    if ( this.sceneUI != null )
                    {
                        this.sceneUI.RaiseFrame();
                    }
                }
            }
        }

        public void SetParameters( double scale, double rotationAngleOfY )
        {
            // Scale is uniform on all three axes and the rotation is about Y only. Both values are
            // stored for the Scale and Orientation properties.
            this.myScale = new AldaLix.Vector3( scale, scale, scale );
            this.myNode.SetScale( this.myScale );
            this.myOrientation = new AldaLix.Quaternion( rotationAngleOfY, AldaLix.Vector3.UNIT_Y );
            this.myNode.Orientation = this.myOrientation;
        }

        public void SetAnimation( string animationName, double animationTimePosition, bool shouldLoop )
        {
            // Needs a render entity, so a definition must be set and DestroyEntities must not have
            // run.
            this.renderEntity.SetAnimation( animationName, animationTimePosition, shouldLoop );
            this.sceneUI.RaiseFrame();
        }

        public void SetSelected( bool selected )
        {
            this.sceneUI.RaiseFrame();
        }

        public void MoveTo( Vector3 newLocation )
        {
            // Stored so that Translation reports the position last set here.
            this.myTranslation = newLocation;
            this.myNode.Position = newLocation;
            this.sceneUI.RaiseFrame();
        }

        public void Destroy()
        {
            // Entities are destroyed first, which marks the object deleted. Clearing Definition
            // then releases its reference and possibly the shared runtime.
            this.DestroyEntities();
            this.Definition = null;
            this.sceneUI.RaiseFrame();
        }

        public IPositionedObject Object
        {
            get
            {
                return ( _myDorvetecObject );
            }
            set
            {
                _myDorvetecObject = value;
            }
        }
        public void SetUserLayerVisible( bool visible )
        {

        }

        public string MoveableName
        {
            get
            {
                return this.moveableName;
            }
        }

        // Cache of geometry pieces.
        private List<GeometryPiece> CachedRenderPieces
        {
            // Built lazily with one GeometryPiece per source piece. It stays null while there is
            // no definition, and the definition setter resets it to null.
            get
            {
                // The cache is built from the current definition. It is cleared when the
                // definition changes.
                if ( this.renderPieces == null && this.myDefSource != null )
                {
                    this.renderPieces = new List<GeometryPiece>();
                    foreach ( IGeometryPieceSource rawPiece in this.myDefSource.Geometry.Pieces )
                    {
                        this.renderPieces.Add( new GeometryPiece( rawPiece ) );
                    }
                }
                return this.renderPieces;
            }
        }

        // Returns the index of the closest piece hit by the ray and the hit point.
        public SceneDisplay.HitResult IntersectedBy( Ray ray, IOgreViewport view )
        {
            // Keeps the nearest piece hit; because of <=, a later piece at the same distance wins.
            // Example: piece 0 hit at 10 and piece 1 hit at 7 give index 1 and the point 7 units
            // along the ray.
            int hitPieceIndex = -1;
            double closestResultDistance = double.MaxValue;
            List<GeometryPiece> pieces = this.CachedRenderPieces;
            if ( pieces != null )
            {
                int pieceIndex = 0;
                foreach ( GeometryPiece piece in pieces )
                {
                    AldaLix.Pair<bool, double> pieceResult = piece.IntersectPiece( ray, view );
                    if ( pieceResult.first && pieceResult.second <= closestResultDistance )
                    {
                        closestResultDistance = pieceResult.second;
                        hitPieceIndex = pieceIndex;
                    }
                    ++pieceIndex;
                }
            }
            if ( hitPieceIndex != -1 )
            {
                return new SceneDisplay.HitResult( null, hitPieceIndex, ray.GetPoint( closestResultDistance ) );
            }
            return SceneDisplay.HitResult.NoHit;
        }

        // ISelectableSceneNode functions.
        public void ReparentTo( IOgreSceneNode parent )
        {
            // Requires the node to have a parent. After DestroyEntities the node is null.
            this.myNode.ParentSceneNode.RemoveChild( this.myNode );
            parent.AddChild( this.myNode );
        }

        public IOgreSceneNode ParentSceneNode
        {
            get
            {
                // Returns this object's own node, not the node above it.
                return ( this.myNode );
            }
        }

        /// <summary>
        /// Returns null when no material was assigned to the index or the assignment was null, so
        /// the piece keeps its declared material.
        /// </summary>
        private string FindModelMaterial(int renderIndex)
        {
            if(this.materialAssignments.ContainsKey(renderIndex) && this.materialAssignments[renderIndex] != null)
            {
                return(this.materialAssignments[renderIndex].InternalName);
            }
            return ( null );
        }

        #region IGeometrySource Members

        public AldaLix.Vector3 Translation
        {
            get
            {
                return ( this.myTranslation );
            }
        }

        public AldaLix.Vector3 Scale
        {
            get
            {
                return ( this.myScale );
            }
        }

        public AldaLix.Quaternion Orientation
        {
            get
            {
                return ( this.myOrientation );
            }
        }


        public void SetMaterial( IList<IDrawingElement> entities, int renderIndex, IMaterial material )
        {
            // Throws InvalidCastException for a material that is not a MaterialBuilder. A null
            // material is stored as null, so Pieces falls back to declared materials, while the
            // entity gets the lit color material.
            materialAssignments[renderIndex] = (MaterialBuilder)material;
            string modelMaterial = material == null ? MaterialNames.LitColorMaterial : ( (MaterialBuilder)material ).InternalName;
            // A builder with no internal name leaves the entity's material unchanged. With no
            // entity, only the stored assignment changes.
            if ( modelMaterial != null )
            {
                this.renderEntity?.SetMaterial( renderIndex, modelMaterial );
            }
        }
        public IEnumerable<AldaLix.IGeometryPieceSource> Pieces
        {
            get
            {
                // This is a lazy sequence: the definition is read when enumeration starts. Each
                // material lookup runs whenever a wrapped piece calls its lambda, so it reflects
                // the assignments at that moment.
                GeometryDefinition myDef = this.myDefSource;
                if ( myDef != null )
                {
                    int pieceIndex = 0;
                    foreach ( AldaLix.IGeometryPieceSource pieceSource in myDef.Geometry.Pieces )
                    {
                        // Copied on each iteration so every lambda keeps its own index instead of
                        // sharing the loop counter.
                        int renderIndex = pieceIndex;
                        yield return new TransformedPiece( pieceSource, null, declaredMaterial => this.FindModelMaterial( renderIndex ) ?? declaredMaterial );
                        ++pieceIndex;
                    }
                }
            }
        }

        /// <summary>
        /// No animation or skeleton data is provided.
        /// </summary>
        IEnumerable<AldaLix.IGeometryAnimationSource> AldaLix.IGeometrySource.Animations
        {
            get
            {
                return null;
            }
        }

        public AldaLix.SkeletonBonePosition[] BoneBindingPose
        {
            get
            {
                return  null ;
            }
        }

        public ushort[] BoneHierarchy
        {
            get
            {
                return null ;
            }
        }

        #endregion

        private void DestroyEntities()
        {
            // Set first so that later Definition changes build no entity for this object.
            this.alreadyDeleted = true;
            if ( sceneUI != null )
            {
                sceneUI.UnregisterObject( this );
            }
            if ( this.myNode != null )
            {
                this.renderEntity?.Dispose();
                // Requires the node to still have a parent. A second call skips this block because
                // myNode is null, but it unregisters again.
                this.myNode.ParentSceneNode.RemoveChild( this.myNode );
                this.sceneUI.GetSceneManager().DestroySceneNode( this.myNode.Name );
            }
            this.myNode = null;
            this.renderEntity = null;
        }

        public void DestroyForStaticness()
        {
            // Unlike Destroy, this keeps myDefSource set and does not request a new frame; the
            // reference is released directly.
            this.DestroyEntities();
            if ( this.myDefSource != null && this.myDefSource.ReleaseReference() )
            {
                this.sceneUI.GetPointHitTester().DisposeGeometryRuntime( this.myDefSource );
            }
        }

        #region Private members

        private List<GeometryPiece> renderPieces = null;
        class GeometryPiece
        {
            public GeometryPiece(IGeometryPieceSource source)
            {
                this.pieceSource = source;
            }

            /// <summary>
            /// Indices per chunk: 1500 is 500 triangles or 750 line segments, so no primitive
            /// straddles two chunks.
            /// </summary>
            public const int TriangleStride = 1500; // Must be multiple of 3.
            public const double LineExtrusion = 5.0;

            private readonly IGeometryPieceSource pieceSource;
            private bool boundsCreated;

            List<AldaLix.AxisAlignedBox> chunkBounds = new List<AldaLix.AxisAlignedBox>();
            private List<AldaLix.AxisAlignedBox> ChunkBounds
            {
                get
                {
                    // Computed once per piece from opened data. The chunk count rounds up: 3200
                    // indices give 2 full chunks plus one of 200, so 3 boxes. Each box merges the
                    // positions of the vertices its indices reference, and a piece with no indices
                    // gets no boxes.
                    if ( !this.boundsCreated )
                    {
                        using ( AldaLix.IGeometryPieceSourceData bundle = this.pieceSource.OpenData() )
                        {
                            this.chunkBounds = new List<AldaLix.AxisAlignedBox>();
                            int chunkCount = bundle.NumIndices / GeometryPiece.TriangleStride;
                            if ( ( bundle.NumIndices % GeometryPiece.TriangleStride ) != 0 )
                            {
                                ++chunkCount;
                            }
                            for ( int pieceIndex = 0; pieceIndex < chunkCount; ++pieceIndex )
                            {
                                AldaLix.AxisAlignedBox pieceBounds = new AldaLix.AxisAlignedBox();
                                this.chunkBounds.Add( pieceBounds );
                                for ( int index = pieceIndex * GeometryPiece.TriangleStride; index < Math.Min( bundle.NumIndices, ( pieceIndex + 1 ) * GeometryPiece.TriangleStride ); ++index )
                                {
                                    pieceBounds.Merge( bundle.GetVertex( (int)bundle.GetIndex( index ) ).Position );
                                }
                            }
                        }
                        this.boundsCreated = true;
                    }
                    return this.chunkBounds;
                }
            }

            const double TOLERANCE_PIXELS = 5.0;

            public AldaLix.Pair<bool, double> IntersectPiece( AldaLix.Ray ray, IOgreViewport view )
            {
                AldaLix.Pair<bool, double> closestResult = new Pair<bool, double>(false, 0);
                double closestPieceDistance = System.Double.MaxValue;

                // Null when CameraGeometry gives no ground distance for the view. In that case
                // only the per-vertex pixel sizes set the line tolerance.
                System.Nullable<double> scaleForView = CameraGeometry.CenterGroundDistance( view );

                AldaLix.IGeometryPieceSourceData data = null;
                try
                {
                    // Chunks whose box the ray misses are skipped without reading any vertex data.
                    for ( int chunkIndex = 0; chunkIndex < this.ChunkBounds.Count; ++ chunkIndex )
                    {
                        AldaLix.Pair<bool, double> chunkResult = ray.Intersects( this.ChunkBounds[chunkIndex] );
                        if ( chunkResult.first )
                        {
                            // Opened once, at the first box hit, and kept for the remaining
                            // chunks; the finally block disposes it.
                            if ( data == null )
                            {
                                // Lazy to make sure we don't have to deal with memory usage.
                                data = this.pieceSource.OpenData();
                            }
                            // For a non-triangle chunk with zero height, the distance to its box
                            // counts as the hit.
                            if ( data.Type != AldaLix.GeometryType.Triangles && this.ChunkBounds[chunkIndex].Size.y == 0 )
                            {
                                // A flat shape such as a rect or circle on the xz plane: hitting its bounds counts.
                                if ( chunkResult.second <= closestPieceDistance )
                                {
                                    closestPieceDistance = chunkResult.second;
                                    closestResult.first = true;
                                    closestResult.second = chunkResult.second;
                                }
                            }
                            else
                            {
                                // If segments, grab an extrude size to use.
                                double lineExtrusion = 0.0;
                                if ( data.Type == AldaLix.GeometryType.LineList )
                                {
                                    // Line tolerance: the world length of 5 pixels is measured at
                                    // the first, middle and last vertices and the largest is
                                    // taken. It is then raised to at least the ground distance
                                    // times 5.
                                    lineExtrusion = CameraGeometry.PixelsToWorldDistance( LineExtrusion, data.GetVertex( 0 ).Position, view );
                                    lineExtrusion = Math.Max( lineExtrusion, CameraGeometry.PixelsToWorldDistance( LineExtrusion, data.GetVertex( data.NumVertices / 2 ).Position, view ) );
                                    lineExtrusion = Math.Max( lineExtrusion, CameraGeometry.PixelsToWorldDistance( LineExtrusion, data.GetVertex( data.NumVertices - 1 ).Position, view ) );

                                    if ( scaleForView != null )
                                    {
                                        lineExtrusion = Math.Max( (double)scaleForView * TOLERANCE_PIXELS, lineExtrusion );
                                    }
                                }
                                AldaLix.Pair<bool, double> pieceResult = new AldaLix.Pair<bool, double>(false, Double.NaN);

                                // Chunk k covers indices from k*1500 up to the smaller of
                                // (k+1)*1500 and NumIndices. With 3200 indices, chunk 2 covers
                                // 3000 to 3199.
                                int chunkEnd = Math.Min( data.NumIndices, ( chunkIndex + 1 ) * GeometryPiece.TriangleStride );
                                for ( int index = chunkIndex * GeometryPiece.TriangleStride; index < chunkEnd; )
                                {
                                    if ( data.Type == AldaLix.GeometryType.Triangles )
                                    {
                                        // Stops when fewer than three indices remain in the chunk.
                                        if ( index + 2 >= chunkEnd )
                                        {
                                            break;
                                        }
                                        pieceResult = ray.Intersects( data.GetVertex( (int)data.GetIndex( index ) ).Position, data.GetVertex( (int)data.GetIndex( index + 1 ) ).Position, data.GetVertex( (int)data.GetIndex( index + 2 ) ).Position, true, false );
                                    }
                                    else if ( data.Type == AldaLix.GeometryType.LineList )
                                    {
                                        if ( index + 1 >= chunkEnd )
                                        {
                                            break;
                                        }
                                        AldaLix.Vector3 lineStart = data.GetVertex( (int)data.GetIndex( index ) ).Position;
                                        AldaLix.Vector3 lineEnd = data.GetVertex( (int)data.GetIndex( index + 1 ) ).Position;
                                        // A segment is tested only if the ray passes within the
                                        // tolerance. The hit distance then comes from a plane that
                                        // contains the segment and is crossed by the ray.
                                        if ( CameraGeometry.ClosestPointsOnRay( ray, lineStart, lineEnd ).Distance <= lineExtrusion )
                                        {
                                            // Compute a normal on the line so we can send another ray.
                                            AldaLix.Vector3 lineDirection = lineEnd - lineStart;
                                            AldaLix.Vector3 lineRayCross;
                                            AldaLix.Vector3 flippedRayDirection = -ray.Direction;
                                            // Reversed ray × line direction is perpendicular to
                                            // both. Line direction × that vector gives a normal
                                            // perpendicular to the line and lying in the plane of
                                            // line and ray. The plane through the line's start
                                            // therefore holds the segment and meets the ray near
                                            // it.
                                            flippedRayDirection = flippedRayDirection.CrossProduct( lineDirection.NormalisedCopy );
                                            lineRayCross = lineDirection.CrossProduct( flippedRayDirection.NormalisedCopy );

                                            pieceResult = ray.Intersects( new AldaLix.Plane( lineRayCross, data.GetVertex( (int)data.GetIndex( index ) ).Position ) );
                                        }
                                    }
                                    // Keeps the nearest hit across all chunks and primitives; at
                                    // equal distances the later primitive replaces the earlier
                                    // one.
                                    if ( pieceResult.first && pieceResult.second <= closestPieceDistance )
                                    {
                                        closestPieceDistance = pieceResult.second;
                                        closestResult.first = true;
                                        closestResult.second = pieceResult.second;
                                    }

                                    // Advances by one primitive: three indices for a triangle, two
                                    // for a segment.
                                    if ( data.Type == AldaLix.GeometryType.Triangles )
                                    {
                                        index += 3;
                                    }
                                    else if ( data.Type == AldaLix.GeometryType.LineList )
                                    {
                                        index += 2;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if ( data != null )
                    {
                        data.Dispose();
                    }
                }
                return closestResult;
            }
        }

        private GeometryDefinition myDefSource;

        private string moveableName;
        /// <summary>
        /// Material chosen per piece index by SetMaterial; cleared when the definition changes.
        /// </summary>
        private Dictionary<int, MaterialBuilder> materialAssignments;

        private IOgreSceneNode myNode;
        private SceneDisplay sceneUI;
        private MeshObjectBase renderEntity;
        /// <summary>
        /// The runtime that built renderEntity. SetupPieceRuntime compares against it so that an
        /// unchanged runtime keeps its entity.
        /// </summary>
        private MeshDefinition renderRuntime;
        private IPositionedObject _myDorvetecObject;

        private AldaLix.Vector3 myScale = AldaLix.Vector3.UNIT_SCALE;
        private AldaLix.Quaternion myOrientation;
        private AldaLix.Vector3 myTranslation;

        /// <summary>
        /// Set by DestroyEntities; it stops SetupPieceRuntime and prevents new references.
        /// </summary>
        private bool alreadyDeleted;
        #endregion
    }
}
