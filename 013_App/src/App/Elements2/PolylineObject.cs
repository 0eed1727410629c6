using System.Collections.Generic;
using System.Linq;
using AgentPopulations;
using App.ChartHosting;
using App.Drawing;
using App.Expressions;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;

namespace App.Elements2
{
	/// <summary>
	/// Scene polyline with optional per-vertex direction arrows; vertices are stored relative to
	/// their average, which becomes the scene node position.
	/// </summary>
	internal class PolylineObject : SceneDisplay.ISceneObject, IGeometrySource2, ILinkPolyline, ILineVertices, IDrawingElement, SceneDisplay.IRegionBounded
	{
		/// <summary>
		/// A very simple class representing a line drawn from one point to another.
		/// </summary>
		
#region Stuff for uniquely naming stuff
		/// <summary>
		/// Only needed for naming Ogre-Related stuff
		/// </summary>
		private static int m_nextID = 0;
		protected static int NextInstanceId
		{
			// Pre-increment, so the first id handed out is 1; ids are only used to keep Ogre
			// object names unique.
			get { return ++m_nextID; }
		}
#endregion
		
		private uint m_normalColor = /*ARGB*/0xFF00FF00;	// Green
		private uint m_selectedColor = /*ARGB*/0xFF00C000;	// Dark green

		// Objects and Nodes
		private OgreBindingInterfaces.IOgreManualObject m_line = null;
		private OgreBindingInterfaces.IOgreManualObject m_directions = null;
		private OgreBindingInterfaces.IOgreSceneNode m_sceneNode = null;
		
		// Other Class Members
		private readonly SceneDisplay m_universe;		// reference to universe
		/// <summary>
		/// Only a capacity hint for the line's manual object; lines with more vertices still work.
		/// </summary>
		private const int m_desiredPointsPerLine = 5;
		private AldaLix.Vector3[] m_centeredVertices;
		private AldaLix.Vector3[] m_inputVertices;
		private AldaLix.Vector3 m_centeredPosition;
		private bool m_selected = false;
		private IPositionedObject m_object;
		
		// Arrow Constants
		private const double m_arrowLength = 5.0; // length in 3D space
		/// <summary>
		/// Matches AlignArrowForLineAtLineIndex: shaft start and end, then two head strokes of two
		/// points each.
		/// </summary>
		private const int m_pointsPerArrow = 6; // points yielded for each direction arrow
		private const double arrowWidthRatio = 0.2; // relative to arrowLength
		
