// Stand-in for the WW.Cad CAD file library, which no registry serves: its file readers. DXF
// files in the ASCII format are read (the $INSUNITS header variable and the ENTITIES section);
// binary DXF and DWG files are refused with an exception.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using WW.Cad.Base;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Math;

namespace WW.Cad.IO
{
   public static class DxfReader
   {
      public static DxfModel Read( string fileName )
      {
         return Read( fileName, null );
      }

      /// <summary>
      /// Reads an ASCII DXF file; progress goes from 0 to 1 as the file is read.
      /// </summary>
      public static DxfModel Read( string fileName, ProgressEventHandler progressEventHandler )
      {
         var pairs = ReadPairs( fileName, progressEventHandler );
         var model = new DxfModel();
         string section = null;
         for( int i = 0; i < pairs.Count; i++ )
         {
            var pair = pairs[ i ];
            if( pair.Code == 0 && pair.Value == "SECTION" && i + 1 < pairs.Count && pairs[ i + 1 ].Code == 2 )
            {
               section = pairs[ ++i ].Value;
               continue;
            }
            if( pair.Code == 0 && pair.Value == "ENDSEC" )
            {
               section = null;
               continue;
            }
            if( section == "HEADER" && pair.Code == 9 && pair.Value == "$INSUNITS" && i + 1 < pairs.Count )
            {
               int units;
               if( int.TryParse( pairs[ i + 1 ].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out units ) && Enum.IsDefined( typeof( DrawingUnits ), units ) )
                  model.Header.InsUnits = (DrawingUnits) units;
            }
            else if( section == "ENTITIES" && pair.Code == 0 )
            {
               int end = i + 1;
               while( end < pairs.Count && pairs[ end ].Code != 0 )
                  end++;
               AddEntity( model, pair.Value, pairs.GetRange( i + 1, end - i - 1 ) );
               i = end - 1;
            }
         }
         return model;
      }

      private struct Pair
      {
         public int Code;
         public string Value;
      }

      private static List<Pair> ReadPairs( string fileName, ProgressEventHandler progress )
      {
         var pairs = new List<Pair>();
         using( var stream = File.OpenRead( fileName ) )
         using( var reader = new StreamReader( stream ) )
         {
            string codeLine;
            long lastReported = 0;
            while( (codeLine = reader.ReadLine()) != null )
            {
               string value = reader.ReadLine();
               int code;
               if( value == null || !int.TryParse( codeLine.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code ) )
               {
                  if( pairs.Count == 0 && codeLine.StartsWith( "AutoCAD Binary DXF", StringComparison.Ordinal ) )
                     throw new NotSupportedException( "Binary DXF files cannot be read; save the drawing as ASCII DXF." );
                  throw new InvalidDataException( string.Format( "Not a DXF file: group code expected near pair {0}.", pairs.Count + 1 ) );
               }
               pairs.Add( new Pair { Code = code, Value = value.Trim() } );
               if( progress != null && stream.Length > 0 && stream.Position - lastReported > stream.Length / 20 )
               {
                  lastReported = stream.Position;
                  progress( null, new ProgressEventArgs( (float) stream.Position / stream.Length ) );
               }
            }
         }
         progress?.Invoke( null, new ProgressEventArgs( 1f ) );
         return pairs;
      }

      private static double Number( string value )
      {
         double result;
         double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out result );
         return result;
      }

      private static void AddEntity( DxfModel model, string kind, List<Pair> groups )
      {
         DxfEntity entity;
         switch( kind )
         {
         case "LINE":
            var line = new DxfLine { Start = new Vector4D( 0, 0, 0, 1 ), End = new Vector4D( 0, 0, 0, 1 ) };
            foreach( var g in groups )
            {
               switch( g.Code )
               {
               case 10: line.Start.X = Number( g.Value ); break;
               case 20: line.Start.Y = Number( g.Value ); break;
               case 30: line.Start.Z = Number( g.Value ); break;
               case 11: line.End.X = Number( g.Value ); break;
               case 21: line.End.Y = Number( g.Value ); break;
               case 31: line.End.Z = Number( g.Value ); break;
               }
            }
            entity = line;
            break;
         case "LWPOLYLINE":
            var polyline = new DxfLwPolyline();
            double elevation = 0;
            foreach( var g in groups )
            {
               switch( g.Code )
               {
               case 38: elevation = Number( g.Value ); break;
               case 70: polyline.Closed = ((int) Number( g.Value ) & 1) != 0; break;
               case 10: polyline.Vertices.Add( new Vector4D( Number( g.Value ), 0, 0, 1 ) ); break;
               case 20:
                  if( polyline.Vertices.Count > 0 )
                  {
                     var last = polyline.Vertices[ polyline.Vertices.Count - 1 ];
                     last.Y = Number( g.Value );
                     polyline.Vertices[ polyline.Vertices.Count - 1 ] = last;
                  }
                  break;
               }
            }
            for( int v = 0; v < polyline.Vertices.Count; v++ )
            {
               var vertex = polyline.Vertices[ v ];
               vertex.Z = elevation;
               polyline.Vertices[ v ] = vertex;
            }
            entity = polyline;
            break;
         case "3DFACE":
            var face = new Dxf3DFace();
            for( int c = 0; c < 4; c++ )
               face.Corners[ c ] = new Vector4D( 0, 0, 0, 1 );
            foreach( var g in groups )
            {
               int corner = g.Code % 10;
               if( g.Code >= 10 && g.Code <= 13 )
                  face.Corners[ corner ].X = Number( g.Value );
               else if( g.Code >= 20 && g.Code <= 23 )
                  face.Corners[ corner ].Y = Number( g.Value );
               else if( g.Code >= 30 && g.Code <= 33 )
                  face.Corners[ corner ].Z = Number( g.Value );
               else if( g.Code == 70 )
                  face.InvisibleEdgeFlags = (int) Number( g.Value );
            }
            entity = face;
            break;
         case "TEXT":
            entity = new DxfText { Text = groups.Find( g => g.Code == 1 ).Value };
            break;
         case "MTEXT":
            entity = new DxfMText { Text = groups.Find( g => g.Code == 1 ).Value };
            break;
         case "HATCH":
            entity = new DxfHatch();
            break;
         case "WIPEOUT":
            entity = new DxfWipeout();
            break;
         default:
            model.AddUnsupported( kind );
            return;
         }

         foreach( var g in groups )
         {
            if( g.Code == 62 )
               entity.ColorIndex = (int) Number( g.Value );
            else if( g.Code == 60 )
               entity.Visible = Number( g.Value ) == 0;
         }
         model.Entities.Add( entity );
      }
   }

   public static class DwgReader
   {
      /// <summary>
      /// DWG is a closed binary format that the stand-in cannot read: it always throws.
      /// </summary>
      public static DxfModel Read( string fileName )
      {
         if( !File.Exists( fileName ) )
            throw new FileNotFoundException( "The drawing file was not found.", fileName );
         throw new NotSupportedException( "DWG files cannot be read; save the drawing as ASCII DXF and import that." );
      }
   }
}
