using OgreBindingInterfaces;
using System;

namespace App.ChartHosting
{
    /// <summary>
    /// One drawing of a mesh definition on a scene node. The node belongs to the caller: the
    /// drawing attaches its entities to it and detaches them on Dispose, so a replacement drawing
    /// made on the same node keeps its position, scale and orientation.
    /// </summary>
    internal abstract class MeshObjectBase : IDisposable
    {
        private static int nextEntityId;

        protected MeshObjectBase( SceneDisplay ctx, MeshDefinition mesh, IOgreSceneNode parentNode )
        {
            Ctx = ctx;
            Mesh = mesh;
            SceneNode = parentNode;
        }

        /// <summary>
        /// A running id, shared by all drawings, that keeps entity names unique when the same mesh
        /// is shown more than once.
        /// </summary>
        public static int NextEntityId()
        {
            return System.Threading.Interlocked.Increment( ref nextEntityId );
        }

        protected SceneDisplay Ctx { get; }

        protected MeshDefinition Mesh { get; }

        protected IOgreSceneNode SceneNode { get; }

        public abstract void SetAnimation( string clip, double secondsIn, bool loop );

        public abstract void SetMaterial( int geometryIdx, string materialName );

        public abstract uint QueryFlags { get; set; }

        /// <summary>
        /// The node is not destroyed here; the owner that made it removes it.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
