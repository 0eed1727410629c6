/*
 * Defines query request classes and the helper types used by the table-row query: a row range,
 * column sorts and a recursive filter tree. Each query class implements IQuery<T>, where T is the
 * DTO or record type it asks for. Every query class exposes RequiredPermission as an
 * expression-bodied, get-only property, so the class fixes the permission and a sender cannot set
 * it; many classes share one permission value. The other members are plain settable parameters.
 * Non-nullable ids read 0 when unassigned, while nullable ids, flags and dates let a caller leave
 * a parameter out. The types hold no logic, so any checking or defaulting beyond the attributes
 * and property initializers happens in the code that reads them.
 */
namespace BrideLin.Queries
{
  using BrideLin.DTO;
  using System;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Carries both an int ExperimentRunId and a string UniqueRunId. It returns AdditionalFileDTO,
  /// the same result type as GetPublishedPlanResultsAdditionalFiles, which selects by PlanNameId
  /// instead.
  /// </summary>
  public class GetExperimentRunAdditionalFiles : IQuery<AdditionalFileDTO>
  {
    /// <summary>
    /// A plain int, so a request that never assigns it carries 0 rather than null; the same holds
    /// for every non-nullable id in this file.
    /// </summary>
    public int ExperimentRunId { get; set; }

    public string UniqueRunId { get; set; }

    public string FileName { get; set; }

    /// <summary>
    /// Expression-bodied with no setter, so an object initializer or deserializer cannot change the
    /// permission a request demands; each read returns the same enum value.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;
  }

  public class GetExperimentRunEvents : IQuery<ExperimentRunEvent>
  {
    public int ExperimentRunId { get; set; }

    /// <summary>
    /// Nullable, so either bound of the window can be omitted. The attribute names
    /// DateTimeKind.Utc, the Kind a DateTime carries. For example, DateTime.UtcNow has Kind Utc,
    /// while DateTime.Now has Kind Local even though both print as ordinary times.
    /// </summary>
    [ExpectedDateTimeKind(DateTimeKind.Utc)]    
    public DateTime? AfterDateUtc { get; set; }

    /// <summary>
    /// Pairs with AfterDateUtc under the same Utc-kind marking, so both ends of the window are
    /// expressed on one clock.
    /// </summary>
    [ExpectedDateTimeKind(DateTimeKind.Utc)]    
    public DateTime? UntilDateUtc { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunEvents;
  }

  public class GetExperimentRunRequest : IQuery<ExperimentRunRequestDTO>
  {
    public int ExperimentRunId { get; set; }

    /// <summary>
    /// Reading a run's request requires StartExperimentRun rather than a query permission, so a
    /// caller needs the start right just to fetch it.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.StartExperimentRun;
  }

  public class GetExperimentRunResourceUsageSnapshots : IQuery<ResourceUsageSnapshot>
  {
    public int ExperimentRunId { get; set; }

    /// <summary>
    /// Same nullable, Utc-marked window shape as GetExperimentRunEvents, but gated by its own
    /// resource-usage permission.
    /// </summary>
    [ExpectedDateTimeKind(DateTimeKind.Utc)]    
    public DateTime? AfterDateUtc { get; set; }

    [ExpectedDateTimeKind(DateTimeKind.Utc)]    
    public DateTime? UntilDateUtc { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunResourceUsage;
  }

  /// <summary>
  /// The only class in this file marked PublicAPI; its filter properties are all nullable, so any
  /// combination of them can be left unset.
  /// </summary>
  [PublicAPI]
  public class GetExperimentRuns : IQuery<ExperimentRunDTO>
  {
    public int? ExperimentId { get; set; }

    public int? ModelId { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// A bool? has three states (null, true, false), so an omitted value stays distinguishable from
    /// an explicit false.
    /// </summary>
    public bool? ReturnNonOwnedRuns { get; set; }

    public int? ExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;

    /// <summary>
    /// Nullable but initialized to false, so a new request reads false. It becomes null only if a
    /// caller assigns null explicitly. GetExperimentRunStatusInfos declares the same name as a
    /// non-nullable bool.
    /// </summary>
    public bool? IsBackgroundPolling { get; set; } = false;
  }

