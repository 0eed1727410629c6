namespace GalteZa
{
    /// <summary>
    /// The function tables of a model, found by name; new ones are created here.
    /// </summary>
    public interface IFunctionTables : INamedDorvetecCollection<IFunctionTable>, INamedMutableDorvetecCollection<IFunctionTable>
    {
    }
}
