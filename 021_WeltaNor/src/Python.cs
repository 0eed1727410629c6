/*
 * Provides shared constants and a path filter that rejects files under directories starting with
 * "." or named "__pycache__", and any ".pyc" file.
 */
using System.IO;
using System.Linq;
using GalteZa;

namespace WeltaNor {
	public static class Python {
		public const int ErrorScriptId = -1;
        public const int DEBUG_PORT_DISABLED = -1;

        public static bool ShouldIgnoreFile(string path) {
            string[] parts = path.Split(Path.DirectorySeparatorChar);
            // Only the directory parts are checked for a leading dot, so a file named ".x.py"
            // passes unless its name ends in ".pyc", compared case-insensitively.
            return parts.Take(parts.Length - 1).Any(part => part.StartsWith(".") || part == "__pycache__") || parts.Last().EndsWith(".pyc", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
