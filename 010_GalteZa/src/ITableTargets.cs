namespace GalteZa
{
    /// <summary>
    /// The targets of a table.
    /// </summary>
    public interface ITableTargets : IDorvetecCollection<ITarget>
    {
    }
}
