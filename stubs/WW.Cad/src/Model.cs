// Stand-in for the WW.Cad CAD file library, which no registry serves: a drawing model and its
// entities. Only the entities that plain ASCII DXF files carry most (lines, light-weight
// polylines, 3D faces) are drawn; texts, hatches and wipeouts are kept so they can be hidden;
// all other entity kinds are listed in UnsupportedObjects.
using System.Collections.Generic;
using WW.Cad.Drawing;
using WW.Cad.Model.Entities;
using WW.Drawing;
using WW.Math;

namespace WW.Cad.Base
{
   public delegate void ProgressEventHandler( object sender, ProgressEventArgs e );

   public class ProgressEventArgs : System.EventArgs
   {
      public ProgressEventArgs( float progress )
      {
         Progress = progress;
      }

      /// <summary>How much is done, from 0 to 1.</summary>
      public float Progress { get; }
   }
}

namespace WW.Cad.Model
{
   /// <summary>
   /// Drawing units, numbered as the DXF header variable $INSUNITS numbers them.
   /// </summary>
   public enum DrawingUnits
   {
      Unitless = 0,
      Inches = 1,
      Feet = 2,
      Miles = 3,
      Millimeters = 4,
      Centimeters = 5,
      Meters = 6,
      Kilometers = 7,
      Microinches = 8,
      Mils = 9,
      Yards = 10,
      Angstroms = 11,
      Nanometers = 12,
      Microns = 13,
      Decimeters = 14,
      Decameters = 15,
      Hectometers = 16,
      Gigameters = 17,
      AstronomicalUnits = 18,
      LightYears = 19,
      Parsecs = 20
   }

   public class DxfHeader
   {
      public DrawingUnits InsUnits { get; set; }
   }

   /// <summary>
   /// A kind of object that was read but cannot be drawn, with how many there were.
   /// </summary>
   public class UnsupportedObject
   {
      public UnsupportedObject( string name )
      {
         Name = name;
      }

      public string Name { get; }
      public int Count { get; set; }
      /// <summary>The object type number of a DWG file; 0 for DXF.</summary>
      public int DwgObjectType { get; set; }
   }

   public class DxfModel
   {
      public DxfHeader Header { get; } = new DxfHeader();
      public List<DxfEntity> Entities { get; } = new List<DxfEntity>();
      public List<UnsupportedObject> UnsupportedObjects { get; } = new List<UnsupportedObject>();

      internal void AddUnsupported( string name )
      {
         UnsupportedObject found = UnsupportedObjects.Find( u => u.Name == name );
         if( found == null )
         {
            found = new UnsupportedObject( name );
            UnsupportedObjects.Add( found );
         }
         found.Count++;
      }

      /// <summary>
      /// Hands every visible entity to the factory, transformed by the context's matrix.
      /// </summary>
      public void Draw( DrawContext.Surface context, IGraphicsFactory graphicsFactory )
      {
         foreach( DxfEntity entity in Entities )
         {
            if( entity.Visible )
               entity.Draw( context, graphicsFactory );
         }
      }
   }
}

namespace WW.Cad.Model.Entities
{
   public abstract class DxfEntity
   {
      public bool Visible { get; set; } = true;

      /// <summary>The AutoCAD colour index (group 62); 256 means the layer's colour.</summary>
      public int ColorIndex { get; set; } = 256;

      internal virtual void Draw( DrawContext.Surface context, IGraphicsFactory graphicsFactory )
      {
      }

      internal ArgbColor Color( DrawContext.Surface context )
      {
         switch( ColorIndex )
         {
         case 1: return new ArgbColor( 255, 0, 0 );
         case 2: return new ArgbColor( 255, 255, 0 );
         case 3: return new ArgbColor( 0, 255, 0 );
         case 4: return new ArgbColor( 0, 255, 255 );
         case 5: return new ArgbColor( 0, 0, 255 );
         case 6: return new ArgbColor( 255, 0, 255 );
         case 8: return new ArgbColor( 128, 128, 128 );
         case 9: return new ArgbColor( 192, 192, 192 );
         default:
            // Colour 7, and the layer colour, which is not read, contrast with the background.
            return context.Config.BackgroundIsBlack ? new ArgbColor( 255, 255, 255 ) : new ArgbColor( 0, 0, 0 );
         }
      }
   }

   public class DxfLine : DxfEntity
   {
      public Vector4D Start;
      public Vector4D End;

      internal override void Draw( DrawContext.Surface context, IGraphicsFactory graphicsFactory )
      {
         graphicsFactory.SetColor( Color( context ) );
         graphicsFactory.CreateSegment( context.Transform.Transform( Start ), context.Transform.Transform( End ) );
      }
   }

   public class DxfLwPolyline : DxfEntity
   {
      public List<Vector4D> Vertices { get; } = new List<Vector4D>();
      public bool Closed { get; set; }

      internal override void Draw( DrawContext.Surface context, IGraphicsFactory graphicsFactory )
      {
         if( Vertices.Count < 2 )
            return;
         graphicsFactory.SetColor( Color( context ) );
         graphicsFactory.CreatePolyline( Vertices.ConvertAll( v => context.Transform.Transform( v ) ), Closed );
      }
   }

