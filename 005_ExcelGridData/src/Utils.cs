/*
 * Resolves a data file path: rooted paths are returned unchanged, and relative ones are joined to
 * the project file's folder. A relative path with no project file gives null and an error message.
 */
using System.IO;

namespace ExcelGridData
{
    static class Utils
    {
        public static string GetFilePath(string fileName, string projectFileName, out string error)
        {
            error = null;
            if (Path.IsPathRooted(fileName))
            {
                return fileName;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(projectFileName))
                {
                    error = "Because the file path '" + fileName +
                            "' is relative, please save the project before running the import.";
                    return null;
                }
                var folder = Path.GetDirectoryName(projectFileName);
                // For example, MyData.xlsx with project C:\P\a.proj gives C:\P\MyData.xlsx.
                return Path.Combine(folder, fileName);
            }
        }
    }
}
