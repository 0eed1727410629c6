using System;
using System.Collections.Generic;
using System.Linq;
using AldaLix;

namespace App.Elements2
{
    /// <summary>
    /// A piece of geometry seen through a change: each vertex passed through a transform (a
    /// group's placement of its child), and the material name through a resolver (a per-piece
    /// override). Without a transform the vertices stay as they are; without a resolver the
    /// piece's own material name is kept.
    /// </summary>
    internal sealed class TransformedPiece : IGeometryPieceSource
    {
        private readonly IGeometryPieceSource piece;
        private readonly Func<PNTCVert, PNTCVert> transform;
        private readonly Func<string, string> resolveMaterialName;

        public TransformedPiece(IGeometryPieceSource piece, Func<PNTCVert, PNTCVert> transform, Func<string, string> resolveMaterialName)
        {
            this.piece = piece;
            this.transform = transform;
            this.resolveMaterialName = resolveMaterialName;
        }

        public IGeometryPieceSourceData OpenData()
        {
            return new Data(piece.OpenData(), transform, resolveMaterialName);
        }

        private sealed class Data : IGeometryPieceSourceData
        {
            private readonly IGeometryPieceSourceData data;
            private readonly Func<PNTCVert, PNTCVert> transform;
            private readonly Func<string, string> resolveMaterialName;

            public Data(IGeometryPieceSourceData data, Func<PNTCVert, PNTCVert> transform, Func<string, string> resolveMaterialName)
            {
                this.data = data;
                this.transform = transform;
                this.resolveMaterialName = resolveMaterialName;
            }

            public GeometryType Type => data.Type;

            public string MaterialName => resolveMaterialName != null ? resolveMaterialName(data.MaterialName) : data.MaterialName;

            public int NumVertices => data.NumVertices;

            public IEnumerable<PNTCVert> Vertices => transform != null ? data.Vertices.Select(transform) : data.Vertices;

            public PNTCVert GetVertex(int index) => transform != null ? transform(data.GetVertex(index)) : data.GetVertex(index);

            public int NumTangents => data.NumTangents;

            public IEnumerable<Vector4> Tangents => data.Tangents;

            public int NumSkeletalVertices => data.NumSkeletalVertices;

            public IEnumerable<SkeletalVert> SkeletalVertices => data.SkeletalVertices;

            public int NumIndices => data.NumIndices;

            public IEnumerable<ushort> Indices => data.Indices;

            public ushort GetIndex(int index) => data.GetIndex(index);

            public void Dispose()
            {
                data.Dispose();
            }
        }
    }
}
