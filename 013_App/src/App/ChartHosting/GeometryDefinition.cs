/*
 * Pairs one geometry source with an engine mesh that is created lazily, and counts the objects
 * using it. Each instance gets a process-wide id in its mesh name, so no two instances share a
 * mesh name. EnsureMesh builds the mesh on first use. Releasing the last reference invalidates the
 * mesh, or disposes it if Dispose has already been called.
 */
using System;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;
using App.Facility;

namespace App.ChartHosting
{
    /// <summary>
    /// Reference-counted source geometry and the mesh created from it.
    /// </summary>
    internal sealed class GeometryDefinition : DefinitionBase, IDisposable
    {
        private static int nextDefinitionId;

        /// <summary>
        /// Pre-increments the shared counter, so the first id is 1 and the first mesh is named
        /// GeometryDefinition1::Mesh.
        /// </summary>
        private static int NextDefinitionId
        {
            get
            {
                return ++nextDefinitionId;
            }
        }

        public GeometryDefinition( SceneDisplay scene, IGeometrySource geometry )
        {
            this.scene = scene;
            this.geometry = geometry;
            this.meshName = "GeometryDefinition" + NextDefinitionId.ToString() + "::Mesh";
        }

        public IGeometrySource Geometry
        {
            get
            {
                return this.geometry;
            }
        }

        /// <summary>
        /// Creates the mesh only on the first call and returns the cached info after that. MeshName
        /// goes through here, so reading it also builds the mesh.
        /// </summary>
        internal IOgreMeshInfo EnsureMesh()
        {
            if ( this.meshInfo == null )
            {
                this.meshInfo = this.scene.GetEngine().GetMeshCreator().SetupStandardMesh( this.meshName, this.geometry );
            }
            return this.meshInfo;
        }

        public string MeshName
        {
            get
            {
                return this.EnsureMesh().MeshName;
            }
        }

        public void AddReference()
        {
            ++this.referenceCount;
        }

        // Returns true when the last reference was released.
        public bool ReleaseReference()
        {
            // A release with no matching reference clamps the count back to zero and reports a
            // last release without touching the mesh.
            --this.referenceCount;
            if ( this.referenceCount < 0 )
            {
                this.referenceCount = 0;
                return true;
            }
            // At zero, the mesh is disposed if Dispose already ran; otherwise it is only
            // invalidated and kept.
            if ( this.referenceCount <= 0 )
            {
                if ( this.meshInfo == null )
                {
                    return true;
                }
                if ( this.disposed )
                {
                    ( (IDisposable)this.meshInfo ).Dispose();
                }
                else
                {
                    this.meshInfo.Invalidate();
                }
                return true;
            }
            return false;
        }

        public int ReferenceCount
        {
            get
            {
                return this.referenceCount;
            }
        }

        public void Dispose()
        {
            // While references are still held, the mesh is left alone. Because disposed is now
            // true, the final ReleaseReference disposes it.
            this.disposed = true;
            if ( this.referenceCount == 0 && this.meshInfo != null )
            {
                ( (IDisposable)this.meshInfo ).Dispose();
            }
        }

        private readonly SceneDisplay scene;
        private readonly IGeometrySource geometry;
        private readonly string meshName;
        private IOgreMeshInfo meshInfo;
        private int referenceCount;
        private bool disposed;
    }
}