  public class GetExperimentRunScenarioActiveTableBindings : IQuery<ExperimentRunActiveTableBindingDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public string TableName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioActiveTableBindings;
  }

  public class GetExperimentRunScenarioCurrentDataConnectorConfigurations : IQuery<ExperimentRunScenarioCurrentDataConnectorConfigurationDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public string DataConnectorName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioCurrentDataConnectorConfigurations;
  }

  /// <summary>
  /// Result type is object, so callers must cast the returned rows themselves.
  /// GetPublishedExperimentRunDashboardResultSetDataSource mirrors this class with a published run
  /// id and the same QueryPlanStuffCatchAll permission.
  /// </summary>
  [DoesNotWorkRemotely]
  public class GetExperimentRunScenarioDashboardResultSetDataSource : IQuery<object>
  {
    public int ExperimentRunId { get; set; }
    
    public string ScenarioName { get; set; }

    /// <summary>
    /// Nullable, unlike the int run id, so a request may omit the dashboard while still naming a
    /// data source.
    /// </summary>
    public int? DashboardId { get; set; }
    
    public string DatasourceName { get; set; }
    
    public PermissionEnum RequiredPermission => PermissionEnum.QueryPlanStuffCatchAll;
  }

  public class GetExperimentRunScenarioDayExceptions : IQuery<DayExceptionDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioDayExceptions;
  }

