/*
 * State definition for an integer state with a settable initial value.
 */
namespace GalteZa
{
    public interface IIntegerStateDefinition : IStateDefinition
    {
        int InitialValue { get; set; }
    }
}
