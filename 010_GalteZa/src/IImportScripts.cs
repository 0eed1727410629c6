namespace GalteZa
{
    /// <summary>
    /// The import scripts of a model, found by name.
    /// </summary>
    public interface IImportScripts : INamedDorvetecCollection<IImportScript>
    {
    }
}
