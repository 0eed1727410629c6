/*
 * Gives each permission a fixed integer and, through the PermissionCategory attribute, a category.
 * Commands name one in RequiredPermission; for example, UpdateExperimentRun asks for
 * StartExperimentRun. Every value from 0 to 160 is used exactly once, most of them set explicitly,
 * so a member's number does not depend on where it sits. AlwaysAvailable and the two internal
 * markers at 158 and 159 have no category; every other member has exactly one.
 */
namespace BrideLin;
public enum PermissionEnum
{
	/// <summary>
	/// 0 is also default(PermissionEnum), so a permission field or array slot that is never
	/// assigned reads as AlwaysAvailable.
	/// </summary>
	AlwaysAvailable = 0,

	/// <summary>
	/// EditTenantHelpContent is one of five Administration members; the others are
	/// CommitReservedTime at 131 and EditTenantInfo, QueryTenantInfo and DownloadFilesForSupport at
	/// 154 to 156. A category's members therefore need not be adjacent.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.Administration)]
	EditTenantHelpContent = 1,

	/// <summary>
	/// Role permissions hold 2 to 7, all UserRoleAdministration: create, edit, add and remove
	/// permissions, delete, query.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.UserRoleAdministration)]
	CreateRole = 2,
	[PermissionCategory(PermissionCategoryEnum.UserRoleAdministration)]
	EditRole = 3,
	[PermissionCategory(PermissionCategoryEnum.UserRoleAdministration)]
	AddPermissionsToRole = 4,
	[PermissionCategory(PermissionCategoryEnum.UserRoleAdministration)]
	RemovePermissionsFromRole = 5,
	[PermissionCategory(PermissionCategoryEnum.UserRoleAdministration)]
	DeleteRole = 6,
	[PermissionCategory(PermissionCategoryEnum.UserRoleAdministration)]
	QueryRoles = 7,

	/// <summary>
	/// Trait permissions hold 8 to 11 under UserTraitAdministration, in the same create, edit,
	/// delete, query order as roles.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.UserTraitAdministration)]
	CreateTrait = 8,
	[PermissionCategory(PermissionCategoryEnum.UserTraitAdministration)]
	EditTrait = 9,
	[PermissionCategory(PermissionCategoryEnum.UserTraitAdministration)]
	DeleteTrait = 10,
	[PermissionCategory(PermissionCategoryEnum.UserTraitAdministration)]
	QueryTraits = 11,

