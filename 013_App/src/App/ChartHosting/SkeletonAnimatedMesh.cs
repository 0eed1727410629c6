/*
 * Shows a mesh as one regular engine entity, named from the mesh name plus a running id, and
 * attached to the scene node from the base class. Animation and query flags pass straight through
 * to that entity. When the mesh uses hardware skinning or pose animation and the material manager
 * has hardware skeletal animation enabled, SetMaterial swaps in a skeleton-enabled clone of the
 * requested material, created on first use.
 */
using OgreBindingInterfaces;
using System;
using System.Runtime.CompilerServices;

namespace App.ChartHosting
{
    internal class SkeletonAnimatedMesh : MeshObjectBase
    {
        private readonly IOgreEntity entity;

        internal const string SkeletonSuffix = "::SkeletonAnimated";

        public SkeletonAnimatedMesh( SceneDisplay ctx, MeshDefinition mesh, IOgreSceneNode parentNode ):
            base( ctx, mesh, parentNode )
        {
            entity = Ctx.GetSceneManager().CreateEntity( mesh.Name + "::Entity::" + MeshObjectBase.NextEntityId(), mesh.Name );
            SceneNode.AttachObject( entity );
        }

        public override void SetAnimation( string clip, double secondsIn, bool loop )
        {
            entity.SetAnimation( clip, secondsIn, loop );
        }

        public override void SetMaterial( int geometryIdx, string materialName )
        {
            // Sub-entity indices past the end and null material names are ignored.
            if ( entity != null && geometryIdx < entity.NumSubEntities )
            {
                IOgreSubEntity subEnt = entity.GetSubEntity( geometryIdx );
                if ( subEnt != null && materialName != null )
                {
                    if ( Mesh.IsUsingHardwareSkinning || Mesh.IsUsingHardwarePoseAnimation )
                        materialName = GetSkeletonMaterial( materialName );

                    // The name is assigned only when it differs, so repeating a call with the same
                    // material changes nothing.
                    if ( subEnt.MaterialName != materialName )
                        subEnt.MaterialName = materialName;
                }
            }
        }

        private string GetSkeletonMaterial( string matName )
        {
            if ( !Ctx.GetEngine().GetMaterialManager().UseHWSkeletalAnimation )
                return matName;
            
            // A name that already ends with the suffix is a clone and is not cloned again; e.g.
            // "Foo" maps to "Foo::SkeletonAnimated", and passing that name back returns it
            // unchanged.
            if ( matName.EndsWith( SkeletonSuffix ) )
                return matName;

            string clonedName = matName + SkeletonSuffix;
            if ( !Ctx.GetEngine().GetMaterialManager().Exists( clonedName ) )
            {
                Ctx.GetEngine().GetMaterialManager().CreateClone( clonedName, matName );
                Ctx.GetEngine().GetMaterialManager().ModifyUseSkeletonAnimation( clonedName );
            }

            return clonedName;
        }

        public override uint QueryFlags
        { 
            get => entity.QueryFlags; 
            set => entity.QueryFlags = value;
        }

        public override void Dispose()
        {
            SceneNode.DetachObject( entity );
            Ctx.GetSceneManager().DestroyEntity( entity );

            base.Dispose();
        }
    }
}
