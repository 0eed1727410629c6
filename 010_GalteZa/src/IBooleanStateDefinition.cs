/*
 * State definition for a boolean state with a settable initial value.
 */
namespace GalteZa
{
    public interface IBooleanStateDefinition : IStateDefinition
    {
        bool InitialValue { get; set; }
    }
}
