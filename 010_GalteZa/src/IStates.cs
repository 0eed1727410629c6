namespace GalteZa
{
    /// <summary>
    /// The states of an element or table row at run time, found by name.
    /// </summary>
    public interface IStates : INamedDorvetecCollection<IState>
    {
    }
}
