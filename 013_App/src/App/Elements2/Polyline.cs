/*
 * Turns a list of centreline points and a set of style values into a mesh and a scene entity, and
 * keeps both current as either changes. SetVertices and SetParameters record state and then call
 * UpdateMeshAndOrEntity, which rebuilds the mesh from a geometry source that calls back into
 * GetGeometryData, and recreates the entity with its per-sub-entity materials. Geometry is either
 * built fresh by LineMeshBuilder or copied from cache_, which is collected once and then patched
 * in place for pure translations and texture offset changes. When an instance scene node exists,
 * points are kept relative to its position, parentTranslation_, and hit tests, volume tests and
 * drag segments add it back. For ElementKinds other than Member0, at most two drag segments are
 * placed along the line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AgentPopulations;
using App.ChartHosting;
using App.Drawing;
using App.Experimentation;
using App.Expressions;
using App.Model2;
using App.ModelHelper;

using ogrebi = OgreBindingInterfaces;
using SM = EvlaRex;
using ST = AldaLix;

namespace App.Elements2
{
	internal class Polyline : ILinkConnector, ILineVertices, IDrawingElement, IHighlightable, SceneDisplay.ISceneObject, IGeometrySource2, IMaterialAssigner, SceneDisplay.IRegionBounded, App.ChartHosting.IGeometrySource2
	{
		/// <summary>
		/// Shared by every instance and subclass; NextInstanceId pre-increments it, so the first id
		/// handed out is 1.
		/// </summary>
		static int instCounter_;

		/// <summary>
		/// Tolerance for isClosed when comparing scalar settings, and the half-gap on either side
		/// of each drag point that gives a drag segment its direction.
		/// </summary>
		const double TOO_CLOSE_TO_DISTANCE = 0.01;
		/// <summary>
		/// Slack in screen pixels added to half the thickness when hit testing the centreline,
		/// converted to a world distance for the current viewport.
		/// </summary>
		const double SMALL_HIT_EXTENT_PIXELS = 5.0;
		/// <summary>
		/// Visibility bit for the normal render; VF_HIGHLIGHT is the extra bit that SetHilighted
		/// toggles.
		/// </summary>
		const uint VF_MAIN = 1u;
		const uint VF_HIGHLIGHT = 2u;

		private string entityName_;
		private string meshName_;
		private ogrebi.IOgreMeshInfo mesh_;
		private ogrebi.IOgreEntity entity_;
		private ogrebi.IOgreSceneNode parentSceneNodeForInstances_;
		private ogrebi.IOgreSceneNode parentSceneNode_;
		protected SceneDisplay renderContext;
		private GeometrySource geometrySource_;
		private bool isDead_;
		private double endLengthAdjustment_;
		private double textureOffset_;
		private SM.LineStyle lineStyle_;
		private uint lineColour_;
		protected IList<ST.Vector3> points;
		protected IList<ST.Vector3> sourcePoints;
		private IList<Extrusion> polygons_;
		/// <summary>
		/// Converted form of polygons_, passed to LineMeshBuilder; dropped whenever polygons_ is
		/// given a different list reference and rebuilt lazily by CreatePolygonsCache.
		/// </summary>
		private List<RenderLayer> linePolygonsCache_;
		private ElementKind blenderMode_;
		/// <summary>
		/// True only after a SetParameters call that changed nothing affecting the mesh; it lets
		/// GetGeometryData serve cache_ instead of rebuilding.
		/// </summary>
		private bool cacheMesh_;
		/// <summary>
		/// Last deduplicated point list from SetVertices, in absolute coordinates even when points
		/// holds node-relative ones; while null, SetParameters only records settings.
		/// </summary>
		private ST.Vector3[] cumulPoints_;
		/// <summary>
		/// Null until SetUserLayerVisible is called; after that the value is reapplied to every
		/// newly created entity.
		/// </summary>
		private bool? visible_;
		/// <summary>
		/// Set only while buildMeshCache collects geometry, so any GetGeometryData call made during
		/// collection builds directly instead of re-entering the cache path.
		/// </summary>
		private bool cacheOverflow_;
		/// <summary>
		/// One buffer set per geometry number; null means stale, and buildMeshCache rebuilds it on
		/// demand.
		/// </summary>
		private CameraGeometry.GeometryBuffers[] cache_;
		private double thickness_ = 1.0;
		private bool useSceneScales_ = true;
		private double polygonPixelWidth_ = 1.0;
		/// <summary>
		/// Polygon count from the previous SetParameters call; a change in count changes
		/// NumberOfGeometry and so forces the mesh and entity to be recreated.
		/// </summary>
		private int oldNumPolygons_ = 1;
		/// <summary>
		/// Drag segments placed by DoAssignBlenderInstances, reused by index across calls.
		/// </summary>
		private readonly List<ILineSegment> draggers_ = new List<ILineSegment>();
		/// <summary>
		/// Position of the instance scene node; when that node exists, points holds each centreline
		/// point minus this value.
		/// </summary>
		private ST.Vector3 parentTranslation_ = ST.Vector3.ZERO;
		/// <summary>
		/// For each sub-entity, the local material in use and the name of the material it was
		/// derived from.
		/// </summary>
		private readonly Dictionary<int, CachedMaterial> subEntityToMaterialName_ = new Dictionary<int, CachedMaterial>();

		protected static int NextInstanceId()
		{
			return ++instCounter_;
		}

		/// <summary>
		/// Only names are fixed here, from the shared counter, e.g. "Polyline3" and
		/// "Polyline3::Mesh"; no mesh or entity exists until points are supplied.
		/// </summary>
		public Polyline( SceneDisplay display )
		{
			renderContext = display;
			entityName_ = "Polyline" + NextInstanceId();
			meshName_ = entityName_ + "::Mesh";
			geometrySource_ = new GeometrySource( this );
		}

		/// <summary>
		/// Null means disable showing the selection effect. By default, polylines
		/// show this.
		/// </summary>
		protected virtual string DefaultMaterial { get { return MaterialNames.LitColorMaterial; } }
		protected SceneDisplay GetRenderContext() { return renderContext; }
		protected ogrebi.IOgreEntity GetEntity() { return entity_; }

		virtual protected void OnCreatedEntity( ogrebi.IOgreEntity ent )
		{
		}
		virtual protected void OnDestroyingEntity( ogrebi.IOgreEntity ent )
		{
		}

		/// <summary>
		/// Visibility flags and the OnCreatedEntity hook run after attaching, and visible_ is
		/// applied last, so a stored user visibility overrides anything the hook sets.
		/// </summary>
		void createEntity( string entityName, string meshName, uint queryFlags, ogrebi.IOgreSceneNode parent )
		{
			entity_ = renderContext.GetSceneManager().CreateEntity( entityName, meshName );
			entity_.SetMaterialName( DefaultMaterial );
			entity_.CastShadows = CastsShadows;
			parent.AttachObject( entity_ );
			entity_.QueryFlags = queryFlags;

			SetEntityVisibilityFlags();
			OnCreatedEntity( entity_ );
			if ( visible_ != null )
				entity_.Visible = visible_.Value;
		}

		/// <summary>
		/// The hook runs before detaching, so a subclass still sees the entity attached to its
		/// node.
		/// </summary>
		void destroyEntity()
		{
			OnDestroyingEntity( entity_ );
			entity_.ParentSceneNode.DetachObject( entity_ );
			renderContext.GetSceneManager().DestroyEntity( entity_ );
			entity_ = null;
		}

		/// <summary>
		/// True to cast shadows. Default implementation casts shadow unless we are a "marker"
		/// - i.e. we have zero thickness.
		/// </summary>
		protected virtual bool CastsShadows { get { return !IsMarker; } }

		/// <summary>
		/// Visibility flags. Initially set to 1.
		/// </summary>
		protected virtual uint VisibilityFlags { get { return VF_MAIN; } }

		/// <summary>
		/// Compares list references, not contents: passing a new list with identical polygons still
		/// discards linePolygonsCache_.
		/// </summary>
		private void SetLineStyleParameters( IList<Extrusion> polygons )
		{
			if ( polygons_ != polygons )
				linePolygonsCache_ = null;
			polygons_ = polygons;
		}

		private void CreatePolygonsCache()
		{
			if ( linePolygonsCache_ == null )
				linePolygonsCache_ = LineMeshBuilder.ConvertShapes( polygons_ );
		}

		/// <summary>
		/// The instance node is created lazily, and only for a camera-relative scene; otherwise the
		/// node given to ReparentTo is used, then the scene root.
		/// </summary>
		private ogrebi.IOgreSceneNode getParentSceneNodeForInstances()
		{
			if ( renderContext.IsCameraRelative() && parentSceneNodeForInstances_ == null )
			{
				parentSceneNodeForInstances_ = renderContext.GetSceneManager().RootSceneNode.CreateChildSceneNode();
			}
			return parentSceneNodeForInstances_ ?? parentSceneNode_ ?? renderContext.GetSceneManager().RootSceneNode;
		}

		/// <summary>
		/// Works in two stages. The mesh is recreated when updateMesh is set or no mesh exists,
		/// disposing the old one, then refreshed in place if asked; this stage needs points and a
		/// live object. The entity is recreated under the same condition, and materials are
		/// reassigned because a new entity starts every sub-entity on DefaultMaterial.
		/// </summary>
		private void UpdateMeshAndOrEntity( bool updateMesh, bool doUpdateInPlace = true )
		{
			if ( meshName_ != null && points != null && !isDead_ )
			{
				if ( updateMesh || mesh_ == null )
				{
					( (IDisposable)mesh_ )?.Dispose();
					mesh_ = renderContext.GetEngine().GetMeshCreator().SetupStandardMesh( meshName_, (ST.IGeometrySource)geometrySource_ );
				}

				if ( doUpdateInPlace )
					mesh_.UpdateInPlace();

				renderContext.RaiseFrame();
			}

			if ( updateMesh || entity_ == null )
			{
				if ( !isDead_ )
				{
					if ( entity_ != null )
						destroyEntity();
					createEntity( entityName_, meshName_, VF_MAIN, getParentSceneNodeForInstances() );
					AssignMaterialsToLines();
				}
			}
		}

		/// <summary>
		/// Zero-width cases: no polygons and thickness 0, or polygons drawn at pixel width 0.
		/// Markers emit line geometry instead of triangles and, by default, cast no shadow.
		/// </summary>
		private bool IsMarker { get { return ( polygons_ == null && thickness_ == 0.0 ) || ( polygons_ != null && polygonPixelWidth_ == 0.0 ); } }

		virtual protected bool DrawBottom { get { return true; } }

		#region IGeometryProvider Members

		/// <summary>
		/// One sub-mesh per extrusion polygon, or a single one for a plain line.
		/// </summary>
		public int NumberOfGeometry
		{
			get
			{
				return polygons_ == null ? 1 : polygons_.Count;
			}
		}

		/// <summary>
		/// On the cached path, cache_ is built when it is missing or too short for this index, then
		/// that buffer is copied into verts and indices. Otherwise LineMeshBuilder builds the
		/// geometry straight from points and the current settings, with lineColour_ read as ARGB.
		/// With null points nothing is added, but a material name and a geometry type are still
		/// returned.
		/// </summary>
		public GeometryData GetGeometryData( int geometryNumber, IList<ST.PNTCVert> verts, IList<ushort> indices )
		{
			if ( points != null )
			{
				if ( cacheMesh_ && !cacheOverflow_ && thickness_ > 0 )
				{
					// Can we use our cache?
					if ( cache_ == null || geometryNumber >= cache_.Length )
						buildMeshCache();

					foreach ( ST.PNTCVert v in cache_[geometryNumber].Vertices )
					{
						verts.Add( v );
					}
					foreach ( ushort i in cache_[geometryNumber].Indices )
					{
						indices.Add( i );
					}
				}
				else
				{
					// Actually do the work for him
					ST.ColourValue colour = new ST.ColourValue();

					// Colour is in ARGB order (not ABGR)
					colour.SetAsARGB( lineColour_ );

					LineMeshBuilder.BuildLineGeometry( verts, indices, points,
						thickness_, endLengthAdjustment_, lineStyle_, colour,
						0, false, DrawBottom, linePolygonsCache_, polygonPixelWidth_,
						geometryNumber, textureOffset_, useSceneScales_,
						attachedLinesArrow1_, attachedLinesArrow2_ );
				}
			}
			return makeGeoMesh( geometryNumber );
		}

		private GeometryData makeGeoMesh( int geometryNumber )
		{
			// A marker (no width) is the line through its points, one index per point; a line with
			// width is built as triangles.
			return new GeometryData( materialNameFor( geometryNumber ),
				IsMarker ? ST.GeometryType.Lines : ST.GeometryType.Triangles );
		}
		/// <summary>
		/// Hands out the cached lists themselves rather than copies, and only when cache_ is
		/// already built and covers this index; it never builds the cache and returns nulls
		/// instead.
		/// </summary>
		public GeometryData GetGeometryData( int geometryNumber, out IList<ST.PNTCVert> verts, out IList<ushort> indices )
		{
			if ( points != null && cacheMesh_ && !cacheOverflow_ && thickness_ > 0 &&
				cache_ != null && geometryNumber < cache_.Length )
			{
				verts = cache_[geometryNumber].Vertices;
				indices = cache_[geometryNumber].Indices;
			}
			else
			{
				verts = null;
				indices = null;
			}
			return makeGeoMesh( geometryNumber );
		}

		/// <summary>
		/// The geometry reports no transform of its own; placement comes from the scene node the
		/// entity is attached to.
		/// </summary>
		public ST.Vector3 Translation { get { return AldaLix.Vector3.ZERO; } }
		public ST.Vector3 Scale { get { return AldaLix.Vector3.UNIT_SCALE; } }
		public ST.Quaternion Orientation { get { return AldaLix.Quaternion.IDENTITY; } }

		#endregion


		void ClearDraggers()
		{
			draggers_.ForEach( DestroyDragger );
			draggers_.Clear();
		}

		/// <summary>
		/// With the line hit tester enabled, Member1 takes a segment from the line hit tester and
		/// Member2 from the area hit tester; the result is null for any other kind or when the
		/// segment is not an ArrowSegment. Otherwise the label layer supplies an arrow.
		/// DestroyDragger chooses its path the same way.
		/// </summary>
		ILineSegment CreateDragger( ST.Vector3 pos )
		{
			if ( renderContext.GetLineHitTester().IsEnabled() )
			{
				switch ( blenderMode_ )
				{
				case ElementKind.Member1:
					return renderContext.GetLineHitTester().CreateSegment( pos ) as ArrowSegment;
				case ElementKind.Member2:
					return renderContext.GetAreaHitTester().CreateSegment( pos ) as ArrowSegment;
				default:
					return null;
				}
			}
			return renderContext.GetLabelLayer().CreateArrow( ParentSceneNode, this );
		}

		void DestroyDragger( ILineSegment dragger )
		{
			if ( renderContext.GetLineHitTester().IsEnabled() )
			{
				( dragger as ArrowSegment )?.Destroy();
				return;
			}
			renderContext.GetLabelLayer().RemoveArrow( dragger );
		}

		public void Refresh()
		{
			if ( renderContext.GetLineHitTester().IsEnabled() )
				DoAssignBlenderInstances();
		}

		/// <summary>
		/// Expects at least one point whenever points is set. For the parent transform, only
		/// parentTranslation_ applies when an instance node exists; otherwise, if the entity sits
		/// below a non-root node, that node's derived position, orientation and scale apply.
		/// </summary>
		void DoAssignBlenderInstances()
		{
			if ( blenderMode_ != ElementKind.Member0 && points != null )
			{
				ST.Vector3 parentTranslation = AldaLix.Vector3.ZERO;
				ST.Quaternion parentOrientation = AldaLix.Quaternion.IDENTITY;
				ST.Vector3 parentScale = AldaLix.Vector3.UNIT_SCALE;

				if ( parentSceneNodeForInstances_ != null )
				{
					parentTranslation = parentTranslation_;
				}
				else if ( entity_?.ParentSceneNode?.ParentSceneNode != null )
				{
					parentTranslation = entity_.ParentSceneNode._getDerivedPosition();
					parentOrientation = entity_.ParentSceneNode._getDerivedOrientation();
					parentScale = entity_.ParentSceneNode._getDerivedScale();
				}

				// Total world length, used to space the drag points at thirds of the line.
				double totalLength = 0.0;
				ST.Vector3 prevWorldPos = (parentOrientation * ( points[0] * parentScale ));

				for ( int i = 1; i < points.Count; ++i )
				{
					ST.Vector3 worldPos = parentOrientation * ( points[i] * parentScale );
					totalLength += ( worldPos - prevWorldPos ).Length;
					prevWorldPos = worldPos;
				}
				double density = totalLength / 3.0;
				double interval = density;
				double metreCount = 0;
				int numRequired = 0;
				List<ILineSegment> tmp = new List<ILineSegment>();
				for ( int i = 0; i < points.Count - 1; ++i )
				{
					ST.Vector3 worldPos1 = parentOrientation * ( points[i] * parentScale );
					ST.Vector3 worldPos2 = parentOrientation * ( points[i + 1] * parentScale );

					tmp.Clear();

					ST.Vector3 pointInWorldSpace1 = worldPos1 + parentTranslation;
					ST.Vector3 pointInWorldSpace2 = worldPos2 + parentTranslation;

					ST.Vector3 dir = pointInWorldSpace2 - pointInWorldSpace1;
					double thisMax = dir.Normalise();
					// Walks the segments, carrying the length already passed in metreCount. Each
					// time the running length crosses interval, a drag point is placed remainder
					// into this segment and interval doubles, giving points at one third and two
					// thirds of the length. E.g. segments of 2 and 7: nothing lands in the first;
					// in the second, points fall at 1 and 4 along it, which is 3 and 6 overall.
					while ( ( metreCount + thisMax ) > interval )
					{
						double remainder = interval - metreCount;
						// The drag segment's two ends sit TOO_CLOSE_TO_DISTANCE before and after
						// the drag point, along dir.
						ST.Vector3 posThis = worldPos1 + parentTranslation + dir * ( remainder - TOO_CLOSE_TO_DISTANCE );
						ST.Vector3 posPrev = worldPos1 + parentTranslation + dir * ( remainder + TOO_CLOSE_TO_DISTANCE );

						// Segments are only created or updated when the line is attached to the
						// scene root, or its instance node is a direct child of the root; the
						// count advances either way.
						if ( ( parentSceneNodeForInstances_ == null && getParentSceneNodeForInstances().IsSameNode( renderContext.GetSceneManager().RootSceneNode ) ) ||
							( parentSceneNodeForInstances_ != null && parentSceneNodeForInstances_.ParentSceneNode.IsSameNode( renderContext.GetSceneManager().RootSceneNode ) ) )
						{
							if ( draggers_.Count <= numRequired )
							{
								draggers_.Add( CreateDragger( posThis ) );
							}
							// else: Switch an existing dragger into this dragger instead of creating a new one
							ILineSegment dragger = draggers_[numRequired];
							ArrowSegment arrow = dragger as ArrowSegment;
							// An existing segment of a different kind is replaced rather than
							// reconfigured.
							if ( arrow != null && arrow.GetArrowType() != blenderMode_ )
							{
								DestroyDragger( dragger );
								draggers_[numRequired] = CreateDragger( posThis );
							}
							draggers_[numRequired].SetParameters( posThis, posPrev, blenderMode_, pointInWorldSpace1, pointInWorldSpace2, density );
							tmp.Add( draggers_[numRequired] );
						}
						// tmp is cleared for each line segment, so NumOnLine counts the drag
						// points on the same segment; in the 2-and-7 example both end with 2.
						foreach ( ILineSegment drag in tmp )
						{
							drag.NumOnLine = tmp.Count;
						}
						numRequired = numRequired + 1;
						if ( numRequired == 2 )
							return;
						interval += metreCount + remainder;
					}
					metreCount += thisMax;
					if ( numRequired == 2 )
						return;
				}
			}
		}

		/// <summary>
		/// Scalar comparison within 0.01, e.g. 1.0 and 1.005 count as the same.
		/// </summary>
		bool isClosed( double x1, double x2 )
		{
			return Math.Abs( x1 - x2 ) <= TOO_CLOSE_TO_DISTANCE;
		}

		/// <summary>
		/// Largest absolute X over every surface point of polygons_, i.e. half the widest
		/// cross-section; callers double it to get a thickness.
		/// </summary>
		double maxWidthOf( IList<Extrusion> lines )
		{
			double retVal = 0.0;
			foreach ( Extrusion pgon in polygons_ )
			{
				foreach ( Extrusion.Surface2 pth in pgon.GetSurfaces() )
				{
					foreach ( PointF pt in pth )
					{
						retVal = Math.Max( retVal, Math.Abs( pt.X ) );
					}
				}
			}

			return retVal;
		}

		#region Main SetParameters

		/// <summary>
		/// Records every style value, then decides how much work is needed: needMeshChange drops
		/// cache_, needMeshCreate recreates the mesh and entity, and needMeshUpdate refreshes the
		/// mesh in place. None of this reaches the scene until SetVertices has supplied points.
		/// </summary>
		public void SetParameters( double width, SM.LineStyle style, uint lineColour, IList<Extrusion> polygons,
			double polygonPixelWidth, ElementKind blenderMode, double endLengthAdjustment, double textureOffset, bool scaleWithScene )
		{
			cacheMesh_ = false;

			bool needMeshChange = false;

			// A different polygon list reference, an end adjustment change of more than 0.01, or a
			// change of style, colour or scene scaling all change the geometry.
			if ( polygons_ != polygons ||
				!isClosed( endLengthAdjustment_, endLengthAdjustment ) ||
				lineStyle_ != style ||
				lineColour_ != lineColour ||
				useSceneScales_ != scaleWithScene )
			{
				needMeshChange = true;
			}
			if ( !isClosed( thickness_, width ) )
			{
				// A width change is ignored when the same polygon list is kept and its doubled
				// half-width already matches the current thickness, because thickness_ is taken
				// from the polygons below anyway. E.g. a widest X of 0.5 gives thickness 1.0;
				// passing width 2 with the same list keeps the mesh.
				if ( polygons == null || polygons_ != polygons || !isClosed( maxWidthOf( polygons ) * 2.0, thickness_ ) )
				{
					needMeshChange = true;
				}
			}
			if ( polygonPixelWidth_ != polygonPixelWidth )
			{
				needMeshChange = true;
			}

			SetLineStyleParameters( polygons );
			thickness_ = width;
			endLengthAdjustment_ = endLengthAdjustment;
			lineStyle_ = style;
			lineColour_ = lineColour;
			polygonPixelWidth_ = polygonPixelWidth;
			double oldTextureOffset = textureOffset_;
			textureOffset_ = textureOffset;
			useSceneScales_ = scaleWithScene;
			bool modeChanged = blenderMode_ != blenderMode;
			blenderMode_ = blenderMode;
			bool markerCreated = false;

			// A plain line with width and no end adjustment gets a synthetic rectangular
			// cross-section, thickness_ wide and 0.001 deep, in the line colour. E.g. width 0.2
			// gives X of ±0.1, so the doubled half-width below restores 0.2.
			if ( thickness_ > 0.0 && endLengthAdjustment_ == 0.0 && polygons_ == null )
			{
				// Marker
				Extrusion defaultPoly = new Extrusion();
				defaultPoly.SetColor( System.Drawing.Color.FromArgb( (int)lineColour_ ) );
				Extrusion.Surface2 surface = new Extrusion.Surface2( new PointF[] {
					new PointF( (float)( thickness_ / 2.0 ), 0 ),
					new PointF( (float)( -thickness_ / 2.0 ), 0 ),
					new PointF( (float)( -thickness_ / 2.0 ), -0.001f ),
					new PointF( (float)( thickness_ / 2.0 ), -0.001f ),
				} );
				defaultPoly.GetSurfaces().Add( surface );
				SetLineStyleParameters( new List<Extrusion>() { defaultPoly } );
				markerCreated = true;
				needMeshChange = true;
			}

			bool needMeshUpdate = needMeshChange | modeChanged;

			// Without geometry changes, the cache stays valid and is enabled. A texture offset
			// change is applied by shifting the U coordinate of every cached vertex, e.g. 0.25 to
			// 0.75 adds 0.5, and it forces an in-place update.
			if ( needMeshChange )
			{
				destroyMyMesh();
			}
			else if ( !needMeshChange )
			{
				cacheMesh_ = true;

				if ( oldTextureOffset != textureOffset_ )
				{
					if ( cache_ != null )
					{
						double offsetDelta = textureOffset_ - oldTextureOffset;
						foreach ( CameraGeometry.GeometryBuffers buffers in cache_ )
						{
							for ( int i = 0; i < buffers.Vertices.Count; ++i )
							{
								ST.PNTCVert v = buffers.Vertices[i];
								v.TexCoord = new ST.Vector2( v.TexCoord.x + offsetDelta, v.TexCoord.y );
								buffers.Vertices[i] = v;
							}
						}
					}
					needMeshUpdate = true;
				}
			}

			// Member0 means no drag segments.
			if ( blenderMode_ == ElementKind.Member0 )
				ClearDraggers();
			// With polygons, thickness is always twice the widest half-width, overriding width.
			if ( polygons_ != null )
			{
				thickness_ = maxWidthOf( polygons_ ) * 2.0;
			}

			bool needMeshCreate = false;

			// Recreation is needed when the number of sub-meshes changes or a cross-section was
			// synthesised; going back to no polygons resets the count to one.
			if ( polygons_ != null | markerCreated )
			{
				needMeshCreate = polygons_.Count != oldNumPolygons_ | markerCreated;
				oldNumPolygons_ = polygons_.Count;
			}
			else if ( polygons_ == null && oldNumPolygons_ != 1 )
			{
				needMeshCreate = true;
				oldNumPolygons_ = 1;
			}

			// A mode change repositions the drag segments and may swap them for the new kind.
			if ( modeChanged )
			{
				DoAssignBlenderInstances();
			}

			CreatePolygonsCache();

			if ( cumulPoints_ != null )
			{
				UpdateMeshAndOrEntity( needMeshCreate, needMeshUpdate );
			}

			SetEntityVisibilityFlags();
		}

		#endregion

		#region SetAttachedLines

		ST.Vector3[] attachedLinesArrow1_;
		ST.Vector3[] attachedLinesArrow2_;

		/// <summary>
		/// A pair of all-zero corners means that arrow is absent. The mesh is rebuilt only when an
		/// arrow appears, disappears or moves, compared point by point.
		/// </summary>
		public void SetAttachedLines( ST.Vector3 attachedLinesArrow1_1, ST.Vector3 attachedLinesArrow1_2, ST.Vector3 attachedLinesArrow2_1, ST.Vector3 attachedLinesArrow2_2 )
		{
			ST.Vector3[] ArrowCorners1 = null;
			if ( attachedLinesArrow1_1 != ST.Vector3.ZERO || attachedLinesArrow1_2 != ST.Vector3.ZERO )
			{
				ArrowCorners1 = new ST.Vector3[] { attachedLinesArrow1_1, attachedLinesArrow1_2 };
			}

			ST.Vector3[] ArrowCorners2 = null;
			if ( attachedLinesArrow2_1 != ST.Vector3.ZERO || attachedLinesArrow2_2 != ST.Vector3.ZERO )
			{
				ArrowCorners2 = new ST.Vector3[] { attachedLinesArrow2_1, attachedLinesArrow2_2 };
			}

			if ( ( attachedLinesArrow1_ == null && ArrowCorners1 != null ) ||
				( attachedLinesArrow1_ != null && ArrowCorners1 == null ) ||
				( attachedLinesArrow1_ != null && ArrowCorners1 != null && !attachedLinesArrow1_.SequenceEqual( ArrowCorners1 ) )
				||
				( attachedLinesArrow2_ == null && ArrowCorners2 != null ) ||
				( attachedLinesArrow2_ != null && ArrowCorners2 == null ) ||
				( attachedLinesArrow2_ != null && ArrowCorners2 != null && !attachedLinesArrow2_.SequenceEqual( ArrowCorners2 ) )
				)
			{
				attachedLinesArrow1_ = ArrowCorners1;
				attachedLinesArrow2_ = ArrowCorners2;

				destroyMyMesh();
				if ( cumulPoints_ != null )
				{
					UpdateMeshAndOrEntity( true, true );
				}
			}
		}


		#endregion

		/// <summary>
		/// Zero-width plain lines leave the main pass and use the subclass VisibilityFlags instead,
		/// drawn in the queue after the main one when those flags differ from VF_MAIN. Everything
		/// else is drawn in the main pass, with the subclass bits cleared.
		/// </summary>
		private void SetEntityVisibilityFlags()
		{
			if ( entity_ == null ) return;

			if ( thickness_ == 0.0 && polygons_ == null )
			{
				entity_.VisibilityFlags = entity_.VisibilityFlags & ~VF_MAIN;  // turn off the main render
				entity_.VisibilityFlags = entity_.VisibilityFlags | VisibilityFlags; // turn on our visibility

				if ( VisibilityFlags != VF_MAIN )
				{
					entity_.RenderQueueGroup = (byte)( renderContext.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN + 1 );
				}
			}
			else
			{
				entity_.VisibilityFlags = entity_.VisibilityFlags & ~VisibilityFlags;
				entity_.VisibilityFlags = entity_.VisibilityFlags | VF_MAIN;  // make sure main render is enabled

				if ( VisibilityFlags != VF_MAIN )
				{
					entity_.RenderQueueGroup = (byte)( renderContext.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN );
				}
			}
		}

		/// <summary>
		/// Set the points for the centreline.
		/// </summary>
		virtual protected void UpdatePoints( IList<ST.Vector3> points )
		{
			// The points arrive node-relative when an instance node exists.
			this.points = points;
		}

		private void SetPointsForGeometryForShadow( IList<ST.Vector3> points )
		{
			sourcePoints = points;
		}

		private bool isClose( ST.Vector3 v1, ST.Vector3 v2 )
		{
			return ( v1 - v2 ).Length < 1e-3;
		}

		/// <summary>
		/// A first pass checks whether anything needs removing, so the input list is returned
		/// untouched in the common case. Each point is compared with its predecessor in the input,
		/// not with the last kept point, so a slow run can be dropped entirely: 0, 0.0006 and
		/// 0.0012 along one axis keep only 0.
		/// </summary>
		private IList<ST.Vector3> removeDuplicateConsecutivePoints( IList<ST.Vector3> pts )
		{
			if ( pts != null && pts.Count > 1 )
			{
				bool removalNeeded = false;
				ST.Vector3 p = pts[0];
				for ( int i = 1; i < pts.Count; ++i )
				{
					var q = pts[i];
					if ( isClose( q, p ) )
					{
						removalNeeded = true;
						break;
					}
					p = q;
				}

				if ( removalNeeded )
				{
					List<ST.Vector3> newPts = new List<ST.Vector3>();
					p = pts[0];
					newPts.Add( p );
					for ( int i = 1; i < pts.Count; ++i )
					{
						var q = pts[i];
						if ( !isClose( q, p ) )
						{
							newPts.Add( q );
						}
						p = q;
					}
					return newPts;
				}
			}
			return pts;
		}

		/// <summary>
		/// The points we are constructing the geometry along. It makes no difference whether this is closed or not.
		/// </summary>
		public void SetVertices( IList<ST.Vector3> pts )
		{
			IList<ST.Vector3> newPoints = pts;

			newPoints = removeDuplicateConsecutivePoints( newPoints );

			// Only the first point list recreates the mesh and entity; later lists update the
			// existing mesh in place.
			bool pointsChanged = cumulPoints_ == null && newPoints != null;

			if ( cumulPoints_ != null && newPoints != null )
			{
				if ( !cumulPoints_.SequenceEqual( newPoints ) )
				{
					bool shouldRecreateMesh = true;
					// Opt: Can cope by just translating the current mesh; that way
					// we don't have to go back to the data layer to get the data again.
					if ( cacheMesh_ && cache_ != null && cumulPoints_.Length > 0 && newPoints.Count > 0 )
					{
						// The first point's shift is the candidate translation; every other point
						// must move by the same amount, within 1e-3, for the cache to be kept.
						ST.Vector3 delta = newPoints[0] - cumulPoints_[0];
						if ( cumulPoints_.SequenceEqual( newPoints, new OffsetEqualityComparer( delta ) ) )
						{
							if ( parentSceneNodeForInstances_ == null )
							{
								foreach ( var c in cache_ )
								{
									for ( int i = 0; i < c.Vertices.Count; ++i )
									{
										var v = c.Vertices[i];
										v.Position = v.Position + delta;
										c.Vertices[i] = v;
									}
								}
							} else
							{
								parentTranslation_ = parentTranslation_ + delta;
							}
							// Rebuilt from the old points plus delta, so the stored points follow
							// the shifted cache rather than the caller's near-equal values.
							newPoints = new List<ST.Vector3>( cumulPoints_.Select( v => v + delta ) );

							shouldRecreateMesh = false;
						}
					}
					if ( shouldRecreateMesh )
						destroyMyMesh();
				}
				else
				{
					return;		// Nothing changed
				}
			}

			cumulPoints_ = newPoints.ToArray();

			if ( parentSceneNodeForInstances_ == null )
			{
				UpdatePoints( newPoints );
			}
			else
			{
				// The centroid becomes the node position and points are stored relative to it,
				// e.g. (0,0,0) and (2,0,0) give a node at (1,0,0) and points (-1,0,0) and (1,0,0).
				ST.Vector3 origin = newPoints.Select( v => v * ( 1.0 / newPoints.Count ) ).Aggregate( ( v1, v2 ) => v1 + v2 );
				parentTranslation_ = origin;

				parentSceneNodeForInstances_.Position = parentTranslation_;

				//  Subtract the parent translation from the actual points
				UpdatePoints( newPoints.Select( v => v - origin ).ToList() );
			}

			DoAssignBlenderInstances();
			// The converted cross-sections must exist before the mesh pulls its geometry through
			// GetGeometryData.
			CreatePolygonsCache();
			UpdateMeshAndOrEntity( pointsChanged, true );
		}

		#region IDrawingRef Members

		public void SetSelected( bool doSelect )
		{
			renderContext.RaiseFrame();
		}

		public void MoveTo( ST.Vector3 pos )
		{
		}

		public void Destroy()
		{
			// Set first so that no later update recreates the mesh or entity; the drag segments,
			// entity, instance node and mesh are then released in that order.
			isDead_ = true;
			if ( renderContext != null )
				renderContext.UnregisterObject( this );

			ClearDraggers();

			if ( entity_ != null )
			{
				destroyEntity();
			}

			if ( parentSceneNodeForInstances_ != null )
			{
				parentSceneNodeForInstances_.ParentSceneNode.RemoveChild( parentSceneNodeForInstances_ );
				renderContext.GetSceneManager().DestroySceneNode( parentSceneNodeForInstances_.Name );
				parentSceneNodeForInstances_ = null;
			}

			if ( mesh_ != null )
			{
				( (IDisposable)mesh_ ).Dispose();
				mesh_ = null;
			}

			renderContext.RaiseFrame();
		}

		IPositionedObject mObject;
		public IPositionedObject Object { get { return mObject; } set { mObject = value; } }

		#endregion

		#region IVisible Members

		public void SetUserLayerVisible( bool visible )
		{
			visible_ = visible;
			if ( entity_ != null )
				entity_.Visible = visible;
			draggers_.ForEach( ( d ) => d.Visible = visible );
			renderContext.RaiseFrame();
		}

		#endregion

		#region IOgreMoveableObject Members

		public string MoveableName { get { return entityName_; } }

		#endregion

		/// <summary>
		/// Only drops the geometry cache; the scene mesh is rebuilt on the next
		/// UpdateMeshAndOrEntity.
		/// </summary>
		private void destroyMyMesh()
		{
			cache_ = null;
		}

		private void buildMeshCache()
		{
			cacheOverflow_ = true;
			cache_ = CameraGeometry.CollectGeometry( this );
			cacheOverflow_ = false;
		}

		#region IIntersectable Members

		/// <summary>
		/// A thin line, with no polygons or zero pixel width, is tested segment by segment against
		/// half its thickness plus a few pixels. Lines with width then fall back to picking against
		/// cache_, so a plain line with thickness gets both tests.
		/// </summary>
		public SceneDisplay.HitResult IntersectedBy( ST.Ray ray, ogrebi.IOgreViewport vp )
		{
			if ( points != null )
			{
				if ( polygons_ == null || this.polygonPixelWidth_ == 0 )
				{
					// Special case, faster and includes arrow heads (as we are single-line)
					// The ray is in world space, so points kept relative to the instance node are
					// tested at their world positions.
					IList<ST.Vector3> worldPoints = parentSceneNodeForInstances_ == null ? points : points.Select( skipParentTranslation ).ToList();

					double lineExtent = 0.0;

					if ( parentSceneNodeForInstances_ == null )
					{
						lineExtent = ( this.thickness_ / 2 ) + CameraGeometry.PixelsToWorldDistance( SMALL_HIT_EXTENT_PIXELS, points, vp );
					}
					else
					{
						// Need to set extents in world space
						lineExtent = ( this.thickness_ / 2 ) + CameraGeometry.PixelsToWorldDistance( SMALL_HIT_EXTENT_PIXELS, worldPoints, vp );
					}

					for ( int i = 0; i < points.Count - 1; ++i )
					{
						if ( CameraGeometry.ClosestPointsOnRay( ray, worldPoints[i], worldPoints[i + 1] ).distToSegment <= lineExtent )
						{
							AldaLix.Vector3 mydir = ( points[i + 1] - points[i] );

							// cp is perpendicular to both the ray and the segment, so the plane
							// through the segment with normal normalToLine faces the ray as
							// squarely as possible; the reported point is where the ray meets that
							// plane.
							AldaLix.Vector3 cp = ( -ray.Direction ).CrossProduct( mydir.NormalisedCopy );
							AldaLix.Vector3 normalToLine = mydir.CrossProduct( cp.NormalisedCopy );

							var res = ray.Intersects( new AldaLix.Plane( normalToLine, worldPoints[i] ) );
							if ( res.first )
							{
								return new SceneDisplay.HitResult( (IList<IDrawingElement>)null, 0, ray.GetPoint( res.second ) );
							}
						}
					}
				}

				if ( ( polygons_ != null && this.polygonPixelWidth_ > 0 ) ||
					( polygons_ == null && this.thickness_ > 0 )
				)
				{
					if ( cache_ == null ) buildMeshCache();
					// Use a mesh intersection instead to really test it
					return CameraGeometry.PickGeometry( ray, cache_, this );
				}
			}
			return SceneDisplay.HitResult.NoHit;
		}

		/// <summary>
		/// Turns a node-relative point into its world position.
		/// </summary>
		private ST.Vector3 skipParentTranslation( ST.Vector3 v )
		{
			return v + parentTranslation_;
		}
		#endregion

		/// <summary>
		/// Without an instance node, the entity moves to the new node; with one, the instance node
		/// is re-parented instead. Drag segments are cleared for any non-root node, matching
		/// DoAssignBlenderInstances, which only places them near the root.
		/// </summary>
		public void ReparentTo( ogrebi.IOgreSceneNode scenenode )
		{
			if ( parentSceneNodeForInstances_ == null )
			{
				parentSceneNode_ = scenenode;
				if ( entity_ != null )
				{
					entity_.ParentSceneNode.DetachObject( entity_ );
					scenenode.AttachObject( entity_ );
				}
			}
			else
			{
				parentSceneNodeForInstances_.ParentSceneNode.RemoveChild( parentSceneNodeForInstances_ );
				scenenode.AddChild( parentSceneNodeForInstances_ );
			}

			if ( scenenode != renderContext.GetSceneManager().RootSceneNode )
			{
				ClearDraggers();
			}
		}

		public ogrebi.IOgreSceneNode ParentSceneNode { get { return getParentSceneNodeForInstances(); } }

		/// <summary>
		/// Whether this object is highlighted. Note that "Selected" has a
		/// different meaning, i.e. it has handles drawn or can be edited.
		/// </summary>
		public void SetHilighted( bool highlighted )
		{
			// Batch depth moves by one per call, so highlight and unhighlight calls must pair up
			// to keep it balanced; with no entity, neither the flags nor the depth change.
			if ( entity_ != null )
			{
				if ( highlighted )
				{
					entity_.AddVisibilityFlags( VF_HIGHLIGHT );
					renderContext.IncrementBatchDepth();
				}
				else
				{
					entity_.RemoveVisibilityFlags( VF_HIGHLIGHT );
					renderContext.DecrementBatchDepth();
				}
				renderContext.RaiseFrame();
			}
		}

		/// <summary>
		/// Null when this sub-entity has no local material.
		/// </summary>
		private string materialNameFor( int subEntityNumber )
		{
			if ( subEntityToMaterialName_.ContainsKey( subEntityNumber ) &&
				subEntityToMaterialName_[subEntityNumber].material != null )
				return subEntityToMaterialName_[subEntityNumber].material.RenderEngineName();
			return null;
		}

		virtual protected MaterialBuilder CreateLocalMaterialFor( MaterialBuilder rem )
		{
			return rem;
		}

		/// <summary>
		/// Reuses the cached material when the same source name is applied again; otherwise asks
		/// CreateLocalMaterialFor. A null result removes the entry: a null source with the default
		/// hook clears it, so the sub-entity returns to DefaultMaterial.
		/// </summary>
		private MaterialBuilder createLocalMaterialFor( int subEntityNumber, MaterialBuilder rem )
		{
			bool okay = true;

			MaterialBuilder newMaterial = null;
			CachedMaterial cache = default( CachedMaterial );
			bool cacheHadItem = rem != null && subEntityToMaterialName_.TryGetValue( subEntityNumber, out cache );
			if ( cacheHadItem && cache.materialName == rem.Name )
			{
				// Just using a pre-existing one, or the same one again
				newMaterial = cache.material;
				okay = false;
			}
			if ( okay )
			{
				// We have our own instance created
				newMaterial = CreateLocalMaterialFor( rem );
			}
			if ( newMaterial == null )
			{
				subEntityToMaterialName_.Remove( subEntityNumber );
			}
			else
			{
				subEntityToMaterialName_[subEntityNumber] = new CachedMaterial( newMaterial, rem != null ? rem.Name : null );
			}

			return newMaterial;
		}

		#region IMaterialAttachable Members

		public void SetMaterial( IList<IDrawingElement> faceHighlight, int subEntityNumber, AldaLix.IMaterial material )
		{
			// Sub-entity numbers outside the current geometry count are ignored. The choice is
			// still recorded when no entity exists yet, and AssignMaterialsToLines applies it once
			// an entity is created.
			if ( subEntityNumber >= 0 && subEntityNumber < NumberOfGeometry )
			{
				MaterialBuilder mat = material as MaterialBuilder;
				var rem = createLocalMaterialFor( subEntityNumber, mat );
				if ( entity_ != null )
				{
					var subEntity = entity_.GetSubEntity( subEntityNumber );
					var fullMaterialName = rem != null ? rem.RenderEngineName() : DefaultMaterial;

					if ( fullMaterialName != null && subEntity.MaterialName != fullMaterialName )
						subEntity.MaterialName = fullMaterialName;
				}
			}
		}
		/// <summary>
		/// Sub-entities without an entry keep the DefaultMaterial set in createEntity.
		/// </summary>
		private void AssignMaterialsToLines()
		{
			if ( entity_ != null )
			{
				for ( int subEntityIter = 0; subEntityIter < entity_.NumSubEntities; ++subEntityIter )
				{
					var subEntity = entity_.GetSubEntity( subEntityIter );

					CachedMaterial cache;
					bool subEntityFound = subEntityToMaterialName_.TryGetValue( subEntityIter, out cache );
					if ( subEntityFound )
					{
						var fullMaterialName = cache.material != null ? cache.material.RenderEngineName() : DefaultMaterial;

						if ( fullMaterialName != null && subEntity.MaterialName != fullMaterialName )
							subEntity.MaterialName = fullMaterialName;
					}
				}
			}
		}
		#endregion

		#region ISpatial Members

		/// <summary>
		/// True if any centreline point, at its world position, lies in the volume.
		/// </summary>
		public bool IsInside( ST.PlaneBoundedVolume pbv )
		{
			foreach ( var pt in points )
			{
				if ( CameraGeometry.IsInsideVolume( pbv, pt + ( parentSceneNodeForInstances_ != null ? parentTranslation_ : AldaLix.Vector3.ZERO ) ) )
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Treats v2 as equal to v1 when it is v1 moved by offset, within 1e-3; used with
		/// SequenceEqual to spot a pure translation.
		/// </summary>
		private class OffsetEqualityComparer : IEqualityComparer<ST.Vector3>
		{
			private readonly ST.Vector3 offset_;

			public OffsetEqualityComparer( ST.Vector3 offset )
			{
				offset_ = offset;
			}

			public bool Equals( ST.Vector3 v1, ST.Vector3 v2 )
			{
				return ( v2 - v1 - offset_ ).Length < 1e-3;
			}

			public int GetHashCode( ST.Vector3 v )
			{
				return v.GetHashCode();
			}
		}

		/// <summary>
		/// materialName is the source material's name, compared on later calls to decide whether
		/// the local copy can be reused.
		/// </summary>
		private struct CachedMaterial
		{
			public readonly MaterialBuilder material;
			public readonly string materialName;

			public CachedMaterial( MaterialBuilder material, string materialName )
			{
				this.material = material;
				this.materialName = materialName;
			}
		}
	}
}