		public PolylineObject(SceneDisplay u)
		{
			m_universe = u;
			m_sceneNode = m_universe.GetSceneManager().RootSceneNode.CreateChildSceneNode();
			
			// Ogre object names must be unique per scene manager; the directions object reuses
			// this name with a suffix.
			string lineName = "SimpleLine" + NextInstanceId.ToString();
			
			{
				// Create line, freehand
				// Create manual object
				m_line = m_universe.GetSceneManager().CreateManualObject(lineName);
				m_line.Dynamic = true;
				m_line.EstimateVertexCount(m_desiredPointsPerLine);
				// Indicate we're about to input verts
				m_line.Begin(MaterialNormal, OgreBindingInterfaces.OgreRenderOperation.LineStrip);
				// add dummy verts
				m_line.Position(0, 0, 0);
				// Two coincident placeholder vertices give the section a valid line to create;
				// SetVertices and SetParameters replace them via BeginUpdate(0).
				m_line.Normal(Vector3.UNIT_Y);
				m_line.Position(0, 0, 0);
				m_line.Normal(Vector3.UNIT_Y);
				// Done
				m_line.End();
				// Both objects share these query and visibility flags; SetSelected later toggles
				// bit 1 of the visibility mask on top of the 8 set here.
				m_line.QueryFlags = 4;
				m_line.VisibilityFlags = 8;
				m_line.CastShadows = false;
				// One queue after the main queue, so lines draw after the main scene geometry.
				m_line.RenderQueueGroup = (byte)(m_universe.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN + 1);
				// Bind to node
				m_sceneNode.AttachObject(m_line);
			}
			
			// Create directions
			{
				// Create manual object
				m_directions = m_universe.GetSceneManager().CreateManualObject(lineName + "::Directions");
				m_directions.Dynamic = true;
				m_directions.EstimateVertexCount(30); // overestimate, ok if it's not just right
				// Indicate we're about to input verts
				m_directions.Begin(MaterialNormal, OgreBindingInterfaces.OgreRenderOperation.LineList);
				// add dummy verts
				m_directions.Position(0, 0, 0);
				m_directions.Normal(Vector3.UNIT_Y);
				m_directions.Position(0, 0, 0);
				m_directions.Normal(Vector3.UNIT_Y);
				// Done
				m_directions.End();
				m_directions.QueryFlags = 4;
				m_directions.VisibilityFlags = 8;
				m_directions.CastShadows = false;
				m_directions.RenderQueueGroup = (byte)(m_universe.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN + 1);
				// Bind to node
				m_sceneNode.AttachObject(m_directions);
			}
		}
		/// <summary>
		/// Materials are cached by root and ARGB colour and never destroyed, so instances with the
		/// same colour share one material, e.g. root "/SimpleLine" with 0xFF00FF00 gives suffix
		/// "/SimpleLine::FF00FF00".
		/// </summary>
		private string MakeMaterialPermanentForColor( string root, ColourValue color )
		{
			// see if the material exists under a name based on the color
			string name = MaterialNames.ConstantColorUnlitMaterial + root + "::" + color.GetAsARGB().ToString("X");
			if(!m_universe.GetEngine().GetMaterialManager().Exists(name))
			{
				// if it doesn't exist, create it
				m_universe.GetEngine().GetMaterialManager().CreateClone(name, MaterialNames.ConstantColorUnlitMaterial);
				m_universe.GetEngine().GetMaterialManager().ModifyColor( name, color );
			}
			return name;
		}
		private string MaterialNormal
		{
			get { ColourValue color = new ColourValue(); color.SetAsARGB(m_normalColor);return MakeMaterialPermanentForColor( "/SimpleLine", color); }
		}
		private string MaterialSelected
		{
			get { ColourValue color = new ColourValue(); color.SetAsARGB(m_selectedColor);return MakeMaterialPermanentForColor( "/SelectedSimpleLine", color); }
		}
		private void SetColors()
		{
			m_line.SetMaterialName(0, m_selected ? MaterialSelected : MaterialNormal);
			m_directions.SetMaterialName(0, m_selected ? MaterialSelected : MaterialNormal);
		}
		/// <summary>
		/// The list must be non-empty: Aggregate without a seed throws on an empty sequence.
		/// </summary>
		public void SetVertices( System.Collections.Generic.IList<AldaLix.Vector3> vertices )
		{
			// Calculate the average (a position that will represent the line)
			var average = vertices.Select( v => v * (1.0/vertices.Count)).Aggregate( (v1,v2) => v1 + v2);
			m_centeredVertices = vertices.Select( v=> v - average ).ToArray();
			m_inputVertices = vertices.ToArray();
			// Node position plus centred vertex gives the world position; IsInside relies on this.
			m_centeredPosition = average; // add this to the node translation to get real position
			
			m_sceneNode.Position = m_centeredPosition;
			
			{
				// update manual object
				m_line.BeginUpdate(0);
				
				// generate position vertices (with normals of 'up')
				foreach( var v in m_centeredVertices )
				{
					m_line.Position( v );
					m_line.Normal( Vector3.UNIT_Y );
				}
				
				// Done
				m_line.End();
				
				var minBounds = new AldaLix.Vector3( 1,1,1 );
				var bounds = new AldaLix.AxisAlignedBox();
				foreach( var v in m_centeredVertices )
					bounds.Merge( v );
				// Padding by 1 on every axis keeps the box from having zero thickness, e.g. for a
				// line lying flat in one plane, so it is not culled.
				m_line.BoundingBox = new AldaLix.AxisAlignedBox(bounds.Minimum - minBounds, bounds.Maximum + minBounds);
				
				m_universe.RaiseFrame();
			}
		}
		public void SetSelected(bool s)
		{
			m_selected = s;
			SetColors();
			// change visibility
			if( s ) {
				// Bit 1 is the visibility bit used by FloorPlane as well, so selected lines also
				// appear in viewports that only show that bit.
				m_line.AddVisibilityFlags( 1 );
				m_directions.AddVisibilityFlags( 1 );
			} else {
				m_line.RemoveVisibilityFlags( 1 );
				m_directions.RemoveVisibilityFlags( 1 );
			}
			m_universe.RaiseFrame();
		}
		public void MoveTo(Vector3 t)
		{
		}
		public void	Destroy()
		{
			if(m_universe != null)
				m_universe.UnregisterObject(this);
			
			// Objects are detached before they are destroyed, and the node is removed from the
			// root before it is destroyed by name.
			m_sceneNode.DetachObject(m_line);
			m_sceneNode.DetachObject(m_directions);
			
			m_universe?.GetSceneManager().DestroyManualObject(m_line);
			m_universe?.GetSceneManager().DestroyManualObject(m_directions);
			
			m_universe?.GetSceneManager().RootSceneNode.RemoveChild(m_sceneNode);
			
			m_universe?.GetSceneManager().DestroySceneNode(m_sceneNode.Name);
			// After Destroy every member is null, so any further call on this instance throws.
			m_sceneNode = null;
			m_line = null;
			m_directions = null;
			
			m_universe?.RaiseFrame();
		}
		public IPositionedObject Object
		{
			get {return m_object;}
			set {m_object = value;}
		}
		public void SetUserLayerVisible( bool v )
		{
			m_line.Visible = v;
			m_directions.Visible = v;
			m_universe.RaiseFrame();
		}
		public string MoveableName
		{
			get {return m_line.Name;}
		}
		public SceneDisplay.HitResult IntersectedBy( Ray ray, IOgreViewport viewport )
		{
			if( m_centeredVertices != null )
			{
				// Candidate segments are those whose closest distance to the ray is within this
				// tolerance, derived from the arrow length via the camera.
				double maxDist = CameraGeometry.PixelsToWorldDistance(m_arrowLength,m_inputVertices,viewport);
				for( int i = 0 ; i < m_centeredVertices.Length - 1 ; ++i )
				{
					// Only segments between consecutive vertices are tested; a line with one
					// vertex never hits.
					var rayIntersection = CameraGeometry.ClosestPointsOnRay(ray,m_inputVertices[i],m_inputVertices[i+1]);
					if( rayIntersection.cYD <= maxDist )
				    {
				        // perform accurate hit detection using the two line points we've found to be close to the ray
						var dir = m_centeredVertices[i+1] - m_centeredVertices[i]; // line direction
						// find the cross product of the negative ray direction and the line direction; sure to be orthogonal
						var r_dir = -ray.Direction;
						// The ray is intersected with a plane that contains the segment and faces
						// the ray as closely as possible, giving the hit point on the line.
						r_dir = r_dir.CrossProduct(dir.NormalisedCopy);
						// find the cross product of the line direction and the first cross product; sure to be orthogonal
						var p_dir = dir.CrossProduct(r_dir.NormalisedCopy);
						// create a plane with that normal through one of the line vertices
						var p = new AldaLix.Plane(p_dir,m_inputVertices[i]); // normal canonical, doesn't matter
						var intersection = ray.Intersects( p );
						if( intersection.first )
						{
							// The first close segment whose plane is hit wins, so overlapping
							// segments report the lower index.
							return new SceneDisplay.HitResult( ray.GetPoint(intersection.second) );
						}
				    }
				}
			}
			return SceneDisplay.HitResult.NoHit;
		}
		public void ReparentTo( IOgreSceneNode m )
		{
			m_sceneNode.ParentSceneNode.RemoveChild(m_sceneNode);
			m.AddChild(m_sceneNode);
		}
		public IOgreSceneNode ParentSceneNode { get { return m_sceneNode; } }
		public int NumberOfGeometry
		{
			// Geometry 0 is the line strip, geometry 1 the direction arrows; any other index gives
			// a default GeometryData.
			get { return 2; }
		}
		public GeometryData GetGeometryData( int geometryIndex, IList<PNTCVert> vertsOut, IList<ushort> pointListOut )
		{
			switch (geometryIndex)
			{
			case 0:
				// line geometry
				foreach (var v in this.m_centeredVertices)
				{
					vertsOut.Add( new PNTCVert( v, Vector3.UNIT_Y, ColourValue.White, Vector2.ZERO) );
				}
				foreach (var i in Enumerable.Range(0,m_centeredVertices.Length))
				{
					// Indices are ushort, so geometry beyond 65536 vertices would wrap.
					pointListOut.Add( (ushort)i );
				}
				return new GeometryData( MaterialNormal, GeometryType.Lines );
			case 1:
			{
				// directions geometry
				int size = 0;
				foreach (var l in DirectionVectors)
				{
					vertsOut.Add( new PNTCVert( l, Vector3.UNIT_Y, ColourValue.White, Vector2.ZERO) );
					size++;
				}
				foreach (var i in Enumerable.Range(0,size))
				{
					pointListOut.Add( (ushort)i );
				}
				return new GeometryData( MaterialNormal, GeometryType.LineList );
			}
			default:
				// Callers get a default value rather than an exception for an out-of-range index.
				return default(GeometryData);
			}
		}
		public Vector3 Translation { get { return m_centeredPosition; } }
		public Vector3 Scale { get { return Vector3.UNIT_SCALE; } }
		public Quaternion Orientation { get { return Quaternion.IDENTITY; } }
		public bool IsInside( PlaneBoundedVolume v )
		{
			foreach (var vert in m_centeredVertices)
			{
				if( CameraGeometry.IsInsideVolume(v,vert + m_centeredPosition ) )
					return true;
			}
			return false;
		}
		/// <summary>
		/// p gives one direction vector per vertex, used both as arrow direction and length; n and
		/// s are ARGB colours for the normal and selected states.
		/// </summary>
		public void SetParameters(IList<Vector3> p, uint n, uint s)
		{
			this.m_directionPoints = p;
			bool changedColors = false;
			if( this.m_normalColor != n || this.m_selectedColor != s )
			{
				this.m_normalColor = n;
				this.m_selectedColor = s;
				changedColors = true;
			}

			// The arrow object is rebuilt on every call, even when the colours are unchanged.
			m_directions.BeginUpdate(0);
			foreach( var ld in DirectionVectors )
			{
				m_directions.Position( ld );
				m_directions.Normal( Vector3.UNIT_Y );
			}
			m_directions.End();

			if( changedColors )
				SetColors();
			m_universe.RaiseFrame();
		}
		
