/*
 * Real-valued, unitized state definition with a settable initial value.
 */
namespace GalteZa
{
	public interface IRealStateDefinition : IUnitizedStateDefinition, IStateDefinition
	{
		double InitialValue { get; set; }
	}
}
