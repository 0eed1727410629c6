/*
 * Named experiment constraint: an expression together with lower and upper bounds.
 */
namespace GalteZa
{
    public interface IExperimentConstraint
    {
        string Name { get; }
        string Expression { get; set; }
        double LowerBound { get; set; }
        double UpperBound { get; set; }
        IExperiment Experiment { get; }
    }
}
