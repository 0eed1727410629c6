using AldaLix;
using System.Drawing;

namespace App.ChartHosting
{
    /// <summary>
    /// A material of one scene, made in the render engine as a clone of one of the engine's base
    /// materials and changed from there. Disposing it removes the clone from the engine.
    /// </summary>
    internal class MaterialBuilder : IMaterial
    {
        private static int nextMaterialId;

        private readonly SceneDisplay context;
        private readonly string materialName;
        private bool disposed;

        /// <summary>
        /// Clones the base material under a new name that starts with the base name; the running
        /// id keeps the names unique when one base is cloned more than once.
        /// </summary>
        private MaterialBuilder( SceneDisplay context, string baseMaterialName )
        {
            this.context = context;
            this.materialName = baseMaterialName + "::" + System.Threading.Interlocked.Increment( ref nextMaterialId );
            context.GetEngine().GetMaterialManager().CreateClone( this.materialName, baseMaterialName );
        }

        /// <summary>
        /// A lit material of one colour, alpha included.
        /// </summary>
        public static MaterialBuilder Create( SceneDisplay context, Color color )
        {
            var material = new MaterialBuilder( context, MaterialNames.LitColorMaterial );
            var colour = default( ColourValue );
            colour.SetAsARGB( (uint) color.ToArgb() );
            context.GetEngine().GetMaterialManager().ModifyColor( material.materialName, colour );
            return material;
        }

        /// <summary>
        /// A clone of the named engine material drawn at the given opacity.
        /// </summary>
        public static MaterialBuilder Create( SceneDisplay context, string baseMaterialName, double opacity )
        {
            var material = new MaterialBuilder( context, baseMaterialName );
            context.GetEngine().GetMaterialManager().ModifyAlpha( material.materialName, opacity );
            return material;
        }

        /// <summary>
        /// A new material cloned from this one and drawn at the given opacity; this one stays as
        /// it is.
        /// </summary>
        public MaterialBuilder CreateTranslucentClone( double opacity )
        {
            return Create( context, materialName, opacity );
        }

        public static MaterialBuilder A( SceneDisplay context, string baseMaterialName, double opacity ) => Create( context, baseMaterialName, opacity );

        /// <summary>
        /// Loads the material in the engine now rather than when it is first drawn.
        /// </summary>
        public void Load()
        {
            context.GetEngine().GetMaterialManager().ForceLoadMaterial( materialName );
        }

        public void a() => Load();

        /// <summary>
        /// The engine's name of this material.
        /// </summary>
        public string Name => materialName;

        public string InternalName => materialName;

        public string GetName()
        {
            return materialName;
        }

        public string A() => materialName;

        public string GetMaterialName()
        {
            return materialName;
        }

        public string RenderEngineName()
        {
            return materialName;
        }

        public void Dispose()
        {
            if ( !disposed )
            {
                disposed = true;
                context.GetEngine().GetMaterialManager().RemoveMaterial( materialName );
            }
        }
    }
}
