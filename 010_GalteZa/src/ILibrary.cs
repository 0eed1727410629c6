/*
 * Library with a name and a file name that can update a given model.
 */
namespace GalteZa
{
    public interface ILibrary
    {
        string Name { get; }
        string FileName { get; }

        void Update(IModel model);
    }
}
