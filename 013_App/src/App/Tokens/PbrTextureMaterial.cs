using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using AldaLix;
using Dorvetec.DorvetecEnums;
using EvlaRex;
using BrideLin;
using AddInContexts;
using AgentPopulations;
using App.Drawing;
using App.ModelHelper;
using App.ResourceLocations;
using Displays;
using Parsing;
using Presentation;

namespace App.Tokens
{
    internal class PbrTextureMaterial : TextureMaterialBase
    {
        /// <summary>
        /// The name of the xml element used to write/read the body of this asset.
        /// </summary>
        internal const string MaterialTypeName = "PBRTextureMaterial";
        /// <summary>
        /// Creates a new PBR texture material.
        /// </summary>
        /// <param name="materialName">The name of the material.</param>
        public PbrTextureMaterial(string materialName) : base(materialName)
        {
        }

        internal override bool SpecializePerMaterialProvider
        {
            get { return true; }
        }

        private readonly TextureMap albedoTexture = new TextureMap("Albedo");
        private readonly TextureMap normalTexture = new TextureMap("Normal");
        private readonly TextureMap roughnessMetallicTexture = new TextureMap("RoughnessMetallic");
        private readonly TextureMap displacementTexture = new TextureMap("Displacement");

        /// <summary>
        /// The first map that has an image wins, in the order albedo, normal, roughness/metallic,
        /// displacement. The result is null when none is set.
        /// </summary>
        protected override ImageAsset DefaultImage => albedoTexture?.GetImage() ?? normalTexture?.GetImage() ?? roughnessMetallicTexture?.GetImage() ?? displacementTexture?.GetImage() ?? null;

        internal override IMaterial CreateMaterial(IMaterialFactory materialProvider) =>
            materialProvider.CreatePBRMaterial(albedoTexture.GetImage(), normalTexture.GetImage(), roughnessMetallicTexture.GetImage(), displacementTexture.GetImage());
        /// <returns>The PBR texture material generated from the specified files.</returns>
        public static PbrTextureMaterial CreateFromFiles(string materialName, string albedoMap, string normalMap, string metallicMap, string roughnessMap, string occlusionMap, string displacementMap)
        {
            PbrTextureMaterial texture = new PbrTextureMaterial(materialName);
            texture.albedoTexture.Load(albedoMap);
            texture.normalTexture.Load(normalMap);
            texture.displacementTexture.Load(displacementMap);
            // A single file given for both metallic and roughness is treated as an already packed
            // texture.
            if (!string.IsNullOrWhiteSpace(metallicMap) && !string.IsNullOrWhiteSpace(roughnessMap) && metallicMap == roughnessMap)
            {
                // If occlusion is absent or is that same file, the file is used as is. Otherwise
                // only its red channel is replaced with occlusion.
                if (string.IsNullOrWhiteSpace(occlusionMap) || occlusionMap == metallicMap)
                { // Roughness and metallic are packed in the same texture; occlusion is included or omitted.
                    texture.roughnessMetallicTexture.Load(metallicMap);
                }
                else
                { // Roughness and metallic are packed in the same texture, occlusion is in its own texture.
                    // Pack occlusion into the red channel
                    // Keep the green and blue channels of the packed roughness/metallic texture
                    string packedImage = PackImages(metallicMap, roughnessMap, occlusionMap, (occlusionPixel, metallicPixel, roughnessPixel) => Color.FromArgb(
                        occlusionPixel?.R ?? 0,
                        metallicPixel?.G ?? 0,
                        metallicPixel?.B ?? 0)
                    );
                    // Load keeps the image only if the file exists, so a failed pack leaves this
                    // texture empty.
                    texture.roughnessMetallicTexture.Load(packedImage);
                }
            }
            else if (!string.IsNullOrWhiteSpace(metallicMap) || !string.IsNullOrWhiteSpace(roughnessMap) || !string.IsNullOrWhiteSpace(occlusionMap))
            { // At least one of roughness, metallic, and occlusion are provided in separate textures
                // Pack occlusion into the red channel
                // Pack metallic into the green channel
                // Pack roughness into the blue channel
                // Some channels might be omitted, null input maps are simply treated as black to pack the final texture
                string packedImage = PackImages(metallicMap, roughnessMap, occlusionMap, (occlusionPixel, metallicPixel, roughnessPixel) => Color.FromArgb(
                    occlusionPixel?.R ?? 0,
                    metallicPixel?.R ?? 0,
                    roughnessPixel?.R ?? 0)
                );
                texture.roughnessMetallicTexture.Load(packedImage);
            } // else nothing is provided.  Leave the texture blank.
            return texture;
        }

