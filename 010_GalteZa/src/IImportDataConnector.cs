/*
 * Import data connector identified by its name.
 */
namespace GalteZa
{
    public interface IImportDataConnector
    {
        string Name { get; }
    }
}
