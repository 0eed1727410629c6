/*
 * Kind of run, with fixed values 0 to 3; Validate is 0 and so the default.
 */
namespace BrideLin.Enum
{
    public enum RunType
    {
        Validate = 0,
        AnalyzeRisk = 1,
        RunExperiment = 2,
        RunPlan = 3
    }
}
