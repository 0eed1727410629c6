/*
 * Defines the five built-in roles, each with a fixed name, a negative id and the full list of
 * permissions it grants, and exposes their names through a separate lookup class. A static
 * constructor builds all five once, collects them into an array and, in DEBUG builds, passes that
 * array to a consistency check. The check compares the roles' combined permissions with every
 * value of the permission enum and requires three special permissions to stay unassigned. It also
 * tests that role names and ids are distinct and that every id is negative. Results go only to
 * callbacks supplied by the caller.
 */
namespace BrideLin
{
    using System.Diagnostics;
    using System.Linq;
    using System;

    /// <summary>
    /// Each property reads the matching role's Name on every access instead of storing a copy, so
    /// these names match DefaultRoles. The first access runs the DefaultRoles static constructor.
    /// </summary>
    public static class DefaultRoleNames
    {
        public static string Administrator => DefaultRoles.Administrator.Name;

        public static string Modeler => DefaultRoles.Modeler.Name;

        public static string Experimenter => DefaultRoles.Experimenter.Name;

        public static string Scheduler => DefaultRoles.Scheduler.Name;

        public static string Viewer => DefaultRoles.Viewer.Name;
    }

    /// <summary>
    /// The fields are readonly and assigned only in the static constructor, which the runtime runs
    /// once before any of them is first read.
    /// </summary>
    public static class DefaultRoles
    {
        /// <summary>
        /// Holds the roles in the order Administrator, Modeler, Experimenter, Scheduler, Viewer, so
        /// the element at index i has id -(i + 1). For example, index 3 is Scheduler with id -4.
        /// </summary>
        public static readonly DefaultRoleInfo[] All;

        public static readonly DefaultRoleInfo Administrator;

        public static readonly DefaultRoleInfo Modeler;

        public static readonly DefaultRoleInfo Experimenter;

        public static readonly DefaultRoleInfo Scheduler;

        public static readonly DefaultRoleInfo Viewer;

