using System;
using System.IO;
using System.Linq;

namespace Dorvetec.Tests
{
    /// <summary>
    /// Where the build puts what the tests run: the repository holds Dorvetec.sln, and the App's output folder
    /// is 013_App/bin/&lt;Configuration&gt;, the configuration of these tests.
    /// </summary>
    internal static class BuiltOutput
    {
        static readonly DirectoryInfo tests = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));

        internal static string Configuration => tests.Name;

        internal static string Root
        {
            get
            {
                var root = tests;
                while (!File.Exists(Path.Combine(root.FullName, "Dorvetec.sln")))
                    root = root.Parent;
                return root.FullName;
            }
        }

        /// <summary>A path in the App's output folder.</summary>
        internal static string App(params string[] parts) =>
            Path.Combine(new[] { Root, "013_App", "bin", Configuration }.Concat(parts).ToArray());

        /// <summary>
        /// Copies the App's UserExtensions folder, or the folder of one add-in in it, into the target folder,
        /// laid out as the build lays it out: &lt;target&gt;/&lt;Name&gt;/&lt;Name&gt;.dll.
        /// </summary>
        internal static void CopyUserExtensions(string target, string addIn = null)
        {
            string built = App("UserExtensions");
            foreach (string file in Directory.GetFiles(addIn == null ? built : Path.Combine(built, addIn), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(built.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }
    }
}
