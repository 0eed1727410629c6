/*
 * Loads path decorators from resource files and applies a selected one to the host project.
 * LoadFromResource picks a container factory from the file name, lets a new decorator read the
 * stream, and returns null on any failure, logging only exceptions. OnObjectSelected passes
 * non-null results to the host.
 */
using AddInRegistry;
using App.Caching;
using Commands;
using Containers;
using Displays;
using Resources;
using System;
using System.IO;
using IResourceFile = Publishing.IResourceFile;

namespace App.ResourceLogs
{
    internal class PathDecoratorLoader : ResourceListBase<PathDecorator>
    {
        public PathDecoratorLoader(ProjectController controller, IResourceLoader resourceLoader) : base(controller, resourceLoader)
        {
        }
        protected override void OnObjectSelected(PathDecorator decorator)
        {
            if (decorator != null)
            {
                base.GetHost().ApplyProjectPathDecorator(decorator);
            }
        }
        protected override PathDecorator LoadFromResource(IResourceFile resourceFile)
        {
            PathDecorator result;
            using (Stream stream = resourceFile.OpenReadStream())
            {
                // A null stream skips loading and ends in the final null return.
                if (stream != null)
                {
                    try
                    {
                        // An unrecognized file name gives no factory, so null is returned without
                        // a log entry.
                        IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(resourceFile.FullyQualifiedPathName);
                        if (factory != null)
                        {
                            PathDecorator decorator = new PathDecorator(base.GetHost().GetServices());
                            // A false result from Load also ends in null, with no log entry.
                            if (decorator.Load(stream, factory, base.GetHost().GetServices()))
                            {
                                result = decorator;
                                return result;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The null-conditional calls skip logging, rather than throw from the
                        // catch, when GetHost returns null.
                        base.GetHost()?.WriteLog("Exception loading path decorator from '" + resourceFile.FullyQualifiedPathName + "'. Make sure the PathDecorator.xml and Data directory are the top level items in the zip file.");
                        base.GetHost()?.LogException(ex);
                    }
                    result = null;
                    return result;
                }
            }
            result = null;
            return result;
        }
    }
}
