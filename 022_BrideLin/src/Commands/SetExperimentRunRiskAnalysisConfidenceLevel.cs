/*
 * Sets a run-wide risk analysis confidence level, a GalteZa ExperimentConfidenceLevelType value;
 * the class carries no scenario name.
 */
using GalteZa;

namespace BrideLin.Commands
{
    public class SetExperimentRunRiskAnalysisConfidenceLevel : ICommand
    {
        public int ExperimentRunId { get; set; }
        public ExperimentConfidenceLevelType ConfidenceLevel { get; set; }

        public PermissionEnum RequiredPermission => PermissionEnum.SetExperimentRunRiskAnalysisConfidenceLevel;

        public string CommandDescription => "Set experiment run scenario risk analysis confidence level.";
    }
}