        /// <summary>
        /// Packs the provided bitmaps, using <paramref name="generatePixel"/> to calculate the pixel for each position in the provided image's space.  Bitmaps may be null.
        /// The pixels are passed in the order of the third, first and second image.
        /// </summary>
        private static string PackImages(string firstPath, string secondPath, string thirdPath, Func<Color?, Color?, Color?, Color> generatePixel)
        {
            // Textures are null if not provided.  For rendering, we treat null as a black image.  This causes problems when packing the images, as missing images are dimension 0x0 and cannot be packed together with images of other dimensions.
            // For the images that were provided, we rescale them all to the same size.
            Bitmap image1 = string.IsNullOrWhiteSpace(thirdPath) ? null : new Bitmap(thirdPath);
            Bitmap image2 = string.IsNullOrWhiteSpace(firstPath) ? null : new Bitmap(firstPath);
            Bitmap image3 = string.IsNullOrWhiteSpace(secondPath) ? null : new Bitmap(secondPath);

            Bitmap image1Scaled = image1;
            Bitmap image2Scaled = image2;
            Bitmap image3Scaled = image3;
            // The output takes the largest width and the largest height among the provided images,
            // so a 512x256 map and a 256x1024 map both get stretched to 512x1024. If no image is
            // provided, both are 0.
            int width = Math.Max(image1?.Width ?? 0, Math.Max(image2?.Width ?? 0, image3?.Width ?? 0));
            int height = Math.Max(image1?.Height ?? 0, Math.Max(image2?.Height ?? 0, image3?.Height ?? 0));
            if ((object)image1 != null)
            {
                if (image1.Width != width || image1.Height != height)
                {
                    image1Scaled = new Bitmap(image1, width, height);
                }
            }
            if ((object)image2 != null)
            {
                if (image2.Width != width || image2.Height != height)
                {
                    image2Scaled = new Bitmap(image2, width, height);
                }
            }
            if ((object)image3 != null)
            {
                if (image3.Width != width || image3.Height != height)
                {
                    image3Scaled = new Bitmap(image3, width, height);
                }
            }

            // The packed image is always written as 24-bit RGB, so the alpha of any source pixel
            // is dropped and only the red, green and blue returned by generatePixel survive.
            using (Bitmap packedImage = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        Color? image1Pixel = image1Scaled?.GetPixel(x, y);
                        Color? image2Pixel = image2Scaled?.GetPixel(x, y);
                        Color? image3Pixel = image3Scaled?.GetPixel(x, y);
                        Color newPixelValue = generatePixel(image1Pixel, image2Pixel, image3Pixel);
                        packedImage.SetPixel(x, y, newPixelValue);
                    }
                }

                // The rescaled copies made above are disposed here. When no rescale was needed,
                // the scaled reference is the same object as the loaded bitmap, disposed below.
                if ((object)image1Scaled != image1)
                {
                    image1Scaled?.Dispose();
                }

                if ((object)image2Scaled != image2)
                {
                    image2Scaled?.Dispose();
                }

                if ((object)image3Scaled != image3)
                {
                    image3Scaled?.Dispose();
                }

                image1?.Dispose();
                image2?.Dispose();
                image3?.Dispose();

