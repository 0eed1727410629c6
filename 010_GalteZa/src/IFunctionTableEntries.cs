namespace GalteZa
{
    /// <summary>
    /// The entries of a function table.
    /// </summary>
    public interface IFunctionTableEntries : IDorvetecCollection<IFunctionTableEntry>
    {
    }
}
