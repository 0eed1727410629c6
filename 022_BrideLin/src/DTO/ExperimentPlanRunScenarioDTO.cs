/*
 * Carries one scenario of a plan run: its run, result and experiment ids, status and message,
 * names, completed replications, and arrays of control values, external inputs, resource and node
 * list dependencies and requirements, and last automatic import times per table.
 */
namespace BrideLin.DTO
{
    #region DATAOBJECTS
    public class ExperimentPlanRunScenarioDTO
    {
        #region All Properties
        public int Id { get; set; }
        public int ExperimentRunId { get; set; }
        public int ExperimentRunResultId { get; set; }
        public int ExperimentId { get; set; }
        public string ExperimentName { get; set; }
        public ExperimentRunStatus Status { get; set; }
        public string StatusMessage { get; set; }
        public string ScenarioName { get; set; }
        public string ModelName { get; set; }
        /// <summary>
        /// A plain settable string here, unlike ExperimentDTO, which builds ModelPathName from
        /// project and model names.
        /// </summary>
        public string ModelPathName { get; set; }
        public string PlanRunName { get; set; }
        public int CompleteReplications { get; set; }
        public ExperimentPlanRunScenarioControlValueDTO[] ControlValues { get; set; }
        public ExperimentRunExternalInputInfoDTO[] ExternalInputs { get; set; }
        public ExperimentPlanRunResourceAllocationDependencyDTO[] ResourceAllocationDependencies { get; set; }
        public ExperimentPlanRunResourceListRequirementDTO[] ResourceListRequirements { get; set; }
        public ExperimentPlanRunNodeListRoutingDependencyDTO[] NodeListRoutingDependencies { get; set; }
        /// <summary>
        /// Holds ExperimentPlanRunNodeListRequirementDTO items despite the routing part of its
        /// name.
        /// </summary>
        public ExperimentPlanRunNodeListRequirementDTO[] NodeListRoutingRequirements { get; set; }
        public ExperimentPlanRunScenarioTableImportInfo[] AutomaticImportLastImportInfo { get; set; }
        #endregion
    }
    #endregion
}
