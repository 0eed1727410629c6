using System;
using System.Collections.Generic;

namespace AldaLix
{
   /// <summary>
   /// Defines a source of geometry that can be used to store multiple pieces
   /// of geometry as a single source
   /// </summary>
   public interface IGeometryPieceSource
   {
      /// <summary>
      /// Each call returns a new IGeometryPieceSourceData, which the caller owns and must dispose
      /// to release file locks or memory. Indices and GetIndex use ushort, so one piece can
      /// reference at most 65,536 vertices, numbered 0 to 65535.
      /// </summary>
      IGeometryPieceSourceData OpenData();
   }

   /// <summary>
   /// Defines a piece of geometry. It is assumed all vertices of a piece
   /// of geometry share the same type and use the SAME material.
   /// This interface must inherit IDisposable because it can deal with 
   /// locks on data files on disk for example.
   /// </summary>
   public interface IGeometryPieceSourceData : IDisposable
   {
      /// <summary>
      /// Type of the presentable data (triangles, lines, line lists)
      /// </summary>
      GeometryType Type { get; }
      /// <summary>
      /// Name of the material used to present this piece
      /// </summary>
      string MaterialName { get; }
      /// <summary>
      /// Number of vertices that define the geometry
      /// </summary>
      int NumVertices { get; }
      /// <summary>
      /// Enumerates over the vertices
      /// </summary>
      IEnumerable<PNTCVert> Vertices { get; }
      /// <summary>
      /// Returns an individual PNTCvert. This should not be called directly
      /// by thousands of geometry objects never rendered at once. Frame based
      /// rendering operations can efficiently enumerate vertices.
      /// </summary>
      PNTCVert GetVertex( int index );
      /// <summary>
      /// Number of tangents.
      /// </summary>
      int NumTangents { get; }
      /// <summary>
      /// Enumerates over the tangents
      /// </summary>
      IEnumerable<Vector4> Tangents { get; }
      /// <summary>
      /// Number of skeletal vertices. Should be same as NumVertices
      /// or zero
      /// </summary>
      int NumSkeletalVertices { get; }
      /// <summary>
      /// Enumerates over the skeletal vertices
      /// </summary>
      IEnumerable<SkeletalVert> SkeletalVertices { get; }
      /// <summary>
      /// Total index count
      /// </summary>
      int NumIndices { get; }
      /// <summary>
      /// Enumerates over the indices
      /// </summary>
      IEnumerable<ushort> Indices { get; }
      /// <summary>
      /// Returns an individual index. This should not be called directly
      /// by thousands of geometry objects never rendered at once. Frame based
      /// rendering operations can efficiently enumerate indices.
      /// </summary>
      ushort GetIndex( int index );
   }
}
