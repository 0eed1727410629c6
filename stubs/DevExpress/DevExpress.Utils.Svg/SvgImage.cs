// Stand-in for DevExpress Utils.Svg: SvgImage, a vector image kept as its SVG document.
using System.IO;
using System.Xml;

namespace DevExpress.Utils.Svg
{
    public class SvgImage
    {
        public SvgImage() { }

        public SvgImage(Stream stream)
        {
            Document = new XmlDocument();
            Document.Load(stream);
        }

        public XmlDocument Document { get; }

        public static SvgImage FromFile(string path)
        {
            using (var stream = File.OpenRead(path))
                return new SvgImage(stream);
        }

        public static SvgImage FromStream(Stream stream) => new SvgImage(stream);
    }
}
