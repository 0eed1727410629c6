/*
 * Sub-mesh data from a mesh reader. Vertices are returned as plain and skeletal lists for a given
 * offset. IsShortIndices tells whether to call GetShortIndices or GetIndices, and a material name
 * is included.
 */
using System.Collections.Generic;
using AldaLix;

namespace OgreBindingInterfaces;

public struct OgreSubMeshVertexSet
{
    public List<PNTCVert>     Vertices;
    public List<SkeletalVert> SkeletalVertices;
}

public interface IOgreSubMesh
{
    OgreSubMeshVertexSet GetVertices(Vector3 offset);
    bool IsShortIndices { get; }
    List<uint> GetIndices();
    List<ushort> GetShortIndices();
    string TextureMaterialName { get; }
}
