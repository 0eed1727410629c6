/*
 * Reads one line from a TextReader into a caller's char buffer, doubling the buffer when full. It
 * returns that buffer, or a larger copy, with count set to the characters written after offset.
 */
using System.IO;

namespace App.OwnerGantt
{
	internal static class TextReaderExtensions
	{
		public static char[] ReadLineChars(this TextReader reader, char[] buffer, int offset, out int count)
		{
			int num = offset;
			char[] array = buffer;
			bool flag = false;
			while (true)
			{
				int num2 = reader.Read();
				bool flag2 = true;
				if (num2 != -1)
				{
					if (num2 != 10)
					{
						if (num2 != 13)
						{
							flag = false;
						}
						else
						{
							// A \r is held back: before \n it is dropped, before another \r it is
							// written, before any other character or end of input it is lost.
							if (flag)
							{
								TextReaderExtensions.AppendChar(ref num, ref array, '\r');
							}
							flag = true;
							flag2 = false;
						}
					}
					else
					{
						count = num - offset;
						return array;
					}
				}
				else
				{
					count = num - offset;
					if (count > 0)
					{
						return array;
					}
					// Null only when input ends with nothing read; an empty line ended by \n gives
					// count 0 instead.
					return null;
				}

				if (flag2)
				{
					TextReaderExtensions.AppendChar(ref num, ref array, (char)num2);
				}
			}
		}

		private static void AppendChar(ref int position, ref char[] buffer, char value)
		{
			if (position >= buffer.Length)
			{
				var h = new char[buffer.Length * 2];
				System.Array.Copy(buffer, h, buffer.Length);
				buffer = h;
			}
			buffer[position] = value;
			position++;
		}
	}
}
