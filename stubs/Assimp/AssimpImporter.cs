// Stand-in for the Assimp importer library (AssimpImporter.dll, the C++/CLI wrapper of assimp) that the
// 3D importer console loads: it reads Wavefront OBJ files (positions, texture coordinates, normals,
// polygon faces, materials from the mtllib's Kd colour and map_Kd texture) into pieces of at most
// 65535 vertices, one run of pieces per material; any other format is refused with the importer's error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AldaLix;

namespace AssimpImporter
{
    public class AssimpImporter
    {
        private readonly string fileName;
        private readonly bool ignoreUncoloredFaces;
        private readonly bool skipMaterials;

        public AssimpImporter(string fileName, bool ignoreUncoloredFaces, string splitFile, bool skipMaterials)
        {
            this.fileName = fileName;
            this.ignoreUncoloredFaces = ignoreUncoloredFaces;
            this.skipMaterials = skipMaterials;
        }

        public AssimpGeometryImport Import()
        {
            var result = new AssimpGeometryImport();
            if (!string.Equals(Path.GetExtension(fileName), ".obj", StringComparison.OrdinalIgnoreCase))
            {
                result.Error = "No suitable reader found for the file format of file \"" + fileName + "\".";
                return result;
            }
            try
            {
                result.Pieces = ReadObj();
            }
            catch (Exception e)
            {
                result.Error = e.Message;
            }
            return result;
        }

        private class ObjMaterial
        {
            public ColourValue Colour = ColourValue.White;
            public string Texture;
        }

        private List<AssimpGeometryPiece> ReadObj()
        {
            var positions = new List<Vector3>();
            var texCoords = new List<Vector2>();
            var normals = new List<Vector3>();
            var materials = new Dictionary<string, ObjMaterial>();
            var current = new Dictionary<string, AssimpGeometryPiece>();
            var pieces = new List<AssimpGeometryPiece>();
            string material = null;
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            foreach (string raw in File.ReadAllLines(fileName))
            {
                string[] t = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0 || t[0].StartsWith("#"))
                    continue;
                switch (t[0])
                {
                    case "v": positions.Add(new Vector3(D(t[1]), D(t[2]), D(t[3]))); break;
                    case "vt": texCoords.Add(new Vector2(D(t[1]), 1 - (t.Length > 2 ? D(t[2]) : 0))); break;
                    case "vn": normals.Add(new Vector3(D(t[1]), D(t[2]), D(t[3]))); break;
                    case "usemtl": material = t.Length > 1 ? t[1] : null; break;
                    case "mtllib": ReadMaterials(Path.Combine(folder, raw.Trim().Substring(6).Trim()), materials); break;
                    case "f":
                        if (material == null && ignoreUncoloredFaces)
                            break;
                        ObjMaterial m = null;
                        if (!skipMaterials && material != null)
                            materials.TryGetValue(material, out m);
                        AssimpGeometryPiece piece;
                        string key = material ?? string.Empty;
                        if (!current.TryGetValue(key, out piece) || piece.Vertices.Count + 3 * (t.Length - 3) > ushort.MaxValue)
                        {
                            piece = new AssimpGeometryPiece { Type = GeometryType.Triangles };
                            if (m != null && m.Texture != null)
                            {
                                piece.BitmapFileName = Path.Combine(folder, m.Texture);
                                piece.BitmapName = Path.GetFileNameWithoutExtension(m.Texture);
                            }
                            current[key] = piece;
                            pieces.Add(piece);
                        }
                        var corners = new List<PNTCVert>();
                        for (int i = 1; i < t.Length; i++)
                        {
                            string[] refs = t[i].Split('/');
                            var vertex = new PNTCVert { Position = positions[Index(refs[0], positions.Count)], Color = m != null ? m.Colour : ColourValue.White };
                            if (refs.Length > 1 && refs[1].Length > 0)
                                vertex.TexCoord = texCoords[Index(refs[1], texCoords.Count)];
                            vertex.Normal = refs.Length > 2 && refs[2].Length > 0 ? normals[Index(refs[2], normals.Count)] : Vector3.ZERO;
                            corners.Add(vertex);
                        }
                        // The face's own normal where the file gives none.
                        Vector3 faceNormal = (corners[1].Position - corners[0].Position).CrossProduct(corners[2].Position - corners[0].Position).NormalisedCopy;
                        for (int i = 0; i < corners.Count; i++)
                        {
                            PNTCVert c = corners[i];
                            if (c.Normal == Vector3.ZERO)
                                c.Normal = faceNormal;
                            corners[i] = c;
                        }
                        // A polygon becomes a fan of triangles around its first corner.
                        for (int i = 2; i < corners.Count; i++)
                        {
                            foreach (PNTCVert c in new[] { corners[0], corners[i - 1], corners[i] })
                            {
                                piece.Indices.Add((ushort)piece.Vertices.Count);
                                piece.Vertices.Add(c);
                            }
                        }
                        break;
                }
            }
            return pieces;
        }

        private static void ReadMaterials(string path, Dictionary<string, ObjMaterial> materials)
        {
            if (!File.Exists(path))
                return;
            ObjMaterial m = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string[] t = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length < 2)
                    continue;
                if (t[0] == "newmtl")
                    materials[t[1]] = m = new ObjMaterial();
                else if (m != null && t[0] == "Kd" && t.Length > 3)
                    m.Colour = new ColourValue(D(t[1]), D(t[2]), D(t[3]));
                else if (m != null && t[0] == "map_Kd")
                    m.Texture = t[t.Length - 1];
            }
        }

        private static double D(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>OBJ indices count from 1; a negative one counts back from the last element read.</summary>
        private static int Index(string s, int count)
        {
            int i = int.Parse(s, CultureInfo.InvariantCulture);
            return i < 0 ? count + i : i - 1;
        }
    }

    public class AssimpGeometryImport
    {
        public string Error;
        public List<AssimpGeometryPiece> Pieces;
        public AssimpSkeletonInformation SkeletonInformation;
        public string Information;
    }

    public class AssimpGeometryPiece
    {
        public string BitmapFileName;
        public string BitmapName;
        public string NormalMapFileName;
        public string RoughnessMapFileName;
        public string MetalnessMapFileName;
        public string AmbientOcclusionMapFileName;
        public string DisplacementMapFileName;
        public GeometryType Type;
        public List<PNTCVert> Vertices = new List<PNTCVert>();
        public List<ushort> Indices = new List<ushort>();
        public List<SkeletalVert> SkeletalVertices;
        public List<Vector4> Tangents = new List<Vector4>();
    }

    /// <summary>The bones and animations of a file; OBJ files have none.</summary>
    public class AssimpSkeletonInformation
    {
        public ushort[] BoneHierarchy;
        public string[] BoneNames;
        public SkeletonBonePosition[] BindingPose;
        public List<AssimpAnimation> Animations;
    }

    public class AssimpAnimation
    {
        public string Name;
        public double TimeInSeconds;
        public SkeletonAnimationFrame[] Frames;
        public double DistanceInMeters;
    }
}
