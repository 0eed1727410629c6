using System.IO;

using System.Security.Cryptography;
using System.Text;

using App.ResourceLocations;

namespace Parsing
{
    internal class TextFileHasher
    {
        private const int PrefixLength = 2;

        /// <summary>
        /// Returns the SHA-1 of the text up to the first chunk that begins with "&lt;!--". That
        /// chunk goes into commentText and is not hashed.
        /// </summary>
        public static byte[] ComputeContentHash(TextReader reader, out string commentText)
        {
            commentText = string.Empty;
            SHA1 sha = SHA1.Create();
            Encoding utf = Encoding.UTF8;
            bool isFirstChunk = true;
            char[] chars = new char[1024];
            byte[] bytesBuffer = new byte[chars.Length * 4];
            for (; ; )
            {
                int charsRead;
                // Chunk text starts at index PrefixLength, and the two slots before it are kept
                // for a separator.
                if ((chars = TextChunkReader.ReadLine(reader, chars, PrefixLength, out charsRead)) == null)
                {
                    break;
                }
                if (chars[3] == '!' && chars[2] == '<' && chars[4] == '-' && chars[5] == '-')
                {
                    commentText = new string(chars, PrefixLength, charsRead);
                    break;
                }
                int offset = 0;
                int length = charsRead + PrefixLength;
                if (isFirstChunk)
                {
                    isFirstChunk = false;
                    offset = PrefixLength;
                    length = charsRead;
                }
                else
                {
                    // Later chunks are joined by CRLF, so chunks "ab" and "cd" hash as "ab\r\ncd".
                    chars[0] = '\r';
                    chars[1] = '\n';
                }
                // The reader may return a larger array. Four bytes per char bounds the UTF-8
                // output.
                if (bytesBuffer.Length < chars.Length * 4)
                {
                    bytesBuffer = new byte[chars.Length * 4];
                }
                int bytes = utf.GetBytes(chars, offset, length, bytesBuffer, 0);
                sha.TransformBlock(bytesBuffer, 0, bytes, null, 0);
            }
            // With no chunks, this yields the hash of zero bytes.
            sha.TransformFinalBlock(new byte[1], 0, 0);
            return sha.Hash;
        }
    }

    /// <summary>
    /// Reads the text a line at a time into a character buffer, leaving the first slots free for
    /// the caller's separator.
    /// </summary>
    internal static class TextChunkReader
    {
        /// <summary>
        /// Puts the next line at index offset of the buffer (a larger buffer when it does not fit)
        /// and gives its length in charsRead; null at the end of the text.
        /// </summary>
        public static char[] ReadLine(TextReader reader, char[] buffer, int offset, out int charsRead)
        {
            string line = reader.ReadLine();
            if (line == null)
            {
                charsRead = 0;
                return null;
            }
            if (buffer.Length < offset + line.Length)
            {
                buffer = new char[offset + line.Length];
            }
            line.CopyTo(0, buffer, offset, line.Length);
            charsRead = line.Length;
            return buffer;
        }
    }
}
