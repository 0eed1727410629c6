using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AddInRegistry;
using App.Model;
using GalteZa;
using GalteZa.Extensions;

namespace Targets
{
    /// <summary>
    /// A setting naming a file: the grid offers a file dialog with FileFilter, starting in the
    /// folder of the file the setting names now, and lists the files there that match the filter.
    /// </summary>
    internal class FileSchemaProperty : PropertyDefinition, IFileAddInProperty
    {
        public FileSchemaProperty(string name) : base(name)
        {
        }

        string IAddInProperty.DefaultValue
        {
            get => DefaultString;
            set => DefaultString = value;
        }

        /// <summary>The file dialog filter, for example "Excel Files (*.xlsx)|*.xlsx".</summary>
        public string FileFilter { get; set; }

        /// <summary>Set when the setting names a file to write, so the grid offers a save dialog.</summary>
        public bool IsSaveFile { get; set; }

        /// <summary>
        /// The files in the initial folder that match the filter's patterns (all files when there
        /// is no filter); null when there is no such folder.
        /// </summary>
        public string[] GetValues(INamedDorvetecCollection<IAddInPropertyValue> properties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache, AddInDataSource project)
        {
            string directory = GetInitialDirectory(properties, hierarchicalProperties, cache, project);
            if (directory == null)
            {
                return null;
            }
            return GetPatterns()
                .SelectMany(pattern => Directory.GetFiles(directory, pattern))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        public string[] A(INamedDorvetecCollection<IAddInPropertyValue> properties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache, AddInDataSource project)
        {
            return GetValues(properties, hierarchicalProperties, cache, project);
        }

        /// <summary>
        /// The folder of the file this setting names, when the name is a full path and that folder
        /// exists; otherwise null, so the dialog picks its own start.
        /// </summary>
        public string GetInitialDirectory(INamedDorvetecCollection<IAddInPropertyValue> properties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache, AddInDataSource project)
        {
            string path = properties?.FirstOrDefault(value => value != null && value.Name == Name)?.Value?.ToString();
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path))
            {
                return null;
            }
            string directory = Path.GetDirectoryName(path);
            return directory != null && Directory.Exists(directory) ? directory : null;
        }

        public string a(INamedDorvetecCollection<IAddInPropertyValue> properties, INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, IAddInDataCache cache, AddInDataSource project)
        {
            return GetInitialDirectory(properties, hierarchicalProperties, cache, project);
        }

        /// <summary>The patterns of the filter: every second part, each split at ';'.</summary>
        private IEnumerable<string> GetPatterns()
        {
            if (string.IsNullOrWhiteSpace(FileFilter))
            {
                return new[] { "*" };
            }
            string[] parts = FileFilter.Split('|');
            List<string> patterns = new List<string>();
            for (int i = 1; i < parts.Length; i += 2)
            {
                patterns.AddRange(parts[i].Split(';').Select(pattern => pattern.Trim()).Where(pattern => pattern.Length > 0));
            }
            return patterns.Count > 0 ? patterns : new List<string> { "*" };
        }
    }
}
