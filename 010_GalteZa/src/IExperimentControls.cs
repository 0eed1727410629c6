namespace GalteZa
{
    /// <summary>
    /// The controls of an experiment, found by name.
    /// </summary>
    public interface IExperimentControls : INamedDorvetecCollection<IExperimentControl>
    {
    }
}
