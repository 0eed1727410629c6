/*
 * Presents a mesh definition as a set of hardware-instanced engine entities, one per sub-mesh that
 * has geometry, all attached to one scene node. The constructor walks the sub-meshes in order. For
 * each one it creates or reuses an instancing copy of the material, creates the entity and links
 * it to a master entity whose transforms the others share. The entity list stays index-aligned
 * with Mesh.Meshes, with null for sub-meshes that have no geometry, so SetMaterial can replace one
 * entry by index. Animation and the QueryFlags getter go through the master, the QueryFlags setter
 * reaches every live entity, and Dispose tears everything down.
 */
using OgreBindingInterfaces;
using GalteZa.Extensions;
using AldaLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace App.ChartHosting
{
    internal class InstancedMesh : MeshObjectBase
    {
        /// <summary>
        /// The first entity created. Every other entity shares its transforms, and animation and
        /// the QueryFlags getter go through it. It stays null when no sub-mesh has geometry.
        /// </summary>
        private IOgreInstancedEntity masterEntity;

        static readonly string defaultMaterialName = MaterialNames.LitColorMaterial;

        /// <summary>
        /// Appended to a material name to name its instancing clone, so each source material is
        /// cloned only once and then reused.
        /// </summary>
        internal const string InstanceSuffix = "::Instanced";

        private readonly List<IOgreInstancedEntity> instancedEntities = new List<IOgreInstancedEntity>();

        public InstancedMesh( SceneDisplay ctx, MeshDefinition mesh, IOgreSceneNode parentNode ):
            base( ctx, mesh, parentNode )
        {
            // geometryIdx advances on both paths of the loop, so it stays equal to idx. It indexes
            // the material lookup and the per-sub-mesh visibility flags.
            int geometryIdx = 0;
            for ( int idx = 0; idx < Mesh.Meshes.Length; ++idx )
            {
                MeshDefinition.SubMeshDefinition subMesh = Mesh.Meshes[ idx ];
                if ( subMesh.Geometry == null )
                {
                    // The null placeholder keeps positions in instancedEntities equal to sub-mesh
                    // indices, which SetMaterial relies on.
                    instancedEntities.Add( null );
                    ++geometryIdx;
                    continue;
                }

                // Falls back to the default lit color material when the mesh creator reports none
                // for this sub-mesh.
                string materialName = Ctx.GetEngine().GetMeshCreator().GetMaterialForSubMeshOfMesh( Mesh.Name, geometryIdx );
                if ( materialName == null )
                    materialName = defaultMaterialName;

                IOgreInstancedEntity instancedEntity;
                // The sub-mesh, which may now carry hardware data, is written back so a later
                // SetMaterial reuses that data instead of building it again.
                Mesh.Meshes[ idx ] = PrepareSubMesh( materialName, subMesh, out instancedEntity );

                uint visibilityFlags = Mesh.PerSubMeshVisibilityFlags[ geometryIdx ];
                // A zero mask leaves the entity's own visibility flags untouched.
                if ( visibilityFlags != 0 )
                    instancedEntity.VisibilityFlags = visibilityFlags;

                instancedEntities.Add( instancedEntity );

                SceneNode.AttachObject( instancedEntity );

                if ( masterEntity == null )
                    masterEntity = instancedEntity;
                else
                    masterEntity.ShareTransformsWith( instancedEntity );

                ++geometryIdx;
            }
        }

        private MeshDefinition.SubMeshDefinition PrepareSubMesh( string materialName, MeshDefinition.SubMeshDefinition subMesh, out IOgreInstancedEntity instancedEntity )
        {
            // Hardware data is built only when it is missing. Callers store the returned sub-mesh
            // back into Mesh.Meshes.
            if ( subMesh.GeometryHardwareData == null )
                subMesh = subMesh.WithHardwareData( Ctx.GetSceneManager() );

            string clonedMaterial = GetInstancedMaterial( materialName );
            instancedEntity = Ctx.GetSceneManager().CreateInstancedEntity( clonedMaterial, subMesh.Geometry );
            return subMesh;
        }

        private string GetInstancedMaterial( string materialName )
        {
            string clonedMaterial = materialName + InstanceSuffix;
            // A clone is made only if the instancing variant does not exist yet. If the requested
            // material is unknown, the clone copies the default material but still takes the
            // requested name, e.g. a missing "Foo" yields "Foo::Instanced" based on the lit color
            // material.
            if ( !Ctx.GetEngine().GetMaterialManager().Exists( clonedMaterial ) )
            {
                if ( !Ctx.GetEngine().GetMaterialManager().Exists( materialName ) )
                    materialName = defaultMaterialName;

                Ctx.GetEngine().GetMaterialManager().CreateClone( clonedMaterial, materialName );
                Ctx.GetEngine().GetMaterialManager().ModifyUseInstancing( clonedMaterial );
            }

            return clonedMaterial;
        }

        public override void SetMaterial( int geometryIdx, string materialName )
        {
            // Indices past the list, and sub-meshes that have no entity, are ignored.
            if ( geometryIdx >= instancedEntities.Count )
                return;

            IOgreInstancedEntity prevEntity = instancedEntities[geometryIdx];
            if ( prevEntity == null )
                return;

            // Recorded before the entity is destroyed so the replacement can take over the master
            // role.
            bool wasMasterEnt = prevEntity == masterEntity;

            SceneNode.DetachObject( prevEntity );
            Ctx.GetSceneManager().DestroyInstancedEntity( prevEntity );

            MeshDefinition.SubMeshDefinition subMesh = Mesh.Meshes[geometryIdx];
            if ( subMesh.Geometry == null )
                return;

            IOgreInstancedEntity instancedEntity;
            Mesh.Meshes[ geometryIdx ] = PrepareSubMesh( materialName, subMesh, out instancedEntity );
            instancedEntities[geometryIdx] = instancedEntity;

            instancedEntity.QueryFlags = QueryFlags;

            // A new master must link every other live entity to itself again; otherwise only the
            // new entity joins the existing master.
            if ( wasMasterEnt )
            {
                masterEntity = instancedEntity;
                foreach ( IOgreInstancedEntity toShare in instancedEntities.Where( InstEntPredicate ) )
                    masterEntity.ShareTransformsWith( toShare );
            }
            else
            {
                masterEntity.ShareTransformsWith( instancedEntity );
            }

            SceneNode.AttachObject( instancedEntity );
        }

        public override void SetAnimation( string clip, double secondsIn, bool loop )
        {
            masterEntity?.SetAnimation( clip, secondsIn, loop );
        }

        /// <summary>
        /// Selects the live entities other than the master.
        /// </summary>
        bool InstEntPredicate( IOgreInstancedEntity instEnt ) => (instEnt != null) && (instEnt != masterEntity);

        public override uint QueryFlags
        {
            // Reads 0 when there is no master.
            get => masterEntity?.QueryFlags ?? 0;
            set
            {
                foreach ( IOgreInstancedEntity instanced in instancedEntities )
                {
                    if ( instanced != null )
                        instanced.QueryFlags = value;
                }
            }
        }

        public override void Dispose()
        {
            // Every live entity is detached first. The non-master entities are destroyed next, and
            // the master, whose transforms they share, is destroyed last.
            foreach ( IOgreInstancedEntity instanced in instancedEntities )
            {
                if ( instanced != null )
                    SceneNode.DetachObject( instanced );
            }

            foreach ( IOgreInstancedEntity instEnt in instancedEntities.Where( InstEntPredicate ) )
                Ctx.GetSceneManager().DestroyInstancedEntity( instEnt );

            if ( masterEntity != null )
                Ctx.GetSceneManager().DestroyInstancedEntity( masterEntity );
            masterEntity = null;

            instancedEntities.Clear();

            base.Dispose();
        }
    }
}
