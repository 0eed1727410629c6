/*
 * Named collection of libraries that can load a library from a file with options and unload one.
 */
namespace GalteZa
{
    public interface ILibraries : INamedDorvetecCollection<ILibrary>
    {
        ILibrary LoadFromFile(string fileName, LoadLibraryOptions options);

        void Unload(ILibrary library);
    }
}
