namespace GalteZa
{
    /// <summary>
    /// A target defined on a table.
    /// </summary>
    public interface ITableTarget : ITarget
    {
    }
}
