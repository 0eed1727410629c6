/*
 * Confidence level choices for IExperiment; Point90 is 0 and so is the default value, not None.
 */
namespace GalteZa
{
    public enum ExperimentConfidenceLevelType
    {
        Point90,
        Point95,
        Point98,
        Point99,
        None
    }
}