		// -------------------------------------------------------------
		//      HELPERS (OTHERS)
		// -------------------------------------------------------------

		private IList<AldaLix.Vector3> m_directionPoints;
		private IEnumerable<AldaLix.Vector3> DirectionVectors
		{
			get
			{
				// For each direction point, yields a line from the vertex along the direction,
				// followed by the two strokes of its arrow head; all put into a LINE geometry.
				
				// arrows
				if( m_directionPoints == null ) yield break;
				// Each direction point pairs with the centred vertex at the same index, so there
				// must not be more direction points than vertices.
				for( int i = 0 ; i < m_directionPoints.Count ; ++i )
				{
					foreach( var point in AlignArrowForLineAtLineIndex( m_centeredVertices[i], m_directionPoints[i] ) )
						yield return point;
				}
			}
		}
		private IEnumerable<AldaLix.Vector3> AlignArrowForLineAtLineIndex( Vector3 A, Vector3 B )
		{
			Vector3 center = A;
			Vector3 direction = B;
			
			yield return center;
			yield return center + direction;
			
			// rotate the arrow head so it matches with flow
			var q = CameraGeometry.RotationFromDirection(direction);
			// The head size scales with the arrow, e.g. a direction of length 10 gives a head 2
			// long and 2 wide.
			double arrowLength = (double)direction.Length;
			double arrowWidth = arrowLength * arrowWidthRatio;
			var arrowHead = new AldaLix.Vector3(arrowLength, 0, 0);
			
			// bottom point of arrowHead
			var bp = new AldaLix.Vector3( arrowHead.x - arrowWidth, 0, arrowHead.z + arrowWidth * 0.5 );
			var bp2 = new AldaLix.Vector3( arrowHead.x - arrowWidth, 0, arrowHead.z - arrowWidth * 0.5 );
			
			arrowHead = q * arrowHead + center;
			bp = q * bp + center;
			bp2 = q * bp2 + center;
			
			yield return bp;
			yield return arrowHead;
			// arrowHead appears twice because the line list needs pairs: (bp, tip) and (tip, bp2).
			yield return arrowHead; // A
			yield return bp2;
		}
	}
}
