/*
 * Builds a mesh from an IGeometrySource under a mesh name and returns its IOgreMeshInfo. It also
 * reports mesh counts, names, memory use and the material of a sub-mesh by index.
 */
using System.Collections.Generic;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreMeshCreator
{
    IOgreMeshInfo SetupStandardMesh(string meshName, IGeometrySource source);
    int LoadedCount { get; }
    int TotalCount { get; }
    string MemorySize { get; }
    IEnumerable<string> Names { get; }
    string GetMaterialForSubMeshOfMesh(string meshName, int subMeshIndex);
    void NotifyDeviceRestored();
}
