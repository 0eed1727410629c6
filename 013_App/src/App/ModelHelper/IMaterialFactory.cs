/*
 * Creates materials from a color, from a single texture, from a cube of textures, or from four
 * physically based rendering maps.
 */
using System.Drawing;

namespace App.ModelHelper
{
	internal interface IMaterialFactory
	{
		AldaLix.IMaterial CreateColorMaterial(Color col);
		AldaLix.IMaterial CreateTextureMaterial(AldaLix.ITextureSource tex);
		/// <summary>
		/// Takes one texture per cube face, given in argument order as positive then negative X, Y
		/// and Z.
		/// </summary>
		AldaLix.IMaterial CreateCubicTextureMaterial(AldaLix.ITextureSource posX, AldaLix.ITextureSource negX, AldaLix.ITextureSource posY, AldaLix.ITextureSource negY, AldaLix.ITextureSource posZ, AldaLix.ITextureSource negZ);
		/// <summary>
		/// Overload that takes the whole cube as a single texture source.
		/// </summary>
		AldaLix.IMaterial CreateCubicTextureMaterial(AldaLix.ITextureSource cubeTex);
		AldaLix.IMaterial CreatePBRMaterial(AldaLix.ITextureSource albedoTexture, AldaLix.ITextureSource normalTexture, AldaLix.ITextureSource metallicTexture, AldaLix.ITextureSource roughnessTexture);
	}
}
