namespace GalteZa
{
    /// <summary>
    /// The experiments of a model, found by name; new ones are created here.
    /// </summary>
    public interface IExperiments : INamedDorvetecCollection<IExperiment>, INamedMutableDorvetecCollection<IExperiment>
    {
    }
}
