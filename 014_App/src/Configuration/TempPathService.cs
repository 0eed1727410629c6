using System;
using System.IO;

namespace Configuration
{
    /// <summary>
    /// Names temp files: each name is new, under the system temp folder.
    /// </summary>
    internal class TempPathService
    {
        private static readonly TempPathService instance = new TempPathService();

        /// <summary>
        /// The shared instance.
        /// </summary>
        internal static TempPathService GetInstance() => instance;

        /// <summary>
        /// A path in the system temp folder that names no file yet; the file is not created.
        /// </summary>
        internal string GetNewTempPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
        }
    }
}
