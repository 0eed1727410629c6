/*
 * The entry point: creates the root object from config and log paths plus a post callback, and
 * opens mesh readers by file name.
 */
namespace OgreBindingInterfaces;

public interface IOgrePlugin
{
    IOgreRoot CreateRoot(string pluginConfigPath, string logFilePath, IPostCallback postCallback);
    IOgreMeshReader CreateMeshReader(string fileName);
}
