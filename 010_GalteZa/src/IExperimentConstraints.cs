namespace GalteZa
{
    /// <summary>
    /// The constraints of an experiment, found by name.
    /// </summary>
    public interface IExperimentConstraints : INamedDorvetecCollection<IExperimentConstraint>
    {
    }
}
