/*
 * List state definition with its named list and a string initial value.
 */
namespace GalteZa
{
    public interface IListStateDefinition : IStateDefinition
    {
        INamedList StringList { get; set; }
        string InitialValue { get; set; }
    }
}
