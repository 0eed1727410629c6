/*
 * Holds a cube-map sky material either as a set of face bitmaps or as one file-backed texture, and
 * turns it into a renderer material, a thumbnail or XML. Bitmaps that are passed in or read from
 * XML are re-encoded, made square, and then copied into the textures array. CreateMaterial and
 * DefaultImage read only that array. The file constructor fills textures with one entry and leaves
 * images null, and that single-entry shape selects the file branch in material creation,
 * thumbnails and writing. Reading XML rebuilds the same two fields, and textures is regenerated
 * from images after every image that is added.
 */
using AgentPopulations;
using AgentStatistics;
using App.Drawing;
using App.ModelHelper;
using Displays;
using Parsing;
using Presentation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace AgentModel
{
	class CubicSkybox : TextureMaterialBase
	{
		/// <summary>
		/// Face bitmaps in stored order; null for the file-backed form. After reading XML it can
		/// contain null slots where an index was skipped.
		/// </summary>
		Bitmap[] images;
		/// <summary>
		/// Assets handed to the renderer: one per bitmap, built by CloneArray, or a single asset
		/// loaded from a file.
		/// </summary>
		ImageAsset[] textures;
		/// <summary>
		/// Passed to every ImageAsset load and round-tripped through the LinearColorSpace
		/// attribute; the bitmap constructor leaves it false.
		/// </summary>
		bool linearColorSpace = false;
		ModelContext host;
		internal const string CubicTextureElementName = "CubicTextureMaterial";

		public CubicSkybox(Bitmap[] images, string name, ModelContext host)
			: base(name)
		{
			this.host = host;
			if (images != null)
				this.images = images.Select(base.ReencodeBitmap).ToArray();

			if (this.images != null)
			{
				for (int i = 0; i < this.images.Length; i++)
				{
					this.images[i] = CorrectSkyboxImageIfNeeded(this.images[i], name);
				}
			}

			// Built after squaring so the assets match the corrected bitmaps; a null images
			// argument leaves textures null as well.
			textures = CloneArray(this.images);
		}

		/// <summary>
		/// Keeps positions so face indexes line up with images; a null bitmap becomes
		/// ImageAsset.Empty instead of a gap, and a null array gives null.
		/// </summary>
		static ImageAsset[] CloneArray(Bitmap[] images)
		{
			if (images != null)
			{
				ImageAsset[] result = new ImageAsset[images.Length];
				for (int i = 0; i < images.Length; i++)
				{
					if (images[i] != null)
						result[i] = ImageAsset.FromBitmap(images[i]);
					else
						result[i] = ImageAsset.Empty;
				}
				return result;
			}
			return null;
		}

		// Cubic Texture material created from a ktx file.
		public CubicSkybox(string fileName, string name, ModelContext host, bool linearColorSpace = false)
			: base(name)
		{
			this.linearColorSpace = linearColorSpace;
			this.host = host;
			// A one-element array marks the file-backed form, which CreateMaterial,
			// GetOrCreateThumbnail and WriteBodyToXml test through Length == 1.
			textures = new ImageAsset[1];
			textures[0] = ImageAsset.FromFile(fileName, linearColorSpace);
		}

		/// <summary>
		/// A non-square bitmap is stretched into a new 512x512 one, so a 1024x512 image is squeezed
		/// to half its width. The input is then disposed, so callers must keep the returned bitmap.
		/// Null and square inputs come back unchanged.
		/// </summary>
		static Bitmap CorrectSkyboxImageIfNeeded(Bitmap aBitmap, string name)
		{
			if (aBitmap != null && aBitmap.Width != aBitmap.Height)
			{
				Trace.WriteLine("One or more images for skybox '" + ((name ?? "[Unknown]")) + "' is not a square texture. Skyboxes should be square textures, or they may not work correctly. These have been internally converted to 512x512 images.");
				Bitmap square = new Bitmap(512, 512);
				using (Graphics g = Graphics.FromImage(square))
					g.DrawImage(aBitmap, new Rectangle(Point.Empty, square.Size), new Rectangle(Point.Empty, aBitmap.Size), GraphicsUnit.Pixel);
				aBitmap.Dispose();
				aBitmap = square;
			}
			return aBitmap;
		}

		/// <summary>
		/// Gets the default image of the textured material.
		/// </summary>
		/// <value>The default image.</value>
		protected override ImageAsset DefaultImage
		{
			get
			{
				// Skips assets without a file name and returns null if none has one.
				if (textures != null)
					return textures.FirstOrDefault(f => f.FileName != null);
				return null;
			}
		}

		/// <summary>
		/// Returns null when there are no bitmaps or the index is past the end, so callers can skip
		/// absent faces.
		/// </summary>
		Bitmap GetImage(int index)
		{
			if (images != null && index < images.Length)
				return images[index];
			return null;
		}

		internal override AldaLix.IMaterial CreateMaterial(IMaterialFactory provider)
		{
			// One texture is passed as a whole cube map. Otherwise the entries go to the factory
			// in the order 2, 1, 0, 4, 5, 3, which needs at least six entries.
			if (textures.Length == 1)
				return provider.CreateCubicTextureMaterial(textures[0]);
			return provider.CreateCubicTextureMaterial(textures[2],
				textures[1],
				textures[0],
				textures[4],
				textures[5],
				textures[3]);
		}

		/// <summary>
		/// Gets or creates the thumbnail.
		/// </summary>
		/// <param name="aWidth">A width.</param>
		/// <param name="aHeight">A height.</param>
		/// <returns>Image.</returns>
		public override System.Drawing.Image GetOrCreateThumbnail(IHostProvider host, int aWidth, int aHeight)
		{
			// A KTX file has no bitmaps to draw, so the thumbnail is rendered by a temporary
			// template host.
			if (textures.Length == 1 && textures[0].FileName.EndsWith("ktx", StringComparison.InvariantCultureIgnoreCase))
			{
				// A host passed by the caller wins; otherwise one is looked up in the model
				// context, and with none there is no thumbnail.
				host = host ?? this.host?.Find<IHostProvider>(ModelContext.ModelKeys.ModelsPhysicalHost);
				if (host == null)
					return null;
				System.Drawing.Image result;
				using (var tempModel = host.CreateHost(HostKind.Template))
				using (var skyBoxMaterial = tempModel.MaterialProvider.CreateCubicTextureMaterial(ImageAsset.FromFile(textures[0].FileName, linearColorSpace)))
				{
					// A static sky with no floor shows only the cube map; the material is detached
					// again before the material and the host are disposed.
					tempModel.Sky.Type = EvlaRex.SkyType.StaticNoFloor;
					tempModel.Sky.SetMaterial(skyBoxMaterial);
					result = tempModel.CreateImage(aWidth, aHeight);
					tempModel.Sky.SetMaterial(null);
				}

				return result;
			}
			// Bitmap form: faces are drawn into a new bitmap that is returned even if drawing
			// throws partway through.
			var resizedImage = new Bitmap(aWidth, aHeight);
			try
			{
				using (Graphics g = Graphics.FromImage(resizedImage))
				{
					// Dorvetec expects cube maps to only come in two different packing schemes.
					if (images.Length == 6)
					{
						// A 4x1 strip of Left(1), Right(4), Front(0) and Back(5), each a quarter
						// of the width and the full height; a 256x64 thumbnail gives 64x64 panels,
						// and faces 2 and 3 are not drawn.
						int panelWidth = resizedImage.Width / 4;
						int panelHeight = resizedImage.Height;
						Bitmap currentImage = GetImage(1); // Left
						if (currentImage != null)
							g.DrawImage(currentImage, new Rectangle(0, 0, panelWidth, panelHeight), new Rectangle(0, 0, currentImage.Width, currentImage.Height), GraphicsUnit.Pixel);
						currentImage = GetImage(4); // Right
						if (currentImage != null)
							g.DrawImage(currentImage, new Rectangle(panelWidth, 0, panelWidth, panelHeight), new Rectangle(0, 0, currentImage.Width, currentImage.Height), GraphicsUnit.Pixel);
						currentImage = GetImage(0); // Front
						if (currentImage != null)
							g.DrawImage(currentImage, new Rectangle(panelWidth * 2, 0, panelWidth, panelHeight), new Rectangle(0, 0, currentImage.Width, currentImage.Height), GraphicsUnit.Pixel);
						currentImage = GetImage(5); // Back
						if (currentImage != null)
							g.DrawImage(currentImage, new Rectangle(panelWidth * 3, 0, panelWidth, panelHeight), new Rectangle(0, 0, currentImage.Width, currentImage.Height), GraphicsUnit.Pixel);
					}
					else
					{
						// 3 x 2 strip layout
						int index = 0;
						int leftPosition = 0, topPosition = 0;
						// A 3x2 grid: after index 2 the row advances, so at 300x200 index 3 lands
						// at (0,100). Null images still advance the position, leaving their cell
						// blank, and only the first six are drawn.
						int panelWidth = resizedImage.Width / 3, panelHeight = resizedImage.Height / 2;
						foreach (Bitmap currentImage in images)
						{
							if (currentImage != null && index < 6)
								g.DrawImage(currentImage, new Rectangle(leftPosition, topPosition, panelWidth, panelHeight), new Rectangle(0, 0, currentImage.Width, currentImage.Height), GraphicsUnit.Pixel);
							leftPosition += panelWidth;
							if (index == 2)
							{
								topPosition += panelHeight;
								leftPosition = 0;
							}
							++index;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are only traced; the caller still gets the bitmap.
				Trace.TraceError("Exception creating thumbnail for cubic texture. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
			}
			return resizedImage;
		}



		#region Serialization

		internal override string XmlElementName
		{
			get { return CubicTextureElementName; }
		}

		internal override void WriteAttributesToXml(XmlWriter writer)
		{
			base.WriteAttributesToXml(writer);

			XmlHelper.A(writer, "LinearColorSpace", linearColorSpace);
		}

		internal override void WriteBodyToXml(System.Xml.XmlWriter writer, ModelWriter directory)
		{
			base.WriteBodyToXml(writer, directory);

			// The file-backed form writes one Image element pointing at the file. The bitmap form
			// writes every index, and null slots get an Index attribute but no image data.
			if (images == null && textures.Length == 1)
			{
				writer.WriteStartElement("Image");
				XmlHelper.A(writer, directory, textures[0].FileName, null, "Textures\\" + Name);
				writer.WriteEndElement();
			}
			else
			if (images != null)
			{
				writer.WriteStartElement("Images");
				for (int i = 0; i < images.Length; i++)
				{
					writer.WriteStartElement("Image");
					XmlHelper.A(writer, "Index", i, 0);
					if (GetImage(i) != null)
						XmlHelper.A(writer, directory, null, GetImage(i), "Textures\\" + Name);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		internal override void ReadAttributesFromXml(XmlReader reader)
		{
			base.ReadAttributesFromXml(reader);

			XmlHelper.A(reader, "LinearColorSpace", value => linearColorSpace = value);
		}

		internal override bool ReadBodyFromXml(XmlReader reader, ModelReader contents)
		{
			// Base elements are handled first; true means the element was consumed.
			if (base.ReadBodyFromXml(reader, contents))
				return true;

			if (XmlHelper.A(reader, "Image", null, r => XmlHelper.A(r, contents.GetResourceStore(), false, t =>
			{
				// Replaces textures with one stream-loaded asset, using whatever linearColorSpace
				// holds at that point, so attributes must already have been read.
				textures = new ImageAsset[1];
				textures[0] = ImageAsset.FromStream(t.Item1, t.Item2, linearColorSpace);
			})))
			{
				return true;
			}

			if (XmlHelper.A(reader, "Images", null, r =>
			   {
				   // Defaults to 0 when the Image element has no Index attribute.
				   int index = 0;
				   if (XmlHelper.A(reader, "Image", ir =>
				   {
					   XmlHelper.A(ir, "Index", i => index = i);
				   },
				   ir =>
				   {
					   Bitmap image = null;
					   bool result = XmlHelper.A(r, contents, out byte[] data, img => image = img as Bitmap);
					   if (image != null)
					   {
						   // Pads with nulls up to the index, so images may arrive in any order:
						   // index 4 arriving first gives [null, null, null, null, img]. Each
						   // added image rebuilds the textures array.
						   var tempArray = new List<Bitmap>();
						   if (images != null)
							   tempArray.AddRange(images);
						   while (index >= tempArray.Count)
							   tempArray.Add(null);
						   tempArray[index] = CorrectSkyboxImageIfNeeded(image, Name);
						   images = tempArray.ToArray();
						   textures = CloneArray(images);
					   }
					   return result;
				   }))
					   return true;
				   return false;
			   }))
			{
				return true;
			}

			return false;
		}

		#endregion
	}
}
