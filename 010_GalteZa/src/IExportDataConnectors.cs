namespace GalteZa
{
    /// <summary>
    /// The data connectors a model exports through, found by name.
    /// </summary>
    public interface IExportDataConnectors : INamedDorvetecCollection<IExportDataConnector>
    {
    }
}
