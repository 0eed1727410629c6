using OgreBindingInterfaces;

namespace App.ChartHosting
{
    /// <summary>
    /// A mesh as the scene draws it: its name, its sub-meshes in order, and per sub-mesh
    /// visibility flags, with the hardware animation it uses.
    /// </summary>
    internal partial class MeshDefinition
    {
        /// <summary>
        /// One sub-mesh. A null Geometry marks a sub-mesh without geometry; it keeps its slot so
        /// indices stay aligned with the mesh's sub-meshes.
        /// </summary>
        internal struct SubMeshDefinition
        {
            public SubMeshDefinition( string meshName, int subMeshIndex, string geometry )
            {
                MeshName = meshName;
                SubMeshIndex = subMeshIndex;
                Geometry = geometry;
                GeometryHardwareData = null;
            }

            private readonly string MeshName;

            private readonly int SubMeshIndex;

            /// <summary>
            /// The name instanced entities of this sub-mesh are made under.
            /// </summary>
            public string Geometry { get; }

            /// <summary>
            /// The instance manager made for this sub-mesh, null until WithHardwareData.
            /// </summary>
            public IOgreInstanceManager GeometryHardwareData { get; private set; }

            /// <summary>
            /// Returns a copy that carries the instance manager for this sub-mesh, made in the
            /// given scene manager under the Geometry name; this value stays unchanged.
            /// </summary>
            public SubMeshDefinition WithHardwareData( IOgreSceneManager sceneManager )
            {
                SubMeshDefinition copy = this;
                copy.GeometryHardwareData = sceneManager.CreateInstanceManager( Geometry, MeshName, SubMeshIndex );
                return copy;
            }
        }

        public string Name { get; set; }

        public SubMeshDefinition[] Meshes { get; set; }

        /// <summary>
        /// Visibility flags per sub-mesh; zero leaves a sub-mesh's entity at its default
        /// visibility.
        /// </summary>
        public uint[] PerSubMeshVisibilityFlags { get; set; }

        public bool IsUsingHardwareSkinning { get; set; }

        public bool IsUsingHardwarePoseAnimation { get; set; }
    }
}
