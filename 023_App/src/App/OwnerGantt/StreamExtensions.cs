using System;
using System.IO;

namespace App.OwnerGantt
{
	internal static class StreamExtensions
	{
		public static void WriteAll(this Stream stream, byte[] buffer)
		{
			stream.Write(buffer, 0, buffer.Length);
		}

		public static void ReadAll(this Stream stream, byte[] buffer)
		{
			// Stream.Read may return fewer bytes than asked, so reading loops until the buffer is
			// full.
			for (int i = 0; i < buffer.Length;)
			{
				int n = stream.Read(buffer, i, buffer.Length - i);
				if (n == 0)
				{
					throw new EndOfStreamException();
				}
				i += n;
			}
		}
	}

	/// <summary>
	/// Reads fixed-size values in the machine's byte order through one shared 8-byte buffer, so an
	/// instance is not for concurrent use.
	/// </summary>
	internal class BinaryStreamReader
	{
		private readonly Stream stream;

		private readonly long length;

		private byte[] buffer = new byte[8];

		public BinaryStreamReader(Stream stream, long length = -1L)
		{
			this.stream = stream;
			this.length = length;
			// -1 means "use the whole stream length", which requires a seekable stream.
			if (this.length == -1L)
			{
				this.length = this.stream.Length;
			}
		}

		public int ReadInt32()
		{
			int i = 0;
			// A stream that ends early returns 0 from Read, which ends the loop with EndOfStreamException.
			while (i < 4)
			{
				int n = this.stream.Read(this.buffer, i, 4 - i);
				if (n == 0)
				{
					throw new EndOfStreamException();
				}
				i += n;
			}
			return BitConverter.ToInt32(this.buffer, 0);
		}

		public double ReadDouble()
		{
			int i = 0;
			while (i < 8)
			{
				int n = this.stream.Read(this.buffer, i, 8 - i);
				if (n == 0)
				{
					throw new EndOfStreamException();
				}
				i += n;
			}
			return BitConverter.ToDouble(this.buffer, 0);
		}

		public bool ReadBoolean()
		{
			int i = 0;
			while (i < 1)
			{
				int n = this.stream.Read(this.buffer, i, 1 - i);
				if (n == 0)
				{
					throw new EndOfStreamException();
				}
				i += n;
			}
			return BitConverter.ToBoolean(this.buffer, 0);
		}

		/// <summary>
		/// Compares with the length given at construction, not the stream's live length.
		/// </summary>
		public bool IsAtEnd()
		{
			return this.stream.Position == this.length;
		}
	}
}
