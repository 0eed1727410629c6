/*
 * Step execution context with its associated object, a settable return value, and a way to leave
 * through a given exit.
 */
namespace GalteZa
{
	public interface IStepExecutionContext : IExecutionContext
	{
		IElementData AssociatedObject { get; }
		double ReturnValue { get; set; }
		void ProceedOut(ExitType exit);
	}
}
