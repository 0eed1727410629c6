using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A user-defined step, created for each use of its definition in a process.
	/// </summary>
	public interface IStep
	{
		/// <summary>Runs the step for the token in the context and names the exit it leaves by.</summary>
		ExitType Execute(IStepExecutionContext context);
	}
}