        /// <summary>
        /// Runs once, on first use of any member here or of DefaultRoleNames. It builds each role,
        /// then All, then the check.
        /// </summary>
        static DefaultRoles()
        {
            // Id -1. Administrator is the only role here granting CreateUser, CreateRole,
            // CreateTrait, QueryAuditLog and StorageManagement. It also holds the AnyOwner
            // reassignment permissions alongside plain ReassignExperimentRun.
            Administrator = new DefaultRoleInfo
            {
                Name = "Administrator",
                Id = -1,
                Permissions = new[]
                {
                    PermissionEnum.ValidateLicenseKey,
                    PermissionEnum.QueryInstalledLicenseInformation,
                    PermissionEnum.EditTenantHelpContent,
                    PermissionEnum.CreateRole,
                    PermissionEnum.EditRole,
                    PermissionEnum.DeleteRole,
                    PermissionEnum.QueryRoles,
                    PermissionEnum.AddPermissionsToRole,
                    PermissionEnum.RemovePermissionsFromRole,
                    PermissionEnum.CreateTrait,
                    PermissionEnum.EditTrait,
                    PermissionEnum.DeleteTrait,
                    PermissionEnum.QueryTraits,
                    PermissionEnum.CreateUser,
                    PermissionEnum.EditUser,
                    PermissionEnum.EditUserLoginInfo,
                    PermissionEnum.EditUserBigboardGanttSettings,
                    PermissionEnum.DeleteUser,
                    PermissionEnum.QueryUsers,
                    PermissionEnum.CreateUserGroup,
                    PermissionEnum.EditUserGroup,
                    PermissionEnum.AddUsersToGroup,
                    PermissionEnum.RemoveUsersFromGroup,
                    PermissionEnum.DeleteUserGroup,
                    PermissionEnum.QueryUserGroups,
                    PermissionEnum.QueryReplicationRunnerDetails,
                    PermissionEnum.QueryActiveRunRequests,
                    PermissionEnum.QueryUserComputeTimeInfo,
                    PermissionEnum.SetComputeTimeLimitForUser,
                    PermissionEnum.QueryUserHasExperimenterOrSchedulerLicense,
                    PermissionEnum.SetUserHasExperimenterLicense,
                    PermissionEnum.CommitReservedTime,
                    PermissionEnum.AuditSystemAction,
                    PermissionEnum.QueryAuditLog,
                    PermissionEnum.EditTenantInfo,
                    PermissionEnum.QueryTenantInfo,
                    PermissionEnum.StorageManagement,
                    PermissionEnum.ReassignProjectModelsAnyOwner,
                    PermissionEnum.ReassignPublishedPlanResultsAnyOwner,
                    PermissionEnum.ReassignExperimentRunAnyOwner,
                    PermissionEnum.ReassignExperimentRun,                    
                    PermissionEnum.QueryExperimentRunsForReassignment,
                    PermissionEnum.DownloadFilesForSupport,
                    PermissionEnum.SchedulePlanRun,
                    PermissionEnum.EditScheduledPlanRun,
                    PermissionEnum.DeleteScheduledPlanRun,
                    PermissionEnum.QueryScheduledPlanRuns,
                    PermissionEnum.AddPlanRunScheduleExclusion,
                    PermissionEnum.DeletePlanRunScheduleExclusion,
                    PermissionEnum.QueryScheduledPlanRunExecutions,
                }
            };

            // Id -2. Covers projects and models, adding and removing experimenters for a model,
            // sharing published results with viewers and owners, data-binding inputs and data
            // retention. It holds ReassignProjectModels, while the AnyOwner variant appears only
            // in Administrator.
            Modeler = new DefaultRoleInfo
            {
                Name = "Modeler",
                Id = -2,
                Permissions = new[]
                {
                    PermissionEnum.AddProject,
                    PermissionEnum.DeleteProject,
                    PermissionEnum.DeleteModel,
                    PermissionEnum.QueryModels,
                    PermissionEnum.AddExperimentersForModel,
                    PermissionEnum.RemoveExperimentersForModel,
                    PermissionEnum.DownloadOriginalProject,
                    PermissionEnum.CopyModelSettings,
                    PermissionEnum.ReassignProjectModels,
                    PermissionEnum.AddViewersForPublishedResults,
                    PermissionEnum.AddViewersForPublishedResultsDashboardData,
                    PermissionEnum.AddViewersForPublishedResultsTableReportData,
                    PermissionEnum.EditViewersViewOptionsForPublishedPlan,
                    PermissionEnum.RemoveViewersForPublishedResults,
                    PermissionEnum.RemoveViewersForPublishedResultsDashboardData,
                    PermissionEnum.RemoveViewersForPublishedResultsTableReportData,
                    PermissionEnum.QueryPublishedPlanViewersViewOptions,
                    PermissionEnum.DeletePublishedPlanResults,
                    PermissionEnum.AddOwnersForPublishedResults,
                    PermissionEnum.RemoveOwnersForPublishedResults,
                    PermissionEnum.AddInputForDataBinding,
                    PermissionEnum.EditInputForDataBinding,
                    PermissionEnum.RemoveInputForDataBinding,
                    PermissionEnum.ManageInputForDataBinding,
                    PermissionEnum.MakeDataBindingInputFileDefault,
                    PermissionEnum.UploadInputFileForDataBinding,
                    PermissionEnum.QueryInputForDataBinding,
                    PermissionEnum.RemoveInputFileForDataBinding,
                    PermissionEnum.EditModelDataRetentionSettings,
                    PermissionEnum.GetPublishedPlanProject,
                    PermissionEnum.QueryGroupIdsForSharing,
                    PermissionEnum.QueryUserIdsForSharing,
                    PermissionEnum.SchedulePlanRun,
                    PermissionEnum.EditScheduledPlanRun,
                    PermissionEnum.DeleteScheduledPlanRun,
                    PermissionEnum.QueryScheduledPlanRuns,
                    PermissionEnum.AddPlanRunScheduleExclusion,
                    PermissionEnum.DeletePlanRunScheduleExclusion,
                    PermissionEnum.QueryScheduledPlanRunExecutions,
                }
            };

            // Id -3. Adds experiments, runs, scenarios, responses and scenario-table editing.
            // Entries such as QueryModels and the data-binding and sharing queries repeat entries
            // of other roles, because each list here is written out in full and nothing copies
            // entries from one role into another.
            Experimenter = new DefaultRoleInfo
            {
                Name = "Experimenter",
                Id = -3,
                Permissions = new[]
                {
                    PermissionEnum.CreateExperiment,
                    PermissionEnum.CreateExperimentRun,
                    PermissionEnum.RenameExperimentRun,
                    PermissionEnum.ReassignExperimentRun,
                    PermissionEnum.QueryExperimentRunsForReassignment,
                    PermissionEnum.RenameExperimentRunScenario,
                    PermissionEnum.EditExperiment,
                    PermissionEnum.RunExperiment,
                    PermissionEnum.DeleteExperiment,
                    PermissionEnum.QueryExperiments,
                    PermissionEnum.QueryExperimentResults,
                    PermissionEnum.QueryExperimentStatistics,
                    PermissionEnum.StartExperimentRun,
                    PermissionEnum.CancelExperimentRun,
                    PermissionEnum.DeleteExperimentRun,
                    PermissionEnum.DeleteExperimentPlanRun,
                    PermissionEnum.QueryExperimentRuns,
                    PermissionEnum.QueryExperimentRunScenarios,
                    PermissionEnum.QueryExperimentRunScenarioResult,
                    PermissionEnum.QueryExperimentRunStatistics,
                    PermissionEnum.QueryExperimentRunEvents,
                    PermissionEnum.QueryExperimentRunResourceUsage,
                    PermissionEnum.QueryUserHasExperimenterOrSchedulerLicense,
                    PermissionEnum.SetExperimentRunScenarioControlValue,
                    PermissionEnum.SetExperimentRunReplicationsRequiredValue,
                    PermissionEnum.SetExperimentRunRiskAnalysisConfidenceLevel,
                    PermissionEnum.SetExperimentRunScenarioTableValue,
                    PermissionEnum.RemoveExperimentRunScenarioTableRow,
                    PermissionEnum.InsertExperimentRunScenarioTableRow,
                    PermissionEnum.ImportExperimentRunScenarioTableData,
                    PermissionEnum.ExportExperimentRunScenarioTableData,
                    PermissionEnum.GetExperimentRunScenarioTableExports,
                    PermissionEnum.GetExperimentRunScenarioTableImports,
                    PermissionEnum.SetExperimentRunScenarioActiveTableBindings,
                    PermissionEnum.GetExperimentRunScenarioActiveTableBindings,
                    PermissionEnum.SetExperimentRunActiveTableExportBindings,
                    PermissionEnum.GetExperimentRunActiveTableExportBindings,
                    PermissionEnum.ManageInputForDataBindingExperimentRun,
                    PermissionEnum.SetExperimentRunScenarioSpecifications,
                    PermissionEnum.GetExperimentRunScenarioSpecifications,
                    PermissionEnum.SetExperimentRunScenarioDayExceptions,
                    PermissionEnum.GetExperimentRunScenarioDayExceptions,
                    PermissionEnum.SetExperimentRunScenarioGeneralExceptions,
                    PermissionEnum.GetExperimentRunScenarioGeneralExceptions,
                    PermissionEnum.SetExperimentRunScenarioCurrentDataConnectorConfigurations,
                    PermissionEnum.GetExperimentRunScenarioCurrentDataConnectorConfigurations,
                    PermissionEnum.SetExperimentRunScenarioStartEndType,
                    PermissionEnum.CreateScenario,
                    PermissionEnum.EditScenario,
                    PermissionEnum.DeleteScenario,
                    PermissionEnum.QueryScenarios,
                    PermissionEnum.QueryScenarioStatisticResults,
                    PermissionEnum.CreateResponse,
                    PermissionEnum.EditResponse,
                    PermissionEnum.DeleteResponse,
                    PermissionEnum.QueryResponses,
                    PermissionEnum.QueryModels,
                    PermissionEnum.StageUploadedExperimentResults,
                    PermissionEnum.ExportExperimentRunScenarioTableAndLogData,
                    PermissionEnum.PublishScenarioPlanResults,
                    PermissionEnum.AddViewersForPublishedExperimentRun,
                    PermissionEnum.RemoveViewersForPublishedExperimentRun,
                    PermissionEnum.QueryPublishedExperimentRuns,                    
                    PermissionEnum.DeletePublishedExperimentRun,
                    PermissionEnum.QueryReplicationRunnerDetails,
                    PermissionEnum.ManageInputForDataBinding,
                    PermissionEnum.MakeDataBindingInputFileDefault,
                    PermissionEnum.UploadInputFileForDataBinding,
                    PermissionEnum.QueryInputForDataBinding,
                    PermissionEnum.RemoveInputFileForDataBinding,
                    PermissionEnum.QueryDataConnectorSummary,
                    PermissionEnum.QueryGroupIdsForSharing,
                    PermissionEnum.QueryUserIdsForSharing,
                    PermissionEnum.AddViewersForPublishedResults,
                    PermissionEnum.RemoveViewersForPublishedResults,
                    PermissionEnum.QueryAvailableExperimentationAddIns,
                    PermissionEnum.QueryExperimentationAddInSchema,
                    PermissionEnum.DownloadOriginalProject,
                    PermissionEnum.QueryModelTableSchema,
                    PermissionEnum.QueryModelTableReports,
                    PermissionEnum.SchedulePlanRun,
                    PermissionEnum.EditScheduledPlanRun,
                    PermissionEnum.DeleteScheduledPlanRun,
                    PermissionEnum.QueryScheduledPlanRuns,
                    PermissionEnum.AddPlanRunScheduleExclusion,
                    PermissionEnum.DeletePlanRunScheduleExclusion,
                    PermissionEnum.QueryScheduledPlanRunExecutions,
                }
            };

            // Id -4. Mixes publishing and sharing of plan results with a wide set of
            // experiment-run reads and edits. PublishScenarioPlanResults, QueryScheduledPlanRuns
            // and QueryScheduledPlanRunExecutions each appear twice in this list. The check is not
            // affected, because it takes the Distinct union over all roles.
            Scheduler = new DefaultRoleInfo
            {
                Name = "Scheduler",
                Id = -4,
                Permissions = new[]
                {
                    PermissionEnum.StageUploadedResults,
                    PermissionEnum.PublishUploadedResults,
                    PermissionEnum.AddOwnersForPublishedResults,
                    PermissionEnum.RemoveOwnersForPublishedResults,
                    PermissionEnum.PublishScenarioPlanResults,
                    PermissionEnum.AddViewersForPublishedResults,
                    PermissionEnum.AddViewersForPublishedResultsDashboardData,
                    PermissionEnum.AddViewersForPublishedResultsTableReportData,
                    PermissionEnum.EditViewersViewOptionsForPublishedPlan,
                    PermissionEnum.QueryPublishedPlanViewersViewOptions,
                    PermissionEnum.RemoveViewersForPublishedResults,
                    PermissionEnum.RemoveViewersForPublishedResultsDashboardData,
                    PermissionEnum.RemoveViewersForPublishedResultsTableReportData,
                    PermissionEnum.DeletePublishedPlanResults,                    
                    PermissionEnum.QueryStagedPlanResults,
                    PermissionEnum.QueryUserIdsForSharing,
                    PermissionEnum.QueryGroupIdsForSharing,
                    PermissionEnum.QueryPublishedPlanResults,
                    PermissionEnum.QueryReplicationRunnerDetails,
                    PermissionEnum.QueryPlanStuffCatchAll,
                    PermissionEnum.SchedulerMode,

                    PermissionEnum.SetExperimentRunScenarioSpecifications,
                    PermissionEnum.GetExperimentRunScenarioSpecifications,

                    PermissionEnum.SetExperimentRunRiskAnalysisConfidenceLevel,

                    PermissionEnum.SetExperimentRunScenarioDayExceptions,
                    PermissionEnum.GetExperimentRunScenarioDayExceptions,

                    PermissionEnum.SetExperimentRunScenarioStartEndType,

                    PermissionEnum.SetExperimentRunScenarioGeneralExceptions,
                    PermissionEnum.GetExperimentRunScenarioGeneralExceptions,

                    PermissionEnum.SetExperimentRunScenarioActiveTableBindings,
                    PermissionEnum.GetExperimentRunScenarioActiveTableBindings,

                    PermissionEnum.SetExperimentRunActiveTableExportBindings,
                    PermissionEnum.GetExperimentRunActiveTableExportBindings,

                    PermissionEnum.QueryExperimentRunEvents,
                    PermissionEnum.QueryExperimentRunResourceUsage,
                    PermissionEnum.EditModelSettings,
                    PermissionEnum.ExportExperimentRunScenarioTableAndLogData,
                    PermissionEnum.GenerateTableTargetResults,
                    PermissionEnum.QueryDataConnectorSummary,

                    PermissionEnum.SetExperimentRunScenarioCurrentDataConnectorConfigurations,
                    PermissionEnum.GetExperimentRunScenarioCurrentDataConnectorConfigurations,
                    PermissionEnum.QueryModelTableSchema,
                    PermissionEnum.QueryModelTableReports,
                    PermissionEnum.ReassignPublishedPlanResults,
                    PermissionEnum.RunPlan,
                    PermissionEnum.PublishScenarioPlanResults,
                    PermissionEnum.AddViewersForPublishedExperimentRun,
                    PermissionEnum.RemoveViewersForPublishedExperimentRun,
                    PermissionEnum.QueryPublishedExperimentRuns,                    
                    PermissionEnum.DeletePublishedExperimentRun,

                    // Below are permissions reserved for scheduler servers
                    PermissionEnum.QueryUserHasExperimenterOrSchedulerLicense,

                    PermissionEnum.CreateExperimentRun,
                    PermissionEnum.RenameExperimentRun,
                    PermissionEnum.StartExperimentRun,
                    PermissionEnum.QueryExperimentRuns,
                    PermissionEnum.QueryScheduledPlanRuns,
                    PermissionEnum.QueryScheduledPlanRunExecutions,
                    PermissionEnum.DeleteExperimentRun,
                    PermissionEnum.CancelExperimentRun,
                    PermissionEnum.DeleteExperimentPlanRun,
                    PermissionEnum.GetExperimentRunScenarioTableExports,
                    PermissionEnum.GetExperimentRunScenarioTableImports,
                    PermissionEnum.QueryModels,
                    PermissionEnum.QueryExperiments,
                    PermissionEnum.QueryExperimentRunScenarios,
                    PermissionEnum.QueryExperimentRunScenarioResult,
                    PermissionEnum.QueryInputForDataBinding,
                    PermissionEnum.ManageInputForDataBinding,
                    PermissionEnum.ManageInputForDataBindingExperimentRun,
                    PermissionEnum.SetExperimentRunScenarioControlValue,
                    PermissionEnum.SetExperimentRunScenarioTableValue,
                    PermissionEnum.SetExperimentRunReplicationsRequiredValue,
                    PermissionEnum.RenameExperimentRunScenario,
                    PermissionEnum.ReassignExperimentRun,
                    PermissionEnum.QueryExperimentRunsForReassignment,
                    PermissionEnum.ExportExperimentRunScenarioTableData,
                    PermissionEnum.ImportExperimentRunScenarioTableData,
                    PermissionEnum.UploadInputFileForDataBinding,
                    PermissionEnum.InsertExperimentRunScenarioTableRow,
                    PermissionEnum.RemoveExperimentRunScenarioTableRow,
                    PermissionEnum.SchedulePlanRun,
                    PermissionEnum.EditScheduledPlanRun,
                    PermissionEnum.DeleteScheduledPlanRun,
                    PermissionEnum.QueryScheduledPlanRuns,
                    PermissionEnum.AddPlanRunScheduleExclusion,
                    PermissionEnum.DeletePlanRunScheduleExclusion,
                    PermissionEnum.QueryScheduledPlanRunExecutions,
                }
            };

            // Id -5. All 16 entries are Query permissions. Viewer is the one role without the
            // seven plan-run scheduling permissions that close the other four lists.
            Viewer = new DefaultRoleInfo
            {
                Name = "Viewer",
                Id = -5,
                Permissions = new[]
                {
                    PermissionEnum.QueryPublishedPlanResults,
                    PermissionEnum.QueryPublishedExperimentRuns,
                    PermissionEnum.QueryPlanStuffCatchAll,
                    PermissionEnum.QueryPublishedPlanViewersViewOptions,
                    PermissionEnum.QueryModelTableSchema,
                    PermissionEnum.QueryModelTableReports,
                    PermissionEnum.QueryDataConnectorSummary,
                    PermissionEnum.QueryExperiments,
                    PermissionEnum.QueryExperimentResults,
                    PermissionEnum.QueryExperimentStatistics,
                    PermissionEnum.QueryExperimentRuns,
                    PermissionEnum.QueryExperimentRunScenarios,
                    PermissionEnum.QueryExperimentRunScenarioResult,
                    PermissionEnum.QueryExperimentRunStatistics,
                    PermissionEnum.QueryExperimentRunEvents,
                    PermissionEnum.QueryExperimentRunResourceUsage,
                }
            };

            // All must be assigned after the five role fields because it copies their current
            // references. A field still unassigned would put null into the array, and the check's
            // SelectMany would then throw.
            All = new[]
            {
                Administrator,
                Modeler,
                Experimenter,
                Scheduler,
                Viewer,
            };

            // Because of Conditional("DEBUG"), the compiler keeps this call only when DEBUG is
            // defined, so other builds skip the whole check.
            _VerifyAllPermissionsAssignedToRoles(All);
        }

