namespace GalteZa.Extensions
{
	/// <summary>
	/// Runs the replications of an experiment through its context.
	/// </summary>
	public interface IExperimentRunner
	{
		void Run(IExperimentationContext context);
	}
}
