/*
 * Unpacks a zip of texture images into a temporary folder and guesses which image fills each PBR
 * map slot from suffixes in the file names. It then builds a texture material from the chosen
 * files. The slot properties hold paths relative to that folder, or [None], and
 * MaterialFileConverter offers AllFiles as their only choices in a property grid. Build turns the
 * relative paths into full ones and needs a color map. Dispose releases the temporary directory
 * handle.
 */
using App.ResourceLocations;
using App.ResourceLogs;
using App.Tokens;
using Commands;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Dorvetec.Subdermal
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class PBRMaterialBuilder : IDisposable
    {
        private readonly string _zipFilePath;
        private readonly global::App.OwnerGantt.TempFolder.TempDirectoryHandle _tempDirectoryDisposer;
        private readonly string[] _allFiles;

        /// <summary>
        /// The marker the converter also lists first; ToRealPath treats it like null, meaning no
        /// file.
        /// </summary>
        internal const string NoneSelection = "[None]";

        /// <summary>
        /// Each slot starts as [None] and is chosen from the converter's list.
        /// </summary>
        [TypeConverter(typeof(MaterialFileConverter))]
        [Description("The base color")]
        public string Color { get; set; } = "[None]";

        [TypeConverter(typeof(MaterialFileConverter))]
        [Description("The normal map for the surface pattern")]
        public string Normal { get; set; } = "[None]";

        [TypeConverter(typeof(MaterialFileConverter))]
        [Description("The roughness of the surface")]
        public string Roughness { get; set; } = "[None]";

        [TypeConverter(typeof(MaterialFileConverter))]
        [Description("The metal parts of the surface")]
        public string Metallic { get; set; } = "[None]";

        [TypeConverter(typeof(MaterialFileConverter))]
        [Description("The self shadowing of the surface")]
        public string AmbientOcclusion { get; set; } = "[None]";

        [TypeConverter(typeof(MaterialFileConverter))]
        [Description("The offsets in the surface")]
        public string Displacement { get; set; } = "[None]";

        public PBRMaterialBuilder(string zipFilePath)
        {
            _zipFilePath = zipFilePath;
            _tempDirectoryDisposer = global::App.OwnerGantt.TempFolder.Default.CreateTempDirectory(null);
            // Every entry is extracted before any slot is chosen.
            ZipFile.ExtractToDirectory(zipFilePath, _tempDirectoryDisposer.DirectoryPath);
            // Paths are made relative by cutting off the folder path and its separator: for folder
            // T and file T\maps\a_diff.png the stored value is maps\a_diff.png.
            _allFiles = Directory.GetFiles(_tempDirectoryDisposer.DirectoryPath, "*.*", SearchOption.AllDirectories)
                .Where(p =>
                {
                    // Only .jpg and .png files count; the extension is lowered first, so .PNG is
                    // accepted.
                    string extension = Path.GetExtension(p).ToLower();
                    return extension != null && (extension == ".jpg" || extension == ".png");
                })
                .Select(p => p.Substring(_tempDirectoryDisposer.DirectoryPath.Length + 1))
                .ToArray();

            // Files are visited in listing order. A name matching several suffixes goes to the
            // first branch that tests one of them, so wood_color_rough.png becomes the color map.
            foreach (string file in _allFiles)
            {
                string fileName = Path.GetFileName(file).ToLowerInvariant();
                // A combined _arm map overwrites three slots at once, replacing separate maps seen
                // earlier. Later _ao, _rough or _met files cannot replace it, since those only
                // fill empty slots.
                if (FileNameContains(fileName, "_arm"))
                {
                    AmbientOcclusion = file;
                    Roughness = file;
                    Metallic = file;
                }
                else if (FileNameContains(fileName, "_disp") || FileNameContains(fileName, "_displacement") || FileNameContains(fileName, "_height"))
                {
                    // Displacement takes the last matching file, as does color below.
                    Displacement = file;
                }
                else if (FileNameContains(fileName, "_diff") || FileNameContains(fileName, "_color") || FileNameContains(fileName, "_albedo"))
                {
                    Color = file;
                }
                else
                {
                    // In this branch, ambient occlusion, roughness, the plain normal and metallic
                    // keep their first match. When a slot is already filled, its check falls
                    // through to the next one.
                    if (FileNameContains(fileName, "_ao") || FileNameContains(fileName, "_ambientocc"))
                    {
                        if (AmbientOcclusion == null || AmbientOcclusion == NoneSelection)
                        {
                            AmbientOcclusion = file;
                            continue;
                        }
                    }
                    if (FileNameContains(fileName, "_rough"))
                    {
                        if (Roughness == null || Roughness == NoneSelection)
                        {
                            Roughness = file;
                            continue;
                        }
                    }
                    // A DirectX normal map always takes the normal slot: a_nor_gl.png followed by
                    // a_nor_dx.png ends with a_nor_dx.png, and the reverse order keeps
                    // a_nor_dx.png as well.
                    if (FileNameContains(fileName, "_normaldx") || FileNameContains(fileName, "_nor_dx") || FileNameContains(fileName, "_normal_dx"))
                    {
                        Normal = file;
                    }
                    else
                    {
                        if (FileNameContains(fileName, "_nor"))
                        {
                            if (Normal == null || Normal == NoneSelection)
                            {
                                Normal = file;
                                continue;
                            }
                        }
                        if (FileNameContains(fileName, "_met"))
                        {
                            if (Metallic == null || Metallic == NoneSelection)
                            {
                                Metallic = file;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hidden from the property grid; it is the list the converter offers.
        /// </summary>
        [Browsable(false)]
        public string[] AllFiles
        {
            get { return _allFiles; }
        }

        private string ToRealPath(string path)
        {
            // Both null and [None] become null, which Build passes on as a missing map.
            if (path == null || path == NoneSelection)
                return null;
            return Path.Combine(_tempDirectoryDisposer.DirectoryPath, path);
        }

        public PbrTextureMaterial Build(IWorkbenchServices host)
        {
            // Color is the one required map; without it an error is reported through the host and
            // no material is built.
            if (Color == null || Color == NoneSelection)
            {
                host.NotifyError(string.Format("Cannot find color texture in zip file '{0}'", _zipFilePath), false);
                return null;
            }
            // The material is named after the zip file without its extension, so bricks.zip gives
            // bricks.
            return PbrTextureMaterial.CreateFromFiles(Path.GetFileNameWithoutExtension(_zipFilePath), ToRealPath(Color), ToRealPath(Normal), ToRealPath(Roughness), ToRealPath(Metallic), ToRealPath(AmbientOcclusion), ToRealPath(Displacement));
        }

        public void Dispose()
        {
            _tempDirectoryDisposer.Dispose();
        }

        internal static bool FileNameContains(string fileName, string postfix)
        {
            // Both the underscore form and a hyphen form match, ignoring case, so _arm also
            // matches -arm and -ARM.
            return fileName.Contains(postfix, StringComparison.OrdinalIgnoreCase) || fileName.Contains(postfix.Replace("_", "-"), StringComparison.OrdinalIgnoreCase);
        }
    }
}
