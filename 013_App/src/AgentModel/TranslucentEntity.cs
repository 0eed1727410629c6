/*
 * A Polyline drawn with a translucent material, with no bottom and no cast shadows. Materials come
 * by two routes: a default built once per render context and cached under a fixed id, and
 * per-instance translucent clones of a supplied global material.
 */
using App;
using App.ChartHosting;
using App.Elements2;
using System;

namespace AgentModel
{
    internal class TranslucentEntity : Polyline
    {
        private const double Translucency = 0.3d;

        public TranslucentEntity( SceneDisplay ctx ) : base( ctx )
        {
        }

        private MaterialBuilder SharedMaterial
        {
            get
            {
                MaterialBuilder material;
                // The material is shared through the context's resource table, so only the first
                // access per context creates and loads it, and later accesses reuse it.
                if ( !renderContext.resourcesById.TryGetValue( materialId, out material ) )
                {
                    material = MaterialBuilder.Create( renderContext, MaterialNames.LitColorTranslucentMaterial, Translucency );
                    material.Load();
                    renderContext.resourcesById[ materialId ] = material;
                }

                return material;
            }
        }

        protected override string DefaultMaterial => SharedMaterial.GetName();

        protected override MaterialBuilder CreateLocalMaterialFor( MaterialBuilder global )
        {
            // With a global material, each call loads a new clone at the same 0.3 translucency;
            // without one, the shared default is used.
            if ( global != null )
            {
                MaterialBuilder clone = global.CreateTranslucentClone( Translucency );
                clone.Load();
                return clone;
            }

            return SharedMaterial;
        }

        protected override bool DrawBottom => false;
        protected override uint VisibilityFlags => 0x00000010;
        protected override bool CastsShadows => false;

        private static readonly Guid materialId = new Guid( "183D5268-BA13-42B9-BA03-587082854656" );
    }
}
