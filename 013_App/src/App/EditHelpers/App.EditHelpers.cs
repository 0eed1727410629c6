/*
 * Turns an image file into a textured flat rectangle, and runs the warehouse browser dialog to get
 * a downloaded model file for an importer. ImageGeometryImporter reads the image size and builds
 * one geometry buffer with four corners and a file texture. WarehouseGeometryProvider shows
 * WarehouseBrowserForm and uses its DestinationPath and DownloadedFileName only after an OK
 * result. Before returning the importer, it copies the download into a folder under My Documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AgentModel;
using AgentPopulations;
using AgentStatistics;
using App.Experimentation;
using App.ResourceLocations;
using Csv;
using Displays;
using Presentation;
using AldaLix;

namespace App.EditHelpers
{
    using GeometryBuffer = Displays.GeometryBuffer;

    /// <summary>
    /// Imports one image as a single quad in the XZ plane with normals along +Y; the longer image
    /// side spans PlaneSize units.
    /// </summary>
    class ImageGeometryImporter : IGraphicsImporter
    {
        private const float PlaneSize = 10f;

        private string imageFileName;
        private Action doEventsAction;

        public ImageGeometryImporter(string fileName)
        {
            imageFileName = fileName;
        }

        public Action DoEventsAction
        {
            get { return doEventsAction; }
            set { doEventsAction = value; }
        }

        public ImportResult Import(IProgressReporter progress)
        {
            try
            {
                ImportResult result = default(ImportResult);
                int width, height;
                string information;
                // A false return from TryGetImageSize gives ImportResult.Empty, not the error
                // result that a thrown exception produces.
                if (!FileTextureMaterial.TryGetImageSize(imageFileName, out width, out height, out information))
                {
                    return ImportResult.Empty;
                }
                result.InformationText = information;

                float sizeX = 1f;
                float sizeZ = 1f;
                // Keeps the aspect ratio by shrinking the shorter side: an 800 x 400 image gives
                // sizeX 1 and sizeZ 0.5, then 10 by 5 after scaling, so halfX is 5 and halfZ 2.5.
                if (width > height)
                {
                    sizeZ = (float)height / (float)width;
                }
                else if (height > width)
                {
                    sizeX = (float)width / (float)height;
                }
                sizeX *= PlaneSize;
                sizeZ *= PlaneSize;

                result.Name = Path.GetFileNameWithoutExtension(imageFileName);
                result.Description = string.Format("{0} x {1} pixels", width, height);

                float halfX = sizeX / 2f;
                float halfZ = sizeZ / 2f;

                GeometryBuffer buffer = new GeometryBuffer(null);
                buffer.CWb = default(GeometryType);
                // The six indices reference the four corners in two groups of three, (2,1,0) and
                // (0,3,2), so they must change together with the vertex order below.
                buffer.Egn = new List<ushort>() { 2, 1, 0, 0, 3, 2 };
                // Corners run (-x,-z), (+x,-z), (+x,+z), (-x,+z) with texture coordinates (0,0) to
                // (1,1), so the image maps once across the plane.
                buffer.EgN = new List<PNTCVert>()
                {
                    new PNTCVert(new Vector3(-halfX, 0d, -halfZ), Vector3.UNIT_Y, ColourValue.White, new Vector2(0d, 0d)),
                    new PNTCVert(new Vector3(halfX, 0d, -halfZ), Vector3.UNIT_Y, ColourValue.White, new Vector2(1d, 0d)),
                    new PNTCVert(new Vector3(halfX, 0d, halfZ), Vector3.UNIT_Y, ColourValue.White, new Vector2(1d, 1d)),
                    new PNTCVert(new Vector3(-halfX, 0d, halfZ), Vector3.UNIT_Y, ColourValue.White, new Vector2(0d, 1d)),
                };
                buffer.CWB = new FileTextureMaterial(imageFileName, result.Name);

                result.Data = new PenStyle(new List<GeometryBuffer>() { buffer });
                return result;
            }
            catch (Exception)
            {
                return ImportResult.WithError(string.Format("Couldn't import image file {0}", imageFileName));
            }
        }
    }

    class WarehouseGeometryProvider : AgentPopulations.IGeometrySource2
    {
        private readonly ModelContext modelContext;

        public WarehouseGeometryProvider(ModelContext context)
        {
            modelContext = context;
        }

        /// <summary>
        /// Returns null when the dialog isn't confirmed or leaves no destination; an empty
        /// suggested name falls back to the default, and invalid characters are replaced before
        /// copying.
        /// </summary>
        public IGraphicsImporter GetGeometry(IProgressReporter progress)
        {
            using (WarehouseBrowserForm form = new WarehouseBrowserForm())
            {
                if (form.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(form.DestinationPath))
                {
                    string fileName = form.DownloadedFileName;
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        fileName = "SketchupDownload.skp";
                    }
                    fileName = DirectoryWriteCheck.ReplaceInvalidFileNameChars(fileName);
                    CopyToDownloadsFolder(form.DestinationPath, fileName);
                    // The importer reads the temporary file at DestinationPath, not the copy made
                    // above.
                    return new SketchUpImporter(modelContext, form.DestinationPath, fileName);
                }
            }
            return null;
        }

        private void CopyToDownloadsFolder(string sourcePath, string fileName)
        {
            string folder = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Dorvetec 3D Warehouse Downloads"));
            Directory.CreateDirectory(folder);

            // GetFileName drops any directory part, so the copy lands directly in the folder;
            // empty, "." and ".." names fall back to the default.
            fileName = Path.GetFileName(fileName);
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
            {
                fileName = "SketchupDownload.skp";
            }

            // A 150-character name ending in .skp keeps 96 base characters plus the 4-character
            // extension, giving 100.
            if (fileName.Length > 100)
            {
                string baseName = Path.GetFileNameWithoutExtension(fileName);
                string extension = Path.GetExtension(fileName);
                fileName = baseName.Substring(0, Math.Min(96, baseName.Length)) + extension.Substring(0, Math.Min(4, extension.Length));
            }

            string targetPath = Path.Combine(folder, fileName);
            // An existing name gets a space-separated local timestamp before the extension;
            // overwrite is false, so if that name exists too, File.Copy throws.
            if (File.Exists(targetPath))
            {
                string timeStamp = DateTime.Now.ToString(" yyyy MM dd HH mm ss");
                targetPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + timeStamp + Path.GetExtension(fileName));
            }
            File.Copy(sourcePath, targetPath, false);
        }
    }
}