   /// <summary>
   /// A three- or four-cornered face; a triangle repeats its third corner as the fourth.
   /// </summary>
   public class Dxf3DFace : DxfEntity
   {
      public Vector4D[] Corners { get; } = new Vector4D[ 4 ];
      /// <summary>Group 70: bit n set hides edge n.</summary>
      public int InvisibleEdgeFlags { get; set; }

      internal override void Draw( DrawContext.Surface context, IGraphicsFactory graphicsFactory )
      {
         graphicsFactory.SetColor( Color( context ) );
         var points = new List<Vector4D>();
         foreach( var corner in Corners )
            points.Add( context.Transform.Transform( corner ) );
         var edges = new List<bool>();
         for( int i = 0; i < 4; i++ )
            edges.Add( (InvisibleEdgeFlags & (1 << i)) == 0 );
         if( Corners[ 3 ].X == Corners[ 2 ].X && Corners[ 3 ].Y == Corners[ 2 ].Y && Corners[ 3 ].Z == Corners[ 2 ].Z )
            graphicsFactory.CreateTriangle( points[ 0 ], points[ 1 ], points[ 2 ], edges.GetRange( 0, 3 ) );
         else
            graphicsFactory.CreateQuad( points, edges );
      }
   }

   public class DxfText : DxfEntity
   {
      public string Text { get; set; }
   }

   public class DxfMText : DxfEntity
   {
      public string Text { get; set; }
   }

   public class DxfAttribute : DxfEntity
   {
   }

   public class DxfBlock
   {
      public List<DxfEntity> Entities { get; } = new List<DxfEntity>();
   }

   /// <summary>
   /// A block reference. Blocks are not read, so Block stays null.
   /// </summary>
   public class DxfInsertBase : DxfEntity
   {
      public DxfBlock Block { get; set; }
      public List<DxfAttribute> Attributes { get; } = new List<DxfAttribute>();
   }

   public class DxfDimension : DxfEntity
   {
      public DxfBlock Block { get; set; }
   }

   public class DxfWipeout : DxfEntity
   {
   }

   /// <summary>
   /// A filled area. Boundaries are not read, so a read hatch has no boundary paths.
   /// </summary>
   public class DxfHatch : DxfEntity
   {
      public List<BoundaryPath> BoundaryPaths { get; } = new List<BoundaryPath>();

      public class BoundaryPath
      {
         public List<Edge> Edges { get; } = new List<Edge>();

         public abstract class Edge
         {
         }

         public class LineEdge : Edge
         {
            public Point2D Start;
            public Point2D End;
         }
      }
   }
}

namespace WW.Cad.Drawing
{
   /// <summary>
   /// What drawing a model produces: the factory gets colours and primitives in model order.
   /// </summary>
   public interface IGraphicsFactory
   {
      void SetColor( ArgbColor color );
      void CreateSegment( Vector4D vertex0, Vector4D vertex1 );
      void CreatePolyline( IList<Vector4D> vertices, bool closed );
      void CreateTriangle( Vector4D vertex0, Vector4D vertex1, Vector4D vertex2, IList<bool> edgeVisibility );
      void CreateQuad( IList<Vector4D> vertices, IList<bool> edgeVisibility );
      void CreateTexturedTriangles( byte[] rgbaData, int imageWidth, int imageHeight, Vector3D normal,
         IList<WW.Math.Geometry.Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<Vector4D> vertices );
      void CreateTexturedTriangles( IBitmap image, Vector3D normal,
         IList<WW.Math.Geometry.Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<Vector4D> vertices );
   }

   public class GraphicsConfig
   {
      public static readonly GraphicsConfig AcadLikeWithBlackBackground = new GraphicsConfig( true );

      private GraphicsConfig( bool backgroundIsBlack )
      {
         BackgroundIsBlack = backgroundIsBlack;
      }

      internal bool BackgroundIsBlack { get; }
   }

   /// <summary>
   /// Shared between drawings of a model so text is triangulated once; text is not drawn by
   /// the stand-in, so it stays empty.
   /// </summary>
   public class CharTriangulationCache
   {
   }

   public class DrawContext
   {
      /// <summary>
      /// Drawing into surfaces (triangles and lines) with a transform.
      /// </summary>
      public abstract class Surface
      {
         protected Surface( WW.Cad.Model.DxfModel model, GraphicsConfig config, Matrix4D transform )
         {
            Model = model;
            Config = config;
            Transform = transform;
         }

         internal WW.Cad.Model.DxfModel Model { get; }
         internal GraphicsConfig Config { get; }
         internal Matrix4D Transform { get; }

         /// <summary>
         /// The model space of a drawing.
         /// </summary>
         public class ModelSpace : Surface
         {
            public ModelSpace( WW.Cad.Model.DxfModel model, GraphicsConfig config, Matrix4D transform, CharTriangulationCache cache )
               : base( model, config, transform )
            {
            }
         }
      }
   }
}
