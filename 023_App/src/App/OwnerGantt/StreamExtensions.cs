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
			stream.ReadAll(buffer, buffer.Length);
		}

		public static void ReadAll(this Stream stream, byte[] buffer, int count)
		{
			// Stream.Read may return fewer bytes than asked, so reading loops until count bytes are
			// read. A stream that ends early returns 0 from Read, which ends the loop with
			// EndOfStreamException.
			for (int i = 0; i < count;)
			{
				int n = stream.Read(buffer, i, count - i);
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
			this.stream.ReadAll(this.buffer, 4);
			return BitConverter.ToInt32(this.buffer, 0);
		}

		public double ReadDouble()
		{
			this.stream.ReadAll(this.buffer, 8);
			return BitConverter.ToDouble(this.buffer, 0);
		}

		public bool ReadBoolean()
		{
			this.stream.ReadAll(this.buffer, 1);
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
