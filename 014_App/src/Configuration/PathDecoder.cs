using System;
using Csv;

namespace Configuration
{
    /// <summary>
    /// Path helpers: a path token with its %-escapes undone, and the handles a temp folder is kept
    /// in use by and deleted under.
    /// </summary>
    internal static class PathDecoder
    {
        /// <summary>
        /// The token with its %-escapes (such as "%20") turned back into the characters they stand
        /// for.
        /// </summary>
        internal static string A(string token)
        {
            return Uri.UnescapeDataString(token);
        }

        /// <summary>
        /// A handle that keeps the folder in use while it is held.
        /// </summary>
        internal static IDisposable b(string path) => DirectoryWriteCheck.OpenHandle(path);

        /// <summary>
        /// A handle that takes the folder for deleting; fails while the folder is in use.
        /// </summary>
        internal static IDisposable C(string path) => DirectoryWriteCheck.AcquireDeleteLock(path);
    }
}
