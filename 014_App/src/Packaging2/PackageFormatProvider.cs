/*
 * Chooses a container factory from a file's extension. The shared default instance treats an
 * extensionless name as a project file. CreateRaw instead returns an instance that leaves the
 * extension empty, so no factory matches and null is returned.
 */
using System.IO;
using Containers;
using Interop;


namespace Packaging2
{
    /// <summary>
    /// Factory of structured file interface
    /// </summary>
    internal class PackageFormatProvider : IContainerFactoryResolver
    {
        public const string XmlExtension = ".xml";
        public const string ZipExtension = ".zip";
        public const string ProjectExtension = ".spfx";
        public const string SymbolExtension = ".ssfx";
        public const string PathDecoratorExtension = ".spdfx";
        public const string SimProjectExtension = ".simproj";

        /// <summary>
        /// One shared instance serves all callers of GetDefault, with defaultToProject left true.
        /// </summary>
        private static IContainerFactoryResolver defaultProvider = new PackageFormatProvider();

        /// <summary>
        /// Get the instance
        /// </summary>
        /// <returns>Instance</returns>
        public static IContainerFactoryResolver GetDefault()
        {
            return defaultProvider;
        }

        private bool defaultToProject = true;

        public static IContainerFactoryResolver CreateRaw()
        {
            var infoFactory = new PackageFormatProvider();
            infoFactory.defaultToProject = false;
            return infoFactory;
        }


        /// <summary>
        /// Indicate if a given file name can be handled by this factory
        /// </summary>
        /// <param name="fileName">fileName full file name to evaluate</param>
        /// <returns>True if this factory can handle it, false otherwise</returns>
        public static bool IsPackageFile(string fileName)
        {
            // Only .simproj names are excluded; every other name, with or without an extension,
            // counts as a package file.
            if (ExtensionMatcher.A(Path.GetExtension(fileName), SimProjectExtension))
                return false; // this is how we are identifying a project

            return true;
        }


        public IContainerFactory GetFactoryForFileName(string fileName)
        {
            IContainerFactory infoFactory = null;
            var extension = Path.GetExtension(fileName);

            // For example, the GetDefault instance given "report" uses .spfx and returns a Project
            // import factory, whereas a raw instance returns null.
            if (string.IsNullOrEmpty(extension))
            {
                if ((this.defaultToProject))
                {
                    extension = ProjectExtension;
                }
                else {
                    extension = string.Empty;
                }
            }

            if (ExtensionMatcher.A(extension, XmlExtension))
            {
                infoFactory = new XmlContainerFactory();
            }
            else if (ExtensionMatcher.A(extension, ZipExtension) || ExtensionMatcher.A(extension, ProjectExtension) || ExtensionMatcher.A(extension, SymbolExtension) || ExtensionMatcher.A(extension, PathDecoratorExtension))
            {
                // .zip and .spfx keep the Project type, .ssfx becomes Symbol and .spdfx becomes
                // PathDecorator.
                string type = "Project";
                if (ExtensionMatcher.A(extension, SymbolExtension))
                {
                    type = "Symbol";
                }
                if (ExtensionMatcher.A(extension, PathDecoratorExtension))
                {
                    type = "PathDecorator";
                }

                infoFactory = new ImportResultsFormat(type);

            }
            else if (ExtensionMatcher.A(extension, SimProjectExtension))
            {
                // Unlike the others, this factory is bound to the full file name, which it later
                // uses to locate the main file and its side-file folder.
                infoFactory = new SimProjectFileFactory(fileName);
            }
            // Any extension not matched above yields null.
            return infoFactory;
        }
    }
}
