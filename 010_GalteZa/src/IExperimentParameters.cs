namespace GalteZa
{
    /// <summary>
    /// The parameters an add-in defined on an experiment, control or response, found by name.
    /// </summary>
    public interface IExperimentParameters : INamedDorvetecCollection<IExperimentParameter>
    {
    }
}
