using Dorvetec;
using AldaLix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Forms;
using System.Xml;

using AgentPopulations;
using App.Drawing;
using App.ModelHelper;
using App.ResourceLocations;
using Displays;
using Parsing;
using Presentation;

namespace AgentModel
{
	/// <summary>
	/// A texture material whose image is loaded from a file.
	/// </summary>
	class FileTextureMaterial : TextureMaterialBase
	{
		/// <summary>
		/// The file size above which textures are checked for their pixel count in 32-bit mode.
		/// </summary>
		public const int LargeFileThreshold = 500000;

		/// <summary>
		/// The largest recommended texture width.
		/// </summary>
		public const int MaxWidth = 2048;

		/// <summary>
		/// The largest recommended texture height.
		/// </summary>
		public const int MaxHeight = 2048;

		/// <summary>
		/// The largest pixel count accepted without a warning.
		/// </summary>
		public const int MaxPixelCount = 4194304;

		internal const string TextureElement = "TextureMaterial";
		private ImageAsset texture;

		/// <summary>
		/// Creates a new instance of the class from an image file.
		/// </summary>
		/// <param name="fileName">The file to get the image from.</param>
		/// <param name="name">The texture name.</param>
		public FileTextureMaterial(string fileName, string name)
			: base(name)
		{
			texture = ImageAsset.FromFile(fileName);
		}

		/// <summary>
		/// Creates a new instance of the class from a bitmap image.
		/// </summary>
		/// <param name="bitmap">The bitmap to get the image from.</param>
		/// <param name="name">The texture name.</param>
		public static FileTextureMaterial FromBitmap(Bitmap bitmap, string name)
		{
			string tempFileName = global::App.OwnerGantt.TempFolder.Default.GetTempFileWithExtension(".png");
			bitmap.Save(tempFileName, ImageFormat.Png);
			FileTextureMaterial result = new FileTextureMaterial(tempFileName, name);
			try
			{
				File.Delete(tempFileName);
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Returns false only when the file is missing; if reading fails the sizes stay 0 and the
		/// result is still true.
		/// </summary>
		public static bool TryGetImageSize(string fileName, out int width, out int height, out string warning)
		{
			height = width = 0;
			warning = null;

			if (!File.Exists(fileName))
			{
				return false;
			}

			bool isDds = (string.Compare(Path.GetExtension(fileName), ".dds", true) == 0);
			try
			{
				if (!isDds)
				{
					using (Image image = Image.FromFile(fileName))
					{
						width = image.Width;
						height = image.Height;
					}
				}
				else
				{
					using (FileStream fs = File.OpenRead(fileName))
					{
						DdsImage reader = new DdsImage(fs, true, true);
						width = reader.Ctc.CtG;
						height = reader.Ctc.Ctf;
					}
				}
			}
			catch (Exception exception)
			{
				Trace.TraceError("Exception getting image size for texture. Message " + exception.Message + ", Stack trace: " + exception.StackTrace);
			}
			// MaxPixelCount equals MaxWidth times MaxHeight, so 2048x2048 passes and 2049x2048
			// warns; DDS files never warn.
			if (width * height > MaxPixelCount && !isDds)
			{
				warning = string.Format(BitmapFactory.Cx(), width, height, MaxWidth, MaxHeight);
			}
			return true;
		}

		/// <summary>
		/// The size check only runs in a 32-bit process for files over LargeFileThreshold bytes,
		/// for example a 600000-byte 4000x2000 image.
		/// </summary>
		private void LoadFromStream(Stream stream, string path, out string warning, bool checkSize = true)
		{
			warning = null;
			texture = ImageAsset.FromStream(stream, path);
			if (checkSize)
			{
				try
				{
					string fileName = texture.FileName;
					using (FileStream fs = ImageAsset.OpenFile(fileName))
					{
						if (!System.Environment.Is64BitProcess && fs.Length > LargeFileThreshold)
						{
							// Opened a second time with a 512-byte buffer just to decode the image
							// dimensions.
							using (FileStream fileStream2 = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 512))
							{
								using (Image image = Image.FromStream(fileStream2))
								{
									if (image != null && image.Width * image.Height > MaxPixelCount)
									{
										warning = string.Format(BitmapFactory.CY(), path);
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError("Exception loading from stream for texture. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Creates the material based upon this state.
		/// </summary>
		/// <param name="factory">The factory that creates the material.</param>
		/// <returns>A new material.</returns>
		internal override IMaterial CreateMaterial(IMaterialFactory factory)
		{
			return factory.CreateTextureMaterial(texture);
		}

		/// <summary>
		/// Gets a thumbnail representation of the texture source file, or null if
		/// no source is available.
		/// </summary>
		/// <param name="host">The host provider.</param>
		/// <param name="width">The thumbnail width.</param>
		/// <param name="height">The thumbnail height.</param>
		/// <returns>The thumbnail, or null.</returns>
		public override Image GetOrCreateThumbnail(IHostProvider host, int width, int height)
		{
			if (texture?.FileName is not null)
			{
				try
				{
					if (texture.FileName.EndsWith("dds", StringComparison.InvariantCultureIgnoreCase))
					{
						// Thumbnails come from the first DDS surface; a DDS with no surfaces falls
						// through to null.
						using (FileStream fs = texture.OpenStream())
						{
							fs.Position = 0;
							DdsImage reader = new DdsImage(fs, true, false);
							fs.Position = 0;
							if (reader.Ctd.Length > 0)
							{
								return reader.Ctd[0].GetThumbnailImage(width, height, null, IntPtr.Zero);
							}
						}
					}
					else
					{
						using (FileStream fs = texture.OpenStream())
						{
							// The thumbnail is created before the Bitmap is disposed, so it does
							// not depend on the source stream.
							using (Bitmap im = new Bitmap(fs))
							{
								return im.GetThumbnailImage(width, height, null, IntPtr.Zero);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError("Exception creating thumbnail for texture from source file. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
				}
			}
			return null;
		}

		protected override ImageAsset DefaultImage
		{
			get
			{
				return texture;
			}
		}

		internal override string XmlElementName
		{
			get
			{
				return TextureElement;
			}
		}

		internal override void WriteBodyToXml(XmlWriter writer, ModelWriter context)
		{
			base.WriteBodyToXml(writer, context);
			writer.WriteStartElement("Image");
			// The file is stored under a path built from the material name, so names must suit a
			// file path.
			XmlHelper.A(writer, context, texture.FileName, null, "Textures\\" + Name);
			writer.WriteEndElement();
		}
		internal override bool ReadBodyFromXml(XmlReader reader, ModelReader context)
		{
			// Elements handled by the base class are consumed first.
			if (base.ReadBodyFromXml(reader, context))
			{
				return true;
			}
			return XmlHelper.A(reader, "Image", null,
				imageReader =>
				{
					return XmlHelper.A(imageReader, context.GetArchive(), false,
						source =>
						{
							string message = string.Empty;
							LoadFromStream(source.Item1, source.Item2, out message, true);
							if (!string.IsNullOrWhiteSpace(message))
							{
								// A size warning is reported to the reader context and does not
								// stop loading.
								context.AddWarning(message, null);
							}
						});
				});
		}
		/// <summary>
		/// Gets the size of the texture file in bytes if it exists.
		/// </summary>
		public override int ByteCount
		{
			get
			{
				if (texture != null && texture.FileName != null && File.Exists(texture.FileName))
				{
					FileInfo fileInfo = new FileInfo(texture.FileName);
					// Files of 2 GB or more overflow this int cast.
					return (int)fileInfo.Length;
				}
				return base.ByteCount;
			}
		}
	}
}