        /// <summary>
        /// Passes empty lambdas for both callbacks, so every result the check computes is
        /// discarded. An exception could come only from evaluating the role data itself, such as a
        /// role whose Permissions is null.
        /// </summary>
        [Conditional("DEBUG")]
        static void _VerifyAllPermissionsAssignedToRoles(DefaultRoleInfo[] all)
        {
            _VerifyAllPermissionsAssignedToRolesCore(all, s => { }, (b, s) => { });
        }

        /// <summary>
        /// Public and callback-driven, so a caller can pass any set of roles and choose how
        /// failures show. failAction runs only when a check fails and receives a message naming the
        /// offending permissions. assertFailAction runs for each of its three checks with that
        /// check's result, where true means passed, so it must test the bool itself.
        /// </summary>
        public static void _VerifyAllPermissionsAssignedToRolesCore(DefaultRoleInfo[] all, Action<string> failAction, Action<bool, string> assertFailAction)
        {
            // These three permissions stay outside the role lists. They are left out of the set
            // that must be assigned, and the second check requires that no role grants them.
            var exceptPermissions = new[]
            {
                PermissionEnum.AlwaysAvailable,
                PermissionEnum.IsBootstrapUser,
                PermissionEnum.IsLicensedUser,
            };

            // Enum.GetValues yields every defined enum value. Except removes the three special
            // ones and returns each remaining value only once.
            var allPermissionsExceptExcluded = ((PermissionEnum[])System.Enum.GetValues(typeof(PermissionEnum))).Except(exceptPermissions).ToArray();

            // This query is deferred: nothing is read until Except and Intersect below enumerate
            // it, and each of those walks every role's Permissions again. Distinct collapses a
            // permission granted by several roles, such as QueryModels from Modeler, Experimenter
            // and Scheduler, into one entry.
            var foundPermissions = all
                .SelectMany(r => r.Permissions)
                .Distinct();

            // Set difference leaving the enum values that no role grants. For example, if the enum
            // gained a value NewThing that no list contains, this array would be [NewThing] and
            // the message below would end with "Non-assigned: NewThing".
            var remainingPermissions = allPermissionsExceptExcluded
                .Except(foundPermissions)
                .ToArray();

            // An empty array means every non-special permission belongs to at least one role, and
            // only then is failAction skipped.
            if (remainingPermissions.Length != 0)
                failAction($"Not all permissions assigned to built-in roles! Non-assigned: {string.Join(", ", remainingPermissions.Select(p => p.ToString()))}");

            // Safety check: verify that no excluded permission is accidentally assigned to a role
            var assignedSpecialPermissions = foundPermissions.Intersect(exceptPermissions).ToArray();
            // For example, adding IsLicensedUser to the Viewer list would make this array
            // [IsLicensedUser], and failAction would receive "Some special permissions assigned to
            // built-in roles! Assigned: IsLicensedUser".
            if (assignedSpecialPermissions.Length != 0)
                failAction($"Some special permissions assigned to built-in roles! Assigned: {string.Join(", ", assignedSpecialPermissions.Select(p => p.ToString()))}");

            // check that all role names & ids are distinct
            assertFailAction(
                all.Count() == all.Select(r => r.Name).Distinct().Count(),
                $"All roles have distinct names failed");
            // With ids -1 to -5, the distinct count is 5, equal to the role count. Giving Viewer
            // id -4 would drop it to 4 and pass false. The name check above compares strings
            // case-sensitively, so "Viewer" and "viewer" would count as different names.
            assertFailAction(
                all.Count() == all.Select(r => r.Id).Distinct().Count(), 
                $"All roles have distinct ids failed");
            // The count of roles with a negative id equals the total only when no id is zero or
            // more. For example, one role with id 0 gives 4 against 5 and passes false.
            assertFailAction(
                all.Count() == all.Count(r => r.Id < 0),
                $"All built-in roles have negative ids failed");
        }
    }
}
