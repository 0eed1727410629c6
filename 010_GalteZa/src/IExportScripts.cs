namespace GalteZa
{
    /// <summary>
    /// The export scripts of a model, found by name.
    /// </summary>
    public interface IExportScripts : INamedDorvetecCollection<IExportScript>
    {
    }
}
