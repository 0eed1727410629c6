// Stand-in for DevExpress Images: ImageResourceCache, the suite's built-in icons by path. The icon set is not part
// of this stand-in, so each request gives an empty vector image (the items keep their text).
using System.Collections.Generic;
using DevExpress.Utils.Svg;

namespace DevExpress.Images
{
    public class ImageResourceCache
    {
        private readonly Dictionary<string, SvgImage> images = new Dictionary<string, SvgImage>();

        public static ImageResourceCache Default { get; } = new ImageResourceCache();

        public SvgImage GetSvgImage(string path)
        {
            lock (images)
            {
                if (!images.TryGetValue(path, out var image))
                    images[path] = image = new SvgImage();
                return image;
            }
        }

        public System.Drawing.Image GetImage(string path) => null;
    }
}
