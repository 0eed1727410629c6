using System;
using System.IO;
using System.Linq;

namespace Csv
{
    /// <summary>
    /// Checks on folders and paths before files are written or unpacked.
    /// </summary>
    internal static class FolderAccessChecker
    {
        /// <summary>
        /// True when a file can be created in the folder: a uniquely named file is created and
        /// deleted again. A missing folder or a refused write gives false.
        /// </summary>
        public static bool CanWrite(string folder)
        {
            try
            {
                string probe = Path.Combine(folder, Path.GetRandomFileName());
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// The path with both separator forms written as this system's separator; null stays null.
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (path == null)
            {
                return null;
            }
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>The files the application writes outside its install folder.</summary>
        internal enum ApplicationFile
        {
            /// <summary>The renderer's log file.</summary>
            euz,
        }

        /// <summary>
        /// The path of one of the application's own files, in the user's temporary folder (the
        /// render engine hands the renderer its log file path from here).
        /// </summary>
        public static string GetApplicationFilePath(ApplicationFile file)
        {
            return NormalizePath(Path.Combine(Path.GetTempPath(), "Ogre.log"));
        }

        /// <summary>
        /// True when the path, split at the separator, stays inside the folder it is unpacked or
        /// packed under: it is not rooted, and no part of it is empty, "." or "..", or holds a
        /// character a file name cannot have.
        /// </summary>
        public static bool StaysInsideFolder(string path, char separator)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            return path.Split(separator).All(part => part.Length > 0 && part != "." && part != ".." && part.IndexOfAny(invalid) < 0)
                && Path.IsPathRooted(path) == false;
        }
    }
}
