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
        private readonly System.Collections.Generic.List<object> textures = new System.Collections.Generic.List<object>();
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
        /// A lit material showing the texture.
        /// </summary>
        public static MaterialBuilder Create( SceneDisplay context, ITextureSource texture )
        {
            var material = new MaterialBuilder( context, MaterialNames.LitTextureMaterial );
            context.GetEngine().GetMaterialManager().ModifyTexture( material.materialName, material.AddTexture( "Texture", texture ) );
            return material;
        }

        /// <summary>
        /// A sky box material over a cube map made of six face textures, passed in the order the
        /// engine takes the faces.
        /// </summary>
        public static MaterialBuilder Create( SceneDisplay context, ITextureSource front, ITextureSource back, ITextureSource top, ITextureSource bottom, ITextureSource left, ITextureSource right )
        {
            return CreateCubic( context, front, new[] { front, back, top, bottom, left, right } );
        }

        /// <summary>
        /// A sky box material over a cube map made from one texture.
        /// </summary>
        public static MaterialBuilder CreateFromSphere( SceneDisplay context, ITextureSource sphere )
        {
            return CreateCubic( context, sphere, new[] { sphere } );
        }

        /// <summary>
        /// The name postfix of the scene's materials the engine updates with the environment map:
        /// the scene's materials carry no postfix of their own (their names are the base name and
        /// a running id), so the empty postfix lets the map reach every one of them.
        /// </summary>
        public static string GetEnvironmentMapSettings( SceneDisplay context )
        {
            return string.Empty;
        }

        private static MaterialBuilder CreateCubic( SceneDisplay context, ITextureSource first, ITextureSource[] faces )
        {
            // A linear colour space image takes the sky box material made for it.
            var material = new MaterialBuilder( context, first != null && first.IsLinearColorSpace ? MaterialNames.SkyBoxLinearMaterial : MaterialNames.SkyBoxMaterial );
            string textureName = material.materialName + "/CubeMap";
            material.textures.Add( context.GetEngine().GetTextureManager().CreateCubicTexture( textureName, faces ) );
            context.GetEngine().GetMaterialManager().ModifyCubicTexture( material.materialName, textureName );
            return material;
        }

        /// <summary>
        /// A physically based material from its maps, in the order the PBR texture passes them:
        /// the base colour, the normal map, the metal and roughness map, and the displacement map,
        /// which the engine's material takes no slot for. A missing map leaves the base
        /// material's own.
        /// </summary>
        public static MaterialBuilder Create( SceneDisplay context, ITextureSource albedo, ITextureSource normal, ITextureSource metalRoughness, ITextureSource displacement )
        {
            var material = new MaterialBuilder( context, MaterialNames.PbrTextureMaterial );
            var materials = context.GetEngine().GetMaterialManager();
            if ( albedo != null )
                materials.ModifyTexture( material.materialName, material.AddTexture( "Albedo", albedo ) );
            if ( normal != null )
                materials.ModifyNormalMap( material.materialName, material.AddTexture( "Normal", normal ) );
            if ( metalRoughness != null )
                materials.ModifyMetalRoughness( material.materialName, material.AddTexture( "MetalRoughness", metalRoughness ) );
            return material;
        }

        /// <summary>
        /// Makes a texture of this material from the source and returns its name; the texture goes
        /// with the material.
        /// </summary>
        private string AddTexture( string slot, ITextureSource source )
        {
            string textureName = materialName + "/" + slot;
            // -1 leaves the number of mip levels to the engine.
            textures.Add( context.GetEngine().GetTextureManager().CreateTexture( textureName, -1, source ) );
            return textureName;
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
                foreach ( object texture in textures )
                {
                    context.GetEngine().GetTextureManager().RemoveTexture( texture );
                }
            }
        }
    }
}
