/*
 * Resolves a state property to its state within a given execution context.
 */
namespace GalteZa
{
	public interface IStateProperty
	{
		IState GetState(IExecutionContext context);
	}
}
