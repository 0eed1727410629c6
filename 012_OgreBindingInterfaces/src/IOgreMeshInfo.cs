/*
 * A disposable handle for one named mesh, with a skeleton flag and calls to invalidate, load,
 * reload or update it.
 */
using System;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreMeshInfo : IDisposable
{
    string MeshName { get; }
    bool   HasSkeleton { get; }
    void   Invalidate();
    void   Reload();
    void   Load();
    void   UpdateInPlace();
}