	/// <summary>
	/// User permissions begin here at 12 to 17. UserAdministration also covers 127, 129 and 130,
	/// nine members in all.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	CreateUser = 12,
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	EditUser = 13,
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	EditUserLoginInfo = 14,
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	EditUserBigboardGanttSettings = 15,
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	DeleteUser = 16,
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	QueryUsers = 17,
	/// <summary>
	/// Group permissions hold 18 to 23. UpdateUsersListInGroup, which replaces a group's whole
	/// member list, requires EditUserGroup (19), not AddUsersToGroup (20) or RemoveUsersFromGroup
	/// (21).
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.UserGroupsAdministration)]
	CreateUserGroup = 18,
	[PermissionCategory(PermissionCategoryEnum.UserGroupsAdministration)]
	EditUserGroup = 19,
	[PermissionCategory(PermissionCategoryEnum.UserGroupsAdministration)]
	AddUsersToGroup = 20,
	[PermissionCategory(PermissionCategoryEnum.UserGroupsAdministration)]
	RemoveUsersFromGroup = 21,
	[PermissionCategory(PermissionCategoryEnum.UserGroupsAdministration)]
	DeleteUserGroup = 22,
	[PermissionCategory(PermissionCategoryEnum.UserGroupsAdministration)]
	QueryUserGroups = 23,

	/// <summary>
	/// ValidateLicenseKey (24) shares its name with the command that requires it; only 24 and 25
	/// are LicensingAdministration.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.LicensingAdministration)]
	ValidateLicenseKey = 24,
	[PermissionCategory(PermissionCategoryEnum.LicensingAdministration)]
	QueryInstalledLicenseInformation = 25,


	/// <summary>
	/// Values 26 to 37 span four categories, set by each member's attribute rather than by
	/// position: ModelAdministration for 26 to 29; ResultsAdministration for 30, 32, 36 and 37;
	/// ExperimenterUserAdministration for 31, its only member; and ModelDataAdministration for 33
	/// to 35.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ModelAdministration)]
	AddProject = 26,
	[PermissionCategory(PermissionCategoryEnum.ModelAdministration)]
	DeleteProject = 27,
	[PermissionCategory(PermissionCategoryEnum.ModelAdministration)]
	DownloadOriginalProject = 28,
	[PermissionCategory(PermissionCategoryEnum.ModelAdministration)]
	DeleteModel = 29,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryModels = 30,
	[PermissionCategory(PermissionCategoryEnum.ExperimenterUserAdministration)]
	AddExperimentersForModel = 31,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	RemoveExperimentersForModel = 32,
	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	CopyModelSettings = 33,
	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	ReassignProjectModels = 34,
	/// <summary>
	/// ReassignProjectModelsAnyOwner (35) is a separate value from ReassignProjectModels (34), and
	/// the enum itself implies no relation between them.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	ReassignProjectModelsAnyOwner = 35,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryModelTableSchema = 36,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryModelTableReports = 37,

	/// <summary>
	/// Experiment permissions 38 to 45 are all ExperimentPlanScenarioAdministration, the category
	/// displayed as Experiment/Plan/Scenario Administration.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	CreateExperiment = 38,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	EditExperiment = 39,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	RunExperiment = 40,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	DeleteExperiment = 41,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperiments = 42,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentResults = 43,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentStatistics = 44,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryReplicationRunnerDetails = 45,

	/// <summary>
	/// Run permissions 46 to 62 are ExperimentPlanScenarioAdministration too. StartExperimentRun
	/// (47) is also what UpdateExperimentRun requires, so updating a run needs the same permission
	/// as starting one.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	CreateExperimentRun = 46,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	StartExperimentRun = 47,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	CancelExperimentRun = 48,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	DeleteExperimentRun = 49,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	RenameExperimentRunScenario = 50,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentRunsForReassignment = 51,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	ReassignExperimentRun = 52,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	ReassignExperimentRunAnyOwner = 53,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentRuns = 54,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentRunScenarios = 55,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentRunScenarioResult = 56,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentRunStatistics = 57,

	/// <summary>
	/// Values 58 to 60 cover control values, table values and replications required, the kinds of
	/// data ScenarioInfo carries.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	SetExperimentRunScenarioControlValue = 58,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	SetExperimentRunScenarioTableValue = 59,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	SetExperimentRunReplicationsRequiredValue = 60,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentRunEvents = 61,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentRunResourceUsage = 62,

	/// <summary>
	/// From 63 to 82 the category is ExperimentPlanScenarioDataAdministration, except for 68, 72
	/// and 73, which stay ExperimentPlanScenarioAdministration.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunRiskAnalysisConfidenceLevel = 63,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunScenarioActiveTableBindings = 64,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	GetExperimentRunScenarioActiveTableBindings = 65,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunActiveTableExportBindings = 66,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	GetExperimentRunActiveTableExportBindings = 67,
	/// <summary>
	/// The row remove (68) and insert (69) permissions sit in different categories, so filtering by
	/// category returns only one of the pair.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	RemoveExperimentRunScenarioTableRow = 68,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	InsertExperimentRunScenarioTableRow = 69,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	ImportExperimentRunScenarioTableData = 70,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	ExportExperimentRunScenarioTableData = 71,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	GetExperimentRunScenarioTableImports = 72,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	GetExperimentRunScenarioTableExports = 73,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	ExportExperimentRunScenarioTableAndLogData = 74,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunScenarioSpecifications = 75,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	GetExperimentRunScenarioSpecifications = 76,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunScenarioDayExceptions = 77,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	GetExperimentRunScenarioDayExceptions = 78,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunScenarioGeneralExceptions = 79,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	GetExperimentRunScenarioGeneralExceptions = 80,

	/// <summary>
	/// 81 and 82 set and get connector configurations, the data held by
	/// ScenarioInfo.ConnectorConfigurations.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunScenarioCurrentDataConnectorConfigurations = 81,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	GetExperimentRunScenarioCurrentDataConnectorConfigurations = 82,


	/// <summary>
	/// Add-in schema and availability queries, 83 and 84, use ExperimentPlanScenarioAdministration;
	/// 85 returns to the data category.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryExperimentationAddInSchema = 83,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryAvailableExperimentationAddIns = 84,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	SetExperimentRunScenarioStartEndType = 85,

	/// <summary>
	/// Scenarios (86 to 89) and responses (90 to 93) repeat the create, edit, delete, query pattern
	/// under one category.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	CreateScenario = 86,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	EditScenario = 87,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	DeleteScenario = 88,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryScenarios = 89,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	CreateResponse = 90,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	EditResponse = 91,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	DeleteResponse = 92,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryResponses = 93,

	/// <summary>
	/// Plan-run and schedule permissions take 94 to 101, with schedule exclusions added and deleted
	/// at 99 and 100.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	RunPlan = 94,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	SchedulePlanRun = 95,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	EditScheduledPlanRun = 96,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	DeleteScheduledPlanRun = 97,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryScheduledPlanRuns = 98,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	AddPlanRunScheduleExclusion = 99,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	DeletePlanRunScheduleExclusion = 100,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryScheduledPlanRunExecutions = 101,

	/// <summary>
	/// Published-results permissions from 102 to 122 are ResultsAdministration, except for the
	/// experiment run viewer pair 104 and 105, which is ExperimentPlanScenarioAdministration.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	StageUploadedResults = 102,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	PublishUploadedResults = 103,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	AddViewersForPublishedExperimentRun = 104,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	RemoveViewersForPublishedExperimentRun = 105,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	PublishScenarioPlanResults = 106,
	/// <summary>
	/// Viewer grants come in three scopes: results, dashboard data and table report data. Add is at
	/// 107 to 109, mirrored by remove at 112 to 114.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	AddViewersForPublishedResults = 107,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	AddViewersForPublishedResultsDashboardData = 108,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	AddViewersForPublishedResultsTableReportData = 109,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	EditViewersViewOptionsForPublishedPlan = 110,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryPublishedPlanViewersViewOptions = 111,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	RemoveViewersForPublishedResults = 112,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	RemoveViewersForPublishedResultsDashboardData = 113,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	RemoveViewersForPublishedResultsTableReportData = 114,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	DeletePublishedPlanResults = 115,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	DeletePublishedExperimentRun = 116,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	GenerateTableTargetResults = 117,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryPublishedPlanResults = 118,
	
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	GetPublishedPlanProject = 119,

	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryStagedPlanResults = 120,
	
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryPublishedExperimentRuns = 121,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryPlanStuffCatchAll = 122,
	

	/// <summary>
	/// From 123 onward the values follow no grouping, so related permissions are spread apart; for
	/// example, 123 and 124 are in different categories.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	QueryScenarioStatisticResults = 123,

	/// <summary>
	/// Auditing has five members: 124, 128, 136, 149 and 150.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.Auditing)]
	QueryActiveRunRequests = 124,

	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryUserIdsForSharing = 125,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	QueryGroupIdsForSharing = 126,

	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	SetComputeTimeLimitForUser = 127,

	[PermissionCategory(PermissionCategoryEnum.Auditing)]
	QueryUserComputeTimeInfo = 128,

	/// <summary>
	/// Per-user experimenter and scheduler license flags. Tenant-wide counts for those kinds are
	/// set through IBradeLorSystemAdministration.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	SetUserHasExperimenterLicense = 129,
	[PermissionCategory(PermissionCategoryEnum.UserAdministration)]
	QueryUserHasExperimenterOrSchedulerLicense = 130,
	/// <summary>
	/// CommitReservedTime is Administration; IBradeLorSystemAdministration lists reserved-time
	/// commit operations per tenant.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.Administration)]
	CommitReservedTime = 131,

	/// <summary>
	/// Reassignment again separates the plain permission from an AnyOwner variant: 132 and 133
	/// here, like 34 and 35 and 52 and 53.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	ReassignPublishedPlanResults = 132,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	ReassignPublishedPlanResultsAnyOwner = 133,

	/// <summary>
	/// Owner add and remove (134, 135) parallel the viewer add and remove at 107 and 112.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	AddOwnersForPublishedResults = 134,
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	RemoveOwnersForPublishedResults = 135,

	[PermissionCategory(PermissionCategoryEnum.Auditing)]
	StorageManagement = 136,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	StageUploadedExperimentResults = 137,


	/// <summary>
	/// Data-binding input permissions 138 to 146 are all ModelDataAdministration. The
	/// experiment-run variant at 148 is ExperimentPlanScenarioDataAdministration.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	ManageInputForDataBinding = 138,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	AddInputForDataBinding = 139,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	RemoveInputForDataBinding = 140,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	UploadInputFileForDataBinding = 141,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	QueryInputForDataBinding = 142,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	EditInputForDataBinding = 143,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	MakeDataBindingInputFileDefault = 144,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	RemoveInputFileForDataBinding = 145,

	[PermissionCategory(PermissionCategoryEnum.ModelDataAdministration)]
	EditModelDataRetentionSettings = 146,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	QueryDataConnectorSummary = 147,
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	ManageInputForDataBindingExperimentRun = 148,

	[PermissionCategory(PermissionCategoryEnum.Auditing)]
	AuditSystemAction = 149,
	[PermissionCategory(PermissionCategoryEnum.Auditing)]
	QueryAuditLog = 150,
	/// <summary>
	/// SchedulerMode is the only member of the category with the same name. The two are different
	/// enum types, so qualify them where both are in scope.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.SchedulerMode)]
	SchedulerMode = 151,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	DeleteExperimentPlanRun = 152,

	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioDataAdministration)]
	EditModelSettings = 153,

	/// <summary>
	/// 154 to 156 return to Administration, joining 1 and 131.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.Administration)]
	EditTenantInfo = 154,

	[PermissionCategory(PermissionCategoryEnum.Administration)]
	QueryTenantInfo = 155,

	[PermissionCategory(PermissionCategoryEnum.Administration)]
	DownloadFilesForSupport = 156,
	/// <summary>
	/// Last explicit value before the markers. A member added just below it with no number would
	/// take 158 and push the markers to 159 and 160. IsLicensedUser would then equal
	/// PublishExperimentRun, which C# allows without error.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ExperimentPlanScenarioAdministration)]
	RenameExperimentRun = 157,

	//****ADD NEW VALUES AT END OF LIST!


	IsBootstrapUser, //Special internal value to denote the text specified in config should be used to connect
	/// <summary>
	/// Takes 159 only by following IsBootstrapUser (158) with no explicit value. Neither marker
	/// carries a category attribute.
	/// </summary>
	IsLicensedUser, //Special internal value to denote user can login because there are licenses available

	/// <summary>
	/// Numbered after the two internal markers, so that their values 158 and 159 stay as they are.
	/// </summary>
	[PermissionCategory(PermissionCategoryEnum.ResultsAdministration)]
	PublishExperimentRun = 160,
}
