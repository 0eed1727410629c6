/*
 * Draws a polygon as an Ogre entity whose mesh is generated from three subsets: a filled face,
 * side walls, and a styled border line. When the polygon has thickness, the face subset also gets
 * a reversed bottom face. The constructor registers the mesh with a GeometrySource that calls back
 * into GetGeometryData. It then creates a uniquely named entity and attaches it to a child scene
 * node in camera-relative scenes, or to the root node otherwise. SetParameters stores points and
 * styles, re-centres the points on that child node, and rebuilds the mesh in place. Pick geometry
 * is gathered lazily, and per-subset materials set through SetMaterial are returned in
 * GeometryData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OgreBindingInterfaces;
using AldaLix;
using EvlaRex;
using AgentPopulations;
using AutoCompleteUi;
using App.ChartHosting;
using App.Expressions;
using App.ModelHelper;

namespace App.Elements2
{
	internal class PolygonShape : ILineStyled, IDrawingElement, SceneDisplay.ISceneObject, IGeometrySource2, IMaterialAssigner
	{
		#region Member Data

		/// <summary>
		/// Shared by all instances and increased once per construction, giving names such as
		/// Polygon1 and Polygon2 for the entity and its mesh.
		/// </summary>
		private static int							sPolygonCounter;
		private readonly IOgreMeshInfo				mMeshInfo;

		private IOgreEntity							mMesh;
		private IOgreSceneNode?						mSubObjectSceneNode;
		private readonly SceneDisplay				mScene;
		private readonly GeometrySource				mGeometrySource;
		/// <summary>
		/// Null until SetParameters is called. When a child node exists, the points are stored
		/// relative to the node's position.
		/// </summary>
		private IList<Vector3>?						mTransformedPoints;
		private uint								mPolygonColourColor;
		private uint								mBorderColourColor;
		private double								mLineWidthValue;
		private double								mThicknessOfSolid;
		private LineStyle							mLineStyle;
		/// <summary>
		/// Subset 0 is the face, 1 the side walls and 2 the border; mMaterials has one slot for
		/// each.
		/// </summary>
		private const int 							mNumberGeometry = 3;
		private IPositionedObject					mObject;
		private CameraGeometry.GeometryBuffers[]?	mPickGeometry;
		private Vector3								mCenterOffsetOnGround = Vector3.ZERO;
		private readonly MaterialBuilder[]			mMaterials = new MaterialBuilder[3];

		#endregion

		#region Construction

		protected static int NextPolygonId()
		{
			return ++sPolygonCounter;
		}

		public PolygonShape( SceneDisplay aScene )
		{
			mScene			= aScene;

			var polygonName	= "Polygon" + NextPolygonId().ToString();
			var meshName	= polygonName + "::Mesh";
			mGeometrySource = new GeometrySource( this );

			// The mesh is registered under meshName before the entity is created, because the
			// entity is created from that mesh name.
			mMeshInfo		= mScene.GetEngine().GetMeshCreator().SetupStandardMesh( meshName, mGeometrySource );

			mMesh			= mScene.GetSceneManager().CreateEntity( polygonName, meshName );
			mMesh.SetMaterialName( MaterialNames.LitColorMaterial );

			if( mScene.IsCameraRelative() )
				mSubObjectSceneNode = mScene.GetSceneManager().RootSceneNode.CreateChildSceneNode();

			(mSubObjectSceneNode ?? mScene.GetSceneManager().RootSceneNode).AttachObject( mMesh );

			mMesh.QueryFlags = 1u;
		}

		/// <summary>
		/// Hook for subclasses. The base class returns the points unchanged.
		/// </summary>
		protected virtual IList<Vector3> TransformPoints( IList<Vector3> zeroBasedPoints )
		{
			return zeroBasedPoints;
		}

		/// <summary>
		/// Keeps the x and z of the transformed point as a 2D texture coordinate.
		/// </summary>
		private Vector2 transform2D( Matrix4 aM, Vector3 v )
		{
			var transformed = aM * v;
			return new Vector2( transformed.x, transformed.z );
		}

		#endregion

		#region GeometryProvider Implementation

		public int NumberOfGeometry   => mNumberGeometry;

		public GeometryData GetGeometryData(int aGeometryIndex, IList<PNTCVert> aVertices, IList<ushort> aFaceIndices)
		{
			// Called once per subset index, and the polygon is triangulated again on every call.
			var transformedPoints = TransformPoints( mTransformedPoints );
			var builder	  = new Triangulator(transformedPoints);
			ColourValue aFillColor = default;
			aFillColor.SetAsARGB( mPolygonColourColor );

			// Lifts the top face by the thickness. A negative thickness is clamped to zero, which
			// puts the top face at the base.
			Vector3 aBorderTranslate = new Vector3( 0, Math.Max( 0, mThicknessOfSolid ), 0 );
			Matrix4 axes2d = new Matrix4();
			// Builds a frame with x along the first edge, y up and z across. axes2d moves the
			// first point to the origin and rotates into that frame. Example: points (0,0,0),
			// (2,0,0), (2,0,3) give edge1 (1,0,0) and edge2 (0,0,1), so the rotation is identity
			// and (2,0,3) gets UV (2,3).
			if (builder.GetPoints().Count > 2)
			{
				Vector3 edge1 = (transformedPoints[1] - transformedPoints[0]).NormalisedCopy;
				Vector3 localY = Vector3.UNIT_Y;
				Vector3 edge2 = (edge1.CrossProduct(localY)).NormalisedCopy;
				var rot = new Matrix3();
				rot.FromAxes( edge1, localY, edge2 );
				axes2d = new Matrix4(rot.Inverse()) * Matrix4.GetTrans(-transformedPoints[0]);
			}

			if( aGeometryIndex == 0 )
			{
				// Top vertices take indices 0 to n-1; bottom vertices follow at n to 2n-1.
				ushort baseIndex = 0;
				foreach( Vector3 v in builder.GetPoints() )
				{
					// Create optional TEXCOORD for UV texture-map
					var basepoint = transform2D(axes2d, v);
					aVertices.Add( new PNTCVert( v+aBorderTranslate,
						Vector3.UNIT_Y, aFillColor, basepoint));
				}
				foreach(ushort i in builder.GetTriangles())
				{
					aFaceIndices.Add( i );
				}
				baseIndex += (ushort)builder.GetPoints().Count;
				
				if (mThicknessOfSolid > 0d)
				{
					foreach( Vector3 v in builder.GetPoints() )
					{
						// Create optional TEXCOORD for UV texture-map
						var basepoint = transform2D(axes2d, v);
						aVertices.Add( new PNTCVert( v,
							Vector3.NEGATIVE_UNIT_Y, aFillColor, basepoint));
					}
					// Walking the triangle list backwards reverses each triangle's corner order,
					// which flips the winding so the bottom faces downward.
					for(int i=builder.GetTriangles().Count-1; i>=0; --i)
					{
						aFaceIndices.Add( (ushort)(builder.GetTriangles()[i] + baseIndex));
					}
					baseIndex += (ushort)builder.GetPoints().Count;
				}
			}
			else if( aGeometryIndex == 1 )
			{
				// Sides
				if( mThicknessOfSolid > 0d )
				{
					ushort baseIndex = 0;
					double currentTexCoordX1 = 0d;

					// Every edge of every triangle gets a wall quad. IsBoundaryEdge only decides
					// whether the texture coordinate moves on.
					for( int i=0; i < builder.GetTriangles().Count; i += 3 )
					{
						int i1 = builder.GetTriangles()[ i+0 ];
						int i2 = builder.GetTriangles()[ i+1 ];
						int i3 = builder.GetTriangles()[ i+2 ];

						stripLine( aVertices, aFaceIndices, i1,       i2,       builder.GetPoints(), aBorderTranslate, aFillColor,  builder.IsBoundaryEdge( i1, i2 ), ref baseIndex, ref currentTexCoordX1 );
						stripLine( aVertices, aFaceIndices, i2,       i3,       builder.GetPoints(), aBorderTranslate, aFillColor,  builder.IsBoundaryEdge( i2, i3 ), ref baseIndex, ref currentTexCoordX1 );
						stripLine( aVertices, aFaceIndices, i3,       i1,       builder.GetPoints(), aBorderTranslate, aFillColor,  builder.IsBoundaryEdge( i3, i1 ), ref baseIndex, ref currentTexCoordX1 );
					}
				}
			}
			else if( aGeometryIndex == 2 )
			{
				// The border is built by LineMeshBuilder from the stored colour, width, thickness
				// and style.
				LineMeshBuilder.AddStyledLine( aVertices, aFaceIndices, transformedPoints, mBorderColourColor, mLineWidthValue, mThicknessOfSolid, mLineStyle, 0 );
			}

			// The material name is null when no material has been assigned to this subset.
			return new GeometryData( getMaterialFor( aGeometryIndex ) );
		}

		#endregion

		#region Utility Functions

		/// <summary>
		/// Adds one wall quad for an edge: the two upper vertices are raised by the border offset
		/// and the two lower ones sit at the base. u runs along the accumulated edge length and v
		/// goes from 0 at the top to the thickness at the bottom. Example: an edge of length 5
		/// starting at u 2 spans u 2 to 7.
		/// </summary>
		private static void stripLine( IList<PNTCVert> aVertices, IList<ushort> aFaceIndices, int i1, int i2, IList<Vector3> aPoints, Vector3 aBorderTranslate, ColourValue aFillColor, bool aAdvanceTexCoord, ref ushort currentBaseIndex, ref double currentTexCoordX1 )
		{
			// Normal of the side face
			Vector3 edge	= aPoints[ i2 ] - aPoints[ i1 ];
			Vector3 normal	= ( edge.NormalisedCopy.CrossProduct(Vector3.UNIT_Y) );
			double len		= edge.Length;

			double currentTexCoordX2 = currentTexCoordX1 + len;

            aVertices.Add( new PNTCVert(  aPoints[ i1 ] + aBorderTranslate, normal, aFillColor, new Vector2( currentTexCoordX1, 0 ) ));
            aVertices.Add( new PNTCVert(  aPoints[ i2 ] + aBorderTranslate, normal, aFillColor, new Vector2( currentTexCoordX2, 0 ) ));
            aVertices.Add( new PNTCVert(  aPoints[ i1 ], 	                normal, aFillColor, new Vector2( currentTexCoordX1, aBorderTranslate.y ) ));
			aVertices.Add( new PNTCVert(  aPoints[ i2 ],                    normal, aFillColor, new Vector2( currentTexCoordX2, aBorderTranslate.y ) ));
				
			// Two triangles, (2,3,1) and (1,0,2), cover the quad, and the base index then moves
			// past its four vertices.
			aFaceIndices.Add( (ushort)(currentBaseIndex+2));
			aFaceIndices.Add( (ushort)(currentBaseIndex+3));
			aFaceIndices.Add( (ushort)(currentBaseIndex+1));
				
			aFaceIndices.Add( (ushort)(currentBaseIndex+1));
			aFaceIndices.Add( (ushort)(currentBaseIndex+0));
			aFaceIndices.Add( (ushort)(currentBaseIndex+2));

			currentBaseIndex += 4;
			
			if( aAdvanceTexCoord ) // Texture coordinates run on along the outer edges only
				currentTexCoordX1 += len;
		}

		public void SetParameters( IList<Vector3> aTransformedPoints, uint aPolygonColourColor, double aLineWidthValue, LineStyle aLineStyle, uint aBorderColourColor, double aThicknessOfSolid )
		{
			mThicknessOfSolid	= aThicknessOfSolid;
			mTransformedPoints	= aTransformedPoints;
			mPolygonColourColor	= aPolygonColourColor;
			mBorderColourColor	= aBorderColourColor;
			mLineWidthValue		= aLineWidthValue;
			mLineStyle			= aLineStyle;

			if( mSubObjectSceneNode != null )
			{
				// Averages by scaling each point by 1/n and summing. For example, (0,0,0),
				// (4,0,0), (4,0,2), (0,0,2) give (2,0,1). Aggregate throws on an empty list, so at
				// least one point is needed here.
				var avgCenter = mTransformedPoints.Select( p => p * ( 1d / mTransformedPoints.Count ) ).Aggregate( ( v, point ) => v + point );
				mCenterOffsetOnGround = avgCenter;

				mSubObjectSceneNode.Position = avgCenter;
				// The node carries the centre and the mesh is built around the node's origin.
				mTransformedPoints = mTransformedPoints.Select( p => p - avgCenter ).ToList();
			}

			// Cached pick geometry would describe the old shape, so it is dropped and rebuilt on
			// the next IntersectedBy.
			invalidatePickGeometry();
			mMesh.CastShadows = true;

			if( mMeshInfo.MeshName != null )
			{
				// Regenerates the mesh through GeometrySource, which calls GetGeometryData for
				// each subset, then asks the scene to redraw.
				mMeshInfo.UpdateInPlace();
				mScene.RaiseFrame();
			}
		}

		private void invalidatePickGeometry()
		{
			mPickGeometry = null;
		}

		#endregion
		
		#region ISceneObject Implementation

		public void SetSelected( bool aSelected )
		{
			mScene.RaiseFrame();
		}

		public void MoveTo( Vector3 aPosition )
		{
		}

		/// <summary>
		/// Unregisters the polygon, detaches and destroys the entity, removes and destroys the
		/// child node if there is one, and finally disposes the mesh info. mMesh is null
		/// afterwards.
		/// </summary>
		public void Destroy()
		{
			if( mScene != null )
				mScene.UnregisterObject( this );

			mMesh.ParentSceneNode.DetachObject( mMesh );
			mScene?.GetSceneManager().DestroyEntity( mMesh );
			mMesh = null;

			if( mSubObjectSceneNode != null )
			{
				mSubObjectSceneNode.ParentSceneNode.RemoveChild( mSubObjectSceneNode );
				mScene?.GetSceneManager().DestroySceneNode( mSubObjectSceneNode.Name );
				mSubObjectSceneNode = null;
			}
			
			mScene?.RaiseFrame();
			mMeshInfo.Dispose();
		}

		public SceneDisplay.HitResult IntersectedBy( Ray aRay, IOgreViewport aViewport )
		{
			// Collected once and reused until SetParameters invalidates it.
			if( mPickGeometry == null )
				mPickGeometry = CameraGeometry.CollectGeometry( this );
			return CameraGeometry.PickGeometry( aRay, mPickGeometry, this );
		}

		public void ReparentTo( IOgreSceneNode aSceneNode )
		{
			mMesh.ParentSceneNode.DetachObject( mMesh );
			aSceneNode.AttachObject( mMesh );
		}

		public IOgreSceneNode ParentSceneNode => mMesh.ParentSceneNode;

		/// <summary>
		/// Translation, scale and orientation report identity because positions are baked into the
		/// generated vertices and the child node.
		/// </summary>
		public Vector3 Translation
		{
			get => Vector3.ZERO;
		}

		public Vector3 Scale
		{
			get => Vector3.UNIT_SCALE;
		}

		public Quaternion Orientation
		{
			get => Quaternion.IDENTITY;
		}

		/// <summary>
		/// Subset indices of 3 or more are ignored. A null material switches the sub-entity back to
		/// the lit colour material. A non-null material must be a MaterialBuilder because of the
		/// cast. The sub-entity's name is only assigned when it differs from the current one.
		/// </summary>
		public void SetMaterial(IList<IDrawingElement> aScenePanelChildren, int aMeshSubsetIndex, IMaterial aMaterial)
		{
			if( aMeshSubsetIndex < NumberOfGeometry && mMesh != null )
			{
				mMaterials[ aMeshSubsetIndex ] = (MaterialBuilder) aMaterial;
				var materialName = aMaterial == null ? MaterialNames.LitColorMaterial : ((MaterialBuilder) aMaterial).GetName();
				var subMesh = mMesh.GetSubEntity( aMeshSubsetIndex );
				if( materialName != null && subMesh.MaterialName != materialName )
					subMesh.MaterialName = materialName;
			}
		}
		
		/// <summary>
		/// Supplies the stored material's name to GetGeometryData, or null when none has been set.
		/// </summary>
		private String? getMaterialFor( int aMeshSubsetIndex )
		{
			if( mMaterials[ aMeshSubsetIndex ] != null )
				return mMaterials[ aMeshSubsetIndex ].GetName();
			return null;
		}
		
		#endregion
		
		#region Layer Membership

		public string MoveableName => mMesh.Name;

		public void SetUserLayerVisible(bool aVisible)
		{
			mMesh.Visible = aVisible;
			mScene.RaiseFrame();
		}
		
		#endregion

		#region IDrawingElement

		public IPositionedObject Object
		{
			get { return mObject; }
			set { mObject = value; }
		}

		#endregion
	}
}
