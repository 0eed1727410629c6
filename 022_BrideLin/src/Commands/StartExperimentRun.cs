/*
 * Defines the request that starts an experiment run, together with optional data for creating the
 * run. StartExperimentRun carries identity, run mode flags, and publishing and notification
 * fields. CreateInfo nests a CreateExperimentRunInfo with scenarios, external inputs, dependency
 * and requirement arrays, and statistical settings.
 */
using BrideLin.DTO;
using System.ComponentModel.DataAnnotations;
using GalteZa;

namespace BrideLin.Commands
{
    [PublicAPI]
    public class StartExperimentRun : ICommand
    {
        public int ExperimentId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Names longer than 100 characters fail MaxLength validation; a null name passes.
        /// </summary>
        [MaxLength(100)]
        public string Name { get; set; }
        public int? ExistingExperimentRunId { get; set; }
        public bool RunPlan { get; set; }
        public bool RunReplications { get; set; }
        public bool AllowExportAtEndOfReplication { get; set; }
        public CreateExperimentRunInfo CreateInfo { get; set; }
        public string PublishName { get; set; }
        public string PublishDescription { get; set; }
        public string AllEventsSubscribers { get; set; }
        public string FailureOnlyEventsSubscribers { get; set; }

        /// <summary>
        /// Because || binds before ?:, either RunPlan or RunReplications being true gives "Started
        /// Experiment Run", and both false gives "Started Validating".
        /// </summary>
        public string CommandDescription => RunPlan || RunReplications ? "Started Experiment Run" : "Started Validating";
        public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;
    }

    /// <summary>
    /// Groups the settings used to create a run. Each scalar is nullable, so an unset value stays
    /// distinct from zero or false.
    /// </summary>
    public class CreateExperimentRunInfo
    {
        public int? PreviousExperimentRunId { get; set; }
        public ScenarioInfo[] Scenarios { get; set; }
        public ExternalInputInfo[] ExternalInputs { get; set; }
        public ResourceAllocationDependencyDTO[] ResourceAllocationDependencies { get; set; }
        public ResourceListRequirementDTO[] ResourceListRequirements { get; set; }
        public NodeListRoutingDependencyDTO[] NodeListRoutingDependencies { get; set; }
        public NodeListRequirementDTO[] NodeListRequirements { get; set; }
        /// <summary>
        /// A nullable GalteZa enumeration value, so null is kept apart from any confidence level.
        /// </summary>
        public ExperimentConfidenceLevelType? RiskAnalysisConfidenceLevel { get; set; }
        public double? WarmUpPeriodHours { get; set; }
        public int? UpperPercentile { get; set; }
        public int? LowerPercentile { get; set; }
        public string PrimaryResponse { get; set; }
        public int? DefaultReplicationsRequired { get; set; }
        public int? ConcurrentReplicationLimit { get; set; }
        public TimeOptionsDTO StartEndTime { get; set; }

        /// <summary>
        /// Carries add-in parameter values as an AddInParametersInfoDTO, separate from the scenario
        /// and requirement arrays.
        /// </summary>
        public AddInParametersInfoDTO AddInParametersValues { get; set; }
    }
}
