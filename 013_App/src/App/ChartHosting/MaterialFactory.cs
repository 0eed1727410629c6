/*
 * Implements IMaterialFactory by passing each request, together with the scene context given at
 * construction, to the matching MaterialBuilder factory method. It covers solid color, single
 * texture, six-face cube, sphere-derived cube and four-map PBR materials.
 */
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;
using System.Drawing;

namespace App.ChartHosting
{
    internal class MaterialFactory : IMaterialFactory
    {
        private readonly SceneDisplay context;

        public MaterialFactory( SceneDisplay context )
        {
            this.context = context;
        }

        public IMaterial CreateColorMaterial( Color color )
        {
            return MaterialBuilder.Create( context, color );
        }
        public IMaterial CreateTextureMaterial( ITextureSource texture )
        {
            return MaterialBuilder.Create( context, texture );
        }
        public IMaterial CreateCubicTextureMaterial( ITextureSource frontTexture, ITextureSource backTexture, ITextureSource topTexture, ITextureSource bottomTexture, ITextureSource leftTexture, ITextureSource rightTexture )
        {
            return MaterialBuilder.Create( context, frontTexture, backTexture, topTexture, bottomTexture, leftTexture, rightTexture );
        }

        /// <summary>
        /// Unlike the six-texture overload, this one builds the cube material from a single sphere
        /// texture through CreateFromSphere.
        /// </summary>
        public IMaterial CreateCubicTextureMaterial( ITextureSource sphereTexture )
        {
            return MaterialBuilder.CreateFromSphere( context, sphereTexture );
        }
        public IMaterial CreatePBRMaterial( ITextureSource occlusion, ITextureSource albedo, ITextureSource normal, ITextureSource specular )
        {
            return MaterialBuilder.Create( context, occlusion, albedo, normal, specular );
        }

        public override string ToString()
        {
            // Diagnostic text showing the context's instance id and its scene manager name. The
            // null-conditional leaves the name empty in the quotes when there is no scene manager.
            return $"ctx {context.GetInstanceId()} sm '{context.GetSceneManager()?.Name}'";
        }
    }
}
