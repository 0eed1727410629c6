// Stand-in for DevExpress Utils.Url: the resolvers that turn a relative file name of a data source into a full path.
using System;
using System.IO;

namespace DevExpress.Utils.Url
{
    public abstract class UrlResolver
    {
        public abstract string ResolveUrl(string url);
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
