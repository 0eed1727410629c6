/*
 * Wraps a TileImage as a texture source and keeps its name as the file name, along with a solid
 * flag and a linear colour space flag. The factories read from a stream, a file or a bitmap. The
 * bitmap path saves the image to a temporary file, loads it through FromFile, then deletes the
 * file. A blank or missing path gives the shared Empty instance instead of throwing.
 */
using GalteZa;
using GalteZa.Extensions;
using GalteZa.Graphics;
using AldaLix;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using App.ResourceLocations;
using Csv;

namespace Presentation
{
	class ImageAsset : ITextureSource
	{
		public static ImageAsset FromSource(TileImage source)
		{
			return new ImageAsset(source);
		}

		public static ImageAsset FromStream(Stream stream, string path, bool isLinearColorSpace = false)
		{
			string extension = Path.GetExtension(path);
			// The extension comes from the path, not from the data. The delegate ignores the bytes
			// it gets, so "wood.PNG" always yields ".PNG".
			return new ImageAsset(TileImage.FromStream(stream, delegate(byte[] data)
			{
				return extension;
			}), isLinearColorSpace);
		}

		public static ImageAsset FromFile(string path, bool isLinearColorSpace = false)
		{
			if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
			{
				using (FileStream fileStream = OpenFile(path))
				{
					return FromStream(fileStream, path, isLinearColorSpace);
				}
			}
			else
			{
				return Empty;
			}
		}

		public static ImageAsset FromBitmap(Bitmap bitmap)
		{
			string extension = ".png";
			ImageFormat format = ImageFormat.Png;
			// Only JPEG sources stay JPEG. Every other raw format, such as BMP or GIF, is saved
			// and loaded as PNG.
			if (bitmap.RawFormat.Guid == ImageFormat.Jpeg.Guid)
			{
				extension = ".jpg";
				format = ImageFormat.Jpeg;
			}
			string tempFileName = global::App.OwnerGantt.TempFolder.Default.GetTempFileWithExtension(extension);
			bitmap.Save(tempFileName, format);
			// The asset is created before the delete. If the delete fails, the error is ignored
			// and the temporary file stays on disk.
			ImageAsset result = FromFile(tempFileName, false);
			try
			{
				File.Delete(tempFileName);
			}
			catch
			{
			}
			return result;
		}

		public string FileName
		{
			get
			{
				return fileName;
			}
		}

		public bool IsSolid
		{
			get
			{
				return isSolid;
			}
		}

		public bool IsLinearColorSpace
		{
			get
			{
				return isLinearColorSpace;
			}
		}
		/// <summary>
		/// Each call opens a new stream, which the caller must dispose.
		/// </summary>
		internal FileStream OpenStream()
		{
			return OpenFile(fileName);
		}

		/// <summary>
		/// Gets a file stream that does not block writes as we did before.
		/// </summary>
		/// <param name="path">The file to open.</param>
		/// <returns>The opened stream.</returns>
		internal static FileStream OpenFile(string path)
		{
			// This is being opened read-only.
			try
			{
				// If this attempt throws an IOException, a second attempt shares read and write
				// but not delete. Any exception from the second attempt reaches the caller.
				return new FileStream(path, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
			}
			catch (IOException)
			{
				// Now try to open it for reading while allowing write sharing; you never know for sure when Windows is done. 
				return new FileStream(path, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
		}

		/// <summary>
		/// Empty has a null source, so its FileName is null and IsSolid stays true.
		/// </summary>
		public static readonly ImageAsset Empty = new ImageAsset(null);

		private ImageAsset(TileImage source, bool isLinearColorSpace = false)
		{
			this.source = source;
			fileName = this.source?.Name;
			isSolid = true;
			this.isLinearColorSpace = isLinearColorSpace;
			if (!string.IsNullOrWhiteSpace(fileName))
			{
				string extension = Path.GetExtension(fileName);
				// The check ignores case, and only .png marks the image as not solid. "a.PNG"
				// gives false, while "a.jpg" or "a.dds" stay true.
				if(extension.ToUpperInvariant() == ".PNG")
				{
					isSolid = false;
				}
			}
		}

		private readonly string fileName;

		private readonly TileImage source;

		private readonly bool isSolid;

		private readonly bool isLinearColorSpace;
	}
}
