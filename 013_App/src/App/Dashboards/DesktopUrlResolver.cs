/*
 * A file URL resolver rooted at the given base directory; it maps paths exactly as the base
 * resolver does, with no extra logic.
 */
using DevExpress.Utils.Url;

namespace App.Dashboards
{
    internal class DesktopUrlResolver : FileUrlResolver
    {
        public DesktopUrlResolver(string baseDirectory) : base(baseDirectory)
        {
        }

        public override bool TryMapPath(string url, out string path)
        {
            return base.TryMapPath(url, out path);
        }
    }
}
