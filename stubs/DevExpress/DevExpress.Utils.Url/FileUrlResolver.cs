// Stand-in for DevExpress Utils.Url: the resolvers that turn a relative file name of a data source into a full path.
using System;
using System.IO;

namespace DevExpress.Utils.Url
{
    public abstract class UrlResolver
    {
        public abstract string ResolveUrl(string url);

        /// <summary>The full path of a file name, when it can be found.</summary>
        public virtual bool TryMapPath(string url, out string path)
        {
            path = ResolveUrl(url);
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }

    public class FileUrlResolver : UrlResolver
    {
        public FileUrlResolver(string baseDirectory)
        {
            BaseDirectory = baseDirectory;
        }

        public string BaseDirectory { get; }

        public override string ResolveUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || Path.IsPathRooted(url) || Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return url;
            return Path.GetFullPath(Path.Combine(BaseDirectory ?? string.Empty, url));
        }
    }
}
