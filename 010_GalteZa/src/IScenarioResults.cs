namespace GalteZa
{
    /// <summary>
    /// The results of one scenario.
    /// </summary>
    public interface IScenarioResults : IDorvetecCollection<IScenarioResult>
    {
    }
}
