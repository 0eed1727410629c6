using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Pfim;

namespace AgentModel
{
	/// <summary>
	/// A DirectDraw Surface (DDS) texture read from a stream: its header (the size of the main
	/// surface) and, unless only the header is asked for, the main surface decoded into a bitmap.
	/// The stream is read from its current position and left open when leaveOpen is set.
	/// </summary>
	internal sealed class DdsImage
	{
		/// <summary>The size of the main surface, as the DDS header gives it.</summary>
		internal sealed class Header
		{
			public Header(int width, int height)
			{
				CtG = width;
				Ctf = height;
			}

			/// <summary>The width in pixels.</summary>
			public int CtG { get; }

			/// <summary>The height in pixels.</summary>
			public int Ctf { get; }
		}

		private const int Magic = 0x20534444; // "DDS "

		public DdsImage(Stream stream, bool leaveOpen, bool headerOnly)
		{
			try
			{
				if (headerOnly)
				{
					// After the magic number: the header size, the flags, then height and width.
					var reader = new BinaryReader(stream);
					if (reader.ReadInt32() != Magic)
						throw new InvalidDataException("Not a DDS file.");
					reader.ReadInt32();
					reader.ReadInt32();
					int height = reader.ReadInt32();
					int width = reader.ReadInt32();
					Ctc = new Header(width, height);
					Ctd = new Image[0];
				}
				else
				{
					using (Dds dds = Dds.Create(stream, new PfimConfig()))
					{
						Ctc = new Header(dds.Width, dds.Height);
						Ctd = new Image[] { ToBitmap(dds) };
					}
				}
			}
			finally
			{
				if (!leaveOpen)
					stream.Dispose();
			}
		}

		public Header Ctc { get; }

		/// <summary>The decoded surfaces; empty when only the header was read.</summary>
		public Image[] Ctd { get; }

		private static Bitmap ToBitmap(Dds dds)
		{
			PixelFormat format;
			switch (dds.Format)
			{
				case Pfim.ImageFormat.Rgba32: format = PixelFormat.Format32bppArgb; break;
				case Pfim.ImageFormat.Rgb24: format = PixelFormat.Format24bppRgb; break;
				case Pfim.ImageFormat.R5g6b5: format = PixelFormat.Format16bppRgb565; break;
				case Pfim.ImageFormat.R5g5b5: format = PixelFormat.Format16bppRgb555; break;
				case Pfim.ImageFormat.R5g5b5a1: format = PixelFormat.Format16bppArgb1555; break;
				default: throw new NotSupportedException("DDS pixel format " + dds.Format + " is not supported.");
			}
			var bitmap = new Bitmap(dds.Width, dds.Height, format);
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, dds.Width, dds.Height), ImageLockMode.WriteOnly, format);
			try
			{
				int rowBytes = Math.Min(dds.Stride, Math.Abs(data.Stride));
				for (int y = 0; y < dds.Height; y++)
				{
					Marshal.Copy(dds.Data, y * dds.Stride, data.Scan0 + y * data.Stride, rowBytes);
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
			return bitmap;
		}
	}
}
