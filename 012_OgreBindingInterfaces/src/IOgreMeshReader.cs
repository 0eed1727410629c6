/*
 * A disposable reader that IOgrePlugin.CreateMeshReader opens from a file name. It gives a mesh's
 * bounds, its sub-meshes, the skeleton bone hierarchy, bone names, the bind pose and the
 * animations.
 */
using System;
using System.Collections.Generic;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreMeshReader : IDisposable
{
    AxisAlignedBox BoundingBox { get; }
    IEnumerable<IOgreSubMesh> GetSubMeshes();
    ushort[] SkeletonBoneHierarchy { get; }
    string[] SkeletonBoneNames { get; }
    OgreMeshBoneLocation[] SkeletonBindingPose { get; }
    IEnumerable<IOgreMeshAnimation> Animations { get; }
}
