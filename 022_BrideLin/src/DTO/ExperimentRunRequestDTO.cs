/*
 * Carries everything needed to submit one experiment run. It holds tenant, user, experiment,
 * project and file identifiers and which of plan and replications to run. It also holds
 * per-scenario settings, resource and node-list constraints, calendar exceptions, table edits,
 * external files, table bindings, connector choices and run options. Endpoints and an auth token
 * travel with the run files, whose streams are opened through the delegate on each FileInfoDTO.
 */
using Newtonsoft.Json;
using GalteZa;
using BrideLin.DTO;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ExperimentRunRequestDTO
    {
        public string ID { get; set; }
        public int TenantID { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public int ExperimentID { get; set; }
        public int ExperimentRunID { get; set; }
        public string FilePath { get; set; }
        public string FileStorageName { get; set; }
        public int ProjectID { get; set; }
        /// <summary>
        /// RunPlan and RunReplications are separate flags, so one request can ask for either or
        /// both.
        /// </summary>
        public bool RunPlan { get; set; }
        public bool RunReplications { get; set; }
        public string CachePartitionKey { get; set; }
        public ExperimentRunRequestScenarioDTO[] Scenarios { get; set; }
        public ExperimentRunRequestResourceAllocationDependencyDTO[] ResourceAllocationDependencies { get; set; }
        public ExperimentRunRequestResourceListRequirementDTO[] ResourceListRequirements { get; set; }
        public ExperimentRunRequestNodeListRoutingDependencyDTO[] NodeListRoutingDependencies { get; set; }
        public ExperimentRunRequestNodeListRequirementDTO[] NodeListRequirements { get; set; }
        public ExperimentRunRequestDayExceptionDTO[] DayExceptions { get; set; }
        public ExperimentRunRequestGeneralExceptionDTO[] GeneralExceptions { get; set; }
        public string ModelName { get; set; }
        public TimeOptionsDTO TimeOptions { get; set; }
        public ExperimentRunRequestTableEditsDTO[] TableEdits { get; set; }
        public ExperimentRunRequestExternalFilesDTO[] ExternalFiles { get; set; }
        public bool RunTableImports { get; set; }
        public bool AllowExportAtEndOfReplication { get; set; }
        /// <summary>
        /// The confidence interval type is carried as a nullable int and the model's risk
        /// confidence level as a string, not as enum values.
        /// </summary>
        public int? ConfidenceIntervalType { get; set; }
        public bool CanGenerateTableTargetResults { get; set; }
        public string ModelRiskAnalysisConfidenceLevelType { get; set; }
        public string CommandEndpoint { get; set; }
        public string QueryEndpoint { get; set; }
        public string AuthToken { get; set; }
        public FileInfoDTO[] RunFiles { get; set; }
        /// <summary>
        /// Import bindings are grouped per scenario, while the export bindings that follow form a
        /// flat list with no scenario name.
        /// </summary>
        public ExperimentRunPerScenarioActiveTableBindingDTO[] SubmittedActiveImportTableBindings { get; set; }
        public ExperimentRunActiveTableBindingDTO[] SubmittedActiveTableExportBindings { get; set; }
        public ExperimentRunCurrentDataConnectorConfigurationDTO[] SubmittedDataConnectorConfigurations { get; set; }

        /// <summary>
        /// These run options are nullable, so a request can omit any of them, unlike
        /// WarmUpPeriodHours, UpperPercentile, LowerPercentile and DefaultReplicationsRequired in
        /// ExperimentRunDTO.
        /// </summary>
        public double? WarmUpPeriodHours { get; set; }
        public int? DefaultReplicationsRequired { get; set; }
        public int? ConcurrentReplicationLimit { get; set; }
        public int? UpperPercentile { get; set; }
        public int? LowerPercentile { get; set; }
        public string PrimaryResponse { get; set; }
        public AddInParametersInfoDTO SubmittedAddInParametersInfo { get; set; }
        public ExperimentRunRequestTimeIndexedDataInfoDTO[] TimeIndexedDataInfo { get; set; }
        public string ExperimentRunName { get; set; }
        public bool AllowPythonNetworkAccess { get; set; }
    }
}
