/*
 * Tells the import system that jpg, png, bmp and gif files, described as "Image File", are read by
 * an ImageGeometryImporter, ignoring the options prompt.
 */
using System.IO;
using AgentPopulations;

namespace App.EditHelpers
{
    class ImageFileImporterFactory : IImporterInfo
    {
        public string[] FileExtensions
        {
            get
            {
                return new string[] { "jpg", "png", "bmp", "gif" };
            }
        }

        public string FileDescription
        {
            get { return "Image File"; }
        }

        public IGraphicsImporter CreateImporterFor(string path, IImportOptionsPrompt importProperties)
        {
            return new ImageGeometryImporter(path);
        }
    }
}
