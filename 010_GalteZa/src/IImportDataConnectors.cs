namespace GalteZa
{
    /// <summary>
    /// The data connectors a model imports through, found by name.
    /// </summary>
    public interface IImportDataConnectors : INamedDorvetecCollection<IImportDataConnector>
    {
    }
}
