namespace GalteZa
{
    /// <summary>
    /// The models of a project, found by name.
    /// </summary>
    public interface IModels : INamedDorvetecCollection<IModel>
    {
    }
}
