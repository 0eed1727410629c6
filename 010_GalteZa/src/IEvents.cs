namespace GalteZa
{
    /// <summary>
    /// The events of an element at run time, found by name.
    /// </summary>
    public interface IEvents : INamedDorvetecCollection<IEvent>
    {
    }
}
