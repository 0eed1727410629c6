/*
 * Named export binding and the export data connector it uses.
 */
namespace GalteZa
{
    public interface IDataExportBinding
    {
        string Name { get; }
        IExportDataConnector DataConnector { get; }
    }
}