                // The packed result goes to a new temporary .png, and the returned path is what
                // the caller loads.
                string path = global::App.OwnerGantt.TempFolder.Default.GetTempFileWithExtension(".png");
                packedImage.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                return path;
            }
        }
        /// <inheritdoc/>
        public override Image GetOrCreateThumbnail(IHostProvider host, int width, int height)
        {
            // Only the albedo map is used for thumbnails. With no albedo file on disk the result
            // is null, even if other maps exist.
            if (albedoTexture.FilePath != null && File.Exists(albedoTexture.FilePath))
            {
                using (FileStream fileStream = ImageAsset.OpenFile(albedoTexture.FilePath))
                {
                    // The thumbnail is built before the source bitmap and stream are disposed, so
                    // it does not depend on them.
                    using (Bitmap image = new Bitmap(fileStream))
                    {
                        return image.GetThumbnailImage(width, height, null, IntPtr.Zero);
                    }
                }
            }
            return null;
        }
        internal override string XmlElementName => MaterialTypeName;
        internal override void WriteBodyToXml(XmlWriter xmlWriter, ModelWriter package)
        {
            // The images are written after the base body, each map as its own child of "Images".
            // Maps without a file on disk are skipped.
            base.WriteBodyToXml(xmlWriter, package);
            xmlWriter.WriteStartElement("Images");
            albedoTexture.WriteToXml(xmlWriter, package, Name);
            normalTexture.WriteToXml(xmlWriter, package, Name);
            roughnessMetallicTexture.WriteToXml(xmlWriter, package, Name);
            displacementTexture.WriteToXml(xmlWriter, package, Name);
            xmlWriter.WriteEndElement();
        }

        internal override bool ReadBodyFromXml(XmlReader xmlReader, ModelReader mapping)
        {
            // An element the base class recognises is consumed there first. Only other elements
            // are offered to the maps.
            if (base.ReadBodyFromXml(xmlReader, mapping))
            {
                return true;
            }
    
            return XmlHelper.A(xmlReader, "Images", (XmlHelper.ElementReadAction)null, delegate (XmlReader r)
            {
                // Each map claims only the element named after it, so at most one of these
                // succeeds for a given element.
                if (albedoTexture.ReadFromXml(r, mapping)) { return true; }
                if (normalTexture.ReadFromXml(r, mapping)) { return true; }
                if (roughnessMetallicTexture.ReadFromXml(r, mapping)) { return true; }
                if (displacementTexture.ReadFromXml(r, mapping)) { return true; }
                return false;
            });
        }

        /// <summary>
        /// A single texture image.
        /// </summary>
        private class TextureMap
        {
            readonly string name;
            ImageAsset image = null;

            /// <summary>
            /// The name of the property on the texture in Dorvetec.
            /// </summary>
            public string GetName() => name;
            /// <summary>
            /// The absolute path of the image source file, or null if no image is set.
            /// </summary>
            public string FilePath => image?.FileName;

            public TextureMap(string propertyName)
            {
                name = propertyName;
            }

            /// <summary>
            /// Set the image from an absolute path.  If the image file does note exist, sets the image to null.
            /// </summary>
            public void Load(string absolutePath)
            {
                // The previous image is cleared before the check, so a missing or null path always
                // empties the map.
                image = null;
                if (absolutePath != null && File.Exists(absolutePath))
                {
                    image = ImageAsset.FromFile(absolutePath, false);
                }
            }
            /// <returns>The image associated with this texture.</returns>
            public ImageAsset GetImage()
            {
                return image;
            }
            /// <summary>
            /// Writes the texture and its application as application offline data.
            /// </summary>
            internal void WriteToXml(XmlWriter xmlWriter, ModelWriter package, string materialName)
            {
                if (image == null || image.FileName == null || !File.Exists(image.FileName)) { return; }

                xmlWriter.WriteStartElement(GetName());
                // The stored entry is named after the material and the map property, so two maps
                // of one material never collide.
                XmlHelper.A(xmlWriter, (XmlWriteContext)package, $"Textures\\{materialName}_{GetName()}.{Path.GetExtension(image.FileName)}", CopyFileTo);
                xmlWriter.WriteEndElement();
            }
            /// <summary>
            /// Reads a texture from external file data.
            /// </summary>
            internal bool ReadFromXml(XmlReader xmlReader, ModelReader mapping)
            {
                return XmlHelper.A(xmlReader, GetName(), (XmlHelper.ElementReadAction)null, delegate (XmlReader r)
                {
                    return XmlHelper.A(r, (LoadContext)mapping, (fileName, stream) => image = ImageAsset.FromStream(stream, fileName, false));
                });
            }

            private void CopyFileTo(Stream stream)
            {
                // The source file is opened with shared read/write/delete access so another open
                // handle on it does not block the copy.
                using (FileStream fs = new FileStream(image.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    fs.CopyTo(stream);
                }
            }
        }
    }
}
