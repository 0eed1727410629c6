namespace GalteZa
{
    /// <summary>
    /// The responses of an experiment, found by name; new ones are created here.
    /// </summary>
    public interface IExperimentResponses : INamedDorvetecCollection<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>
    {
    }
}
