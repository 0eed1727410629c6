/*
 * Export data connector identified by its name.
 */
namespace GalteZa
{
    public interface IExportDataConnector
    {
        string Name { get; }
    }
}