  public class GetExperimentRunScenarioDayPatternNames : IQuery<DayPatternDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    /// <summary>
    /// Reuses the GetExperimentRunScenarioDayExceptions permission, as do
    /// GetExperimentRunScenarioGeneralExceptions and GetExperimentRunScenarioScheduleResourceNames.
    /// Granting that one permission opens all four queries.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioDayExceptions;
  }

  public class GetExperimentRunScenarioGeneralExceptions : IQuery<GeneralExceptionDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioDayExceptions;
  }

  public class GetExperimentRunScenarioItemExports : IQuery<ExperimentRunScenarioItemExportDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ItemName { get; set; }

    public string CorrelationId { get; set; }

    /// <summary>
    /// Gated by the table-exports permission although it selects by ItemName; CorrelationId is a
    /// free string with no format enforced here.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioTableExports;
  }

  public class GetExperimentRunScenarioNodeListRequirements : IQuery<NodeListRequirementDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    /// <summary>
    /// This class and the next three scenario queries all share
    /// GetExperimentRunScenarioSpecifications, so changing it here alone splits their access.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioSpecifications;
  }

  public class GetExperimentRunScenarioNodeListRoutingDependencies : IQuery<NodeListRoutingDependencyDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioSpecifications;
  }

  public class GetExperimentRunScenarioResourceAllocationDependencies : IQuery<ResourceAllocationDependencyDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioSpecifications;
  }

  public class GetExperimentRunScenarioResourceListRequirements : IQuery<ResourceListRequirementDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioSpecifications;
  }

  /// <summary>
  /// Takes only the run id, with no scenario name, and carries the same DoesNotWorkRemotely marking
  /// as the dashboard data-source queries.
  /// </summary>
  [DoesNotWorkRemotely]
  public class GetExperimentRunScenarioResult : IQuery<ExperimentRunScenarioResultSummaryDTO>
  {
    public int ExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunScenarioResult;
  }

  public class GetExperimentRunScenarios : IQuery<ExperimentRunScenarioDTO>
  {
    public int ExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunScenarios;
  }

  public class GetExperimentRunScenarioScheduleResourceNames : IQuery<ScheduledResourceDTO>
  {
    public int ExperimentRunId { get; set; }

    public string ScenarioName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioDayExceptions;
  }

  public class GetExperimentRunScenarioTableImports : IQuery<ExperimentRunScenarioTableImportDTO>
  {
    public int ExperimentRunId { get; set; }

    /// <summary>
    /// Unlike most scenario-level queries here, it carries no ScenarioName; it selects by run,
    /// table name and correlation id.
    /// </summary>
    public string TableName { get; set; }

    public string CorrelationId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.GetExperimentRunScenarioTableImports;
  }

  public class GetExperimentRunsForReassignment : IQuery<ExperimentRunForReassignmentDTO>
  {
    public string UserId { get; set; }

    /// <summary>
    /// Nullable flag, so leaving it out is distinct from passing false.
    /// </summary>
    public bool? PlansOnly { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunsForReassignment;
  }

  public class GetExperimentRunsOlderThan : IQuery<ExperimentRunsOlderThanDTO>
  {
    public int? ModelId { get; set; }

    /// <summary>
    /// Both retention counts are nullable ints, so an omitted value is distinguishable from 0 days.
    /// </summary>
    public int? UpdatedPlanRetentionDays { get; set; }
    
    public int? UpdatedExperimentRunRetentionDays { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;
  }

  public class GetExperimentRunStatusInfos : IQuery<ExperimentRunStatusInfoDTO>
  {
    public int? ModelId { get; set; }
    
    public int? ExperimentRunId { get; set; }
    
    /// <summary>
    /// Non-nullable here, so an unset value is simply false.
    /// </summary>
    public bool IsBackgroundPolling { get; set; }

    /// <summary>
    /// Nullable, so null and 0 reach the reader as different requests.
    /// </summary>
    public int? IncludeRecentRunsCount { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;
  }

  /// <summary>
  /// Combines a row window, a recursive filter, a list of sorts, column selections and three
  /// behaviour flags into one request for a scenario table's rows.
  /// </summary>
  public class GetExperimentRunTableRowData : IQuery<TableRowDataDTO>
  {
    public int ExperimentRunId { get; set; }

    public string TableName { get; set; }

    public string ScenarioName { get; set; }

    /// <summary>
    /// Reference-typed, so an omitted range arrives as null rather than as a zero-to-zero range.
    /// </summary>
    public TableRowRange RowRange { get; set; }

    public ColumnFilterExpression Filter { get; set; }

    /// <summary>
    /// An array, so null, an empty array and a populated one are three distinct inputs.
    /// </summary>
    public ColumnSort[] ColumnSorts { get; set; }

    public bool IncludeDetailRows { get; set; }

    public bool IncludeInnerJoinData { get; set; }

    public bool ExcludeErrors { get; set; }

    /// <summary>
    /// ErrorColumns and SelectedColumns are plain string arrays matched by column name; nothing
    /// here checks the names against the table.
    /// </summary>
    public string[] ErrorColumns { get; set; }

    public string[] SelectedColumns { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRunScenarios;
  }

  /// <summary>
  /// Two int bounds with no checks in this class, so any ordering or inclusive-end rule comes from
  /// the code that reads it.
  /// </summary>
  public class TableRowRange
  {
    public int StartRow { get; set; }
    
    public int EndRow { get; set; }
  }

  public class ColumnSort
  {
    /// <summary>
    /// Nullable column kind, so a sort may name a column by ColumnName alone.
    /// </summary>
    public TableColumnKindType? ColumnType { get; set; }

    public string ColumnName { get; set; }

    public ColumnSortOrder SortOrder { get; set; }
  }

  public class ColumnFilterComparison
  {
    public TableColumnKindType? ColumnType { get; set; }

    public string ColumnName { get; set; }

    public ColumnValueComparison Comparison { get; set; }

    /// <summary>
    /// Typed object so one comparison shape can carry a value for a column of any kind; the
    /// attribute constrains which values are allowed.
    /// </summary>
    [ValueMustBeBasicImmutableType]
    public object Value { get; set; }
  }

  /// <summary>
  /// Forms a tree. The combinator joins the sub-expressions, and each sub-expression holds a leaf
  /// Comparison or a nested Expression. For example, A = 1 together with (B &gt; 2 or C &lt; 3)
  /// becomes an outer expression with two sub-expressions: one holds the comparison on A, and the
  /// other holds an inner expression whose own combinator joins the comparisons on B and C.
  /// </summary>
  public class ColumnFilterExpression
  {
    public ColumnValueFilterCombinator Combinator { get; set; }

    public ColumnFilterSubExpression[] SubExpressions { get; set; }
  }

  public class ColumnFilterSubExpression
  {
    /// <summary>
    /// Both members are settable references, so depth is unbounded; each Expression can itself
    /// contain further sub-expressions.
    /// </summary>
    public ColumnFilterExpression Expression { get; set; }
    
    public ColumnFilterComparison Comparison { get; set; }
  }

  public class GetExperiments : IQuery<ExperimentDTO>
  {
    public int? ModelId { get; set; }
    
    public int? ExperimentId { get; set; }
    
    /// <summary>
    /// All four flags are bool?, so each can be omitted independently of the others.
    /// </summary>
    public bool? IncludePublished { get; set; }
    
    public bool? IncludeShared { get; set; }

    public bool? Exclude__DefaultExpNames { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperiments;
  }

  public class GetGroupIdsForSharing : IQuery<GroupForSharingDTO>
  {
    public PermissionEnum RequiredPermission => PermissionEnum.QueryGroupIdsForSharing;
  }

  public class GetInstalledLicenseInformation : IQuery<InstalledLicenseInformationDTO>
  {
    public PermissionEnum RequiredPermission => PermissionEnum.QueryInstalledLicenseInformation;
  }

  public class GetLicenseUsageSummary : IQuery<LicenseUsageSummaryDTO>
  {
    /// <summary>
    /// Takes no parameters and uses AlwaysAvailable, as does GetPermissions.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
  }

  public class GetModelExperimentersList : IQuery<ModelExpermenterDTO>
  {
    public int ModelId { get; set; }

    /// <summary>
    /// Both ids are non-nullable ints, so each is always sent, as 0 if unassigned.
    /// </summary>
    public int ExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryUserIdsForSharing;
  }

  public class GetModelLogExpressions : IQuery<ModelLogExpressionsDTO>
  {
    public string PublishedPlanResultsName { get; set; }

    /// <summary>
    /// Pairs a published results name string with a nullable run id, so either can be supplied
    /// without the other.
    /// </summary>
    public int? ExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryExperimentRuns;
  }

  public class GetModels : IQuery<ModelDTO>
  {
    public int? ProjectId { get; set; }

    public string ProjectName { get; set; }

    public int? ModelId { get; set; }
    
    public bool? IncludePublished { get; set; }
    
    /// <summary>
    /// Non-nullable with a false initializer, so an unset value means false; GetProjects declares
    /// ShowOnlyMyProjects the same way.
    /// </summary>
    public bool ShowOnlyMyModels { get; set; } = false;
    
    public PermissionEnum RequiredPermission => PermissionEnum.QueryModels;
  }

  public class GetModelSettingsPerUser : IQuery<ModelSettingsPerUser>
  {
    public int ModelId { get; set; }

    public string UserId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryModels;
  }

  public class GetModelTableBindings : IQuery<TableBindingSummaryInfoDTO>
  {
    public int ModelId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryModels;
  }

  public class GetModelTableReports : IQuery<ScenarioPlanResultsTableReportDTO>
  {
    public int ModelId { get; set; }

    public string ResultName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryModelTableReports;
  }

  public class GetModelTableSchema : IQuery<TableSchemaDTO>
  {
    public int? ModelId { get; set; }

    public int? ExperimentRunId { get; set; }

    /// <summary>
    /// Offers three alternative keys: two nullable ints and a string. Each can be left unset
    /// independently.
    /// </summary>
    public string PublishedResultsId { get; set; }

    public string TableName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryModelTableSchema;
  }

  public class GetOriginalProjectFile : IQuery<OriginalProjectFileDTO>
  {
    public int ProjectId { get; set; }

    /// <summary>
    /// Gated by DownloadOriginalProject rather than a query permission.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.DownloadOriginalProject;
  }

  public class GetOwnerGanttResourceUsageExpressions : IQuery<OwnerGanttResourceUsageExpressionsList>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  /// <summary>
  /// Result items are PermissionEnum values themselves, and the query requires AlwaysAvailable, so
  /// any caller can ask for its permissions.
  /// </summary>
  public class GetPermissions : IQuery<PermissionEnum>
  {
    public PermissionEnum RequiredPermission => PermissionEnum.AlwaysAvailable;
  }

  public class GetProjects : IQuery<ProjectDTO>
  {
    public int? ProjectId { get; set; }

    public string Name { get; set; }

    public bool ShowOnlyMyProjects { get; set; } = false;

    public PermissionEnum RequiredPermission => PermissionEnum.QueryModels;
  }

  /// <summary>
  /// Mirrors GetExperimentRunScenarioDashboardResultSetDataSource with PublishedExperimentRunId in
  /// place of ExperimentRunId; the permission and the other members match.
  /// </summary>
  [DoesNotWorkRemotely]
  public class GetPublishedExperimentRunDashboardResultSetDataSource : IQuery<object>
  {
    public int PublishedExperimentRunId { get; set; }
    
    public string ScenarioName { get; set; }

    public int? DashboardId { get; set; }
    
    public string DatasourceName { get; set; }
    
    public PermissionEnum RequiredPermission => PermissionEnum.QueryPlanStuffCatchAll;
  }

  public class GetPublishedExperimentRunResponseSummary : IQuery<ResponseReplicationResultSummaryDTO>
  {
    public int PublishedExperimentRunId { get; set; }

    /// <summary>
    /// ResponseName narrows the summary to one response within the published run.
    /// </summary>
    public string ResponseName { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedExperimentRuns;
  }

  [DoesNotWorkRemotely]
  public class GetPublishedExperimentRuns : IQuery<PublishedExperimentRunDTO>
  {
    public string NameId { get; set; }

    public int? PublishedExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedExperimentRuns;
  }

  public class GetPublishedExperimentRunStatistics : IQuery<StatisticScenarioValueDTO>
  {
    public int PublishedExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedExperimentRuns;
  }

  /// <summary>
  /// Returns ExperimentRunScenarioDTO, the same result type as GetExperimentRunScenarios, but keyed
  /// by a published run id.
  /// </summary>
  public class GetPublishedExperimentRunSummary : IQuery<ExperimentRunScenarioDTO>
  {
    public int PublishedExperimentRunId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedExperimentRuns;
  }

  public class GetPublishedPlanDetails : IQuery<PublishedPlanDetails>
  {
    public string NameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanNameAndOwner : IQuery<PublishedPlanExistAndOwner>
  {
    public string NameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanProject : IQuery<PublishedPlanProjectDTO>
  {
    public string NameId { get; set; }

    /// <summary>
    /// Uses its own GetPublishedPlanProject permission, while its sibling NameId lookups use
    /// QueryPublishedPlanResults.
    /// </summary>
    public PermissionEnum RequiredPermission => PermissionEnum.GetPublishedPlanProject;
  }

  public class GetPublishedPlanResultDashboards : IQuery<PublishedPlanResultsViewableItemDTO>
  {
    /// <summary>
    /// Named ResultNameId rather than NameId or PlanNameId, though it is also a string key.
    /// </summary>
    public string ResultNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResults : IQuery<PublishedPlanResultsDTO>
  {
    public string NameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  /// <summary>
  /// This class and each class after it up to GetPublishedPlanResultsStatisticPlanValues take only
  /// a PlanNameId string and require QueryPublishedPlanResults; they differ only in result type.
  /// </summary>
  public class GetPublishedPlanResultsAdditionalFiles : IQuery<AdditionalFileDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsConstraintLog : IQuery<ConstraintRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsGanttData : IQuery<GanttDataDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsInventoryReviewLog : IQuery<InventoryReviewRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsMaterialUsageLog : IQuery<MaterialUsageRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsPeriodicOutputStatisticLog : IQuery<PeriodicOutputStatisticRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsPeriodicStateStatisticLog : IQuery<PeriodicStateStatisticRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsPeriodicTallyStatisticLog : IQuery<PeriodicTallyStatisticRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsResourceCapacityLog : IQuery<ResourceCapacityRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsResourceInfoLog : IQuery<ResourceInfoRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsResourceStateLog : IQuery<ResourceStateRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsResourceUsageExpression : IQuery<ResourceUsageExpressionList>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsResourceUsageLog : IQuery<ResourceUsageRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsStateObservationLog : IQuery<StateObservationRecordDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsStatisticPlanValues : IQuery<StatisticScenarioPlanValueDTO>
  {
    public string PlanNameId { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }

  public class GetPublishedPlanResultsSummary : IQuery<PublishedPlanResultsSummaryDTO>
  {
    public string NameId { get; set; }

    /// <summary>
    /// A bool? like ReturnNonOwnedRuns on GetExperimentRuns, so null stays distinct from false.
    /// </summary>
    public bool? ReturnNonOwned { get; set; }

    public PermissionEnum RequiredPermission => PermissionEnum.QueryPublishedPlanResults;
  }
}
