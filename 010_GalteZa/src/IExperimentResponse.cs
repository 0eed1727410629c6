/*
 * Experiment response measured by an expression, with a display name, description, lower and upper
 * bounds, an objective, a primary flag, and its own parameters.
 */
namespace GalteZa
{
    public interface IExperimentResponse
    {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        string Expression { get; set; }
        double LowerBound { get; set; }
        double UpperBound { get; set; }
        ResponseObjective Objective { get; set; }
        bool Primary { get; }
        IExperiment Experiment { get; }
        IExperimentParameters Parameters { get; }
    }
}
