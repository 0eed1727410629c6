using System;
using System.IO;
using System.Threading.Tasks;

namespace Csv
{
    /// <summary>
    /// An image read from a stream (a map tile, a texture file) and kept in a temporary file, which
    /// the renderer loads by name. The file's extension is chosen from the image's bytes by the
    /// caller, e.g. ".png" for the PNG signature.
    /// </summary>
    internal sealed class TileImage
    {
        private readonly string name;

        private TileImage(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The path of the file that holds the image.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Copies the stream into a temporary file whose extension the given function picks from
        /// the image data.
        /// </summary>
        public static TileImage FromStream(Stream stream, Func<byte[], string> extensionFor)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return Save(buffer.ToArray(), extensionFor);
            }
        }

        public static async Task<TileImage> FromStreamAsync(Stream stream, Func<byte[], string> extensionFor)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                await stream.CopyToAsync(buffer).ConfigureAwait(false);
                return Save(buffer.ToArray(), extensionFor);
            }
        }

        private static TileImage Save(byte[] data, Func<byte[], string> extensionFor)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extensionFor(data));
            File.WriteAllBytes(path, data);
            return new TileImage(path);
        }
    }
}
