namespace GalteZa.Extensions
{
	/// <summary>
	/// Why a table or log is exported: for an interactive run or a plan, or as the local records of a model run or an experiment run.
	/// </summary>
	public enum TableExportReason
	{
		Interactive,
		Plan,
		ModelRun,
		ExperimentRun
	}
}
