/*
 * Describes published plan results and the access around them. The main DTO adds owners, flags
 * about the current user and dashboards that carry viewer assignments to the plan's details. The
 * summary DTO adds project, viewer, table-report and time information. Dashboards and table
 * reports extend PlanResultsDashboardDTO with assigned user and group viewers, and a table report
 * also names its data source. The smaller classes hold model table settings, viewer names, group
 * members and a pair of flags for whether a plan exists and whether the user co-owns it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{

    /// <summary>
    /// Publication details of a plan's results. The Required attributes mark PublishDate and the
    /// string CreatorId for validation.
    /// </summary>
    public class PublishedPlanResultsDTO
    {

        public string Name { get; set; }

        public string FullName { get; set; }

        public string Description { get; set; }

        public string ModelName { get; set; }


        public string CreatorName { get; set; }

        [Required]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime PublishDate { get; set; }

        public int ModelId { get; set; }

        public NameValuePairDTO[] ScenarioControlValues { get; set; }

        [Required]
        public string CreatorId { get; set; }

        public string UpdatedById { get; set; }


        public OwnerUserDTO[] UserOwners { get; set; }

        public OwnerGroupDTO[] GroupOwners { get; set; }

        /// <summary>
        /// The flags below hold the current user's relation to the plan, i.e. creator, co-owner or
        /// owner viewing as a viewer, and whether the source project is published.
        /// </summary>
        public bool IsCreatedByUser { get; set; }

        public bool IsCoOwnedByUser { get; set; }

        public bool UserIsOwnerActingAsViewer { get; set; }

        public bool OriginatingProjectIsPublished { get; set; }

        public PublishedPlanResultsDashboardDTO[] ModelDashboards { get; set; }
    }



    /// <summary>
    /// A generic viewable item, identified by id and name, with its assigned user and group
    /// viewers.
    /// </summary>
    public class PublishedPlanResultsViewableItemDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public PublishedPlanResultsUserViewerDTO[] AssignedUserViewers { get; set; }

        public PublishedPlanResultsGroupViewerDTO[] AssignedGroupViewers { get; set; }

    }

    /// <summary>
    /// Adds only viewer assignments to the inherited dashboard fields.
    /// </summary>
    public class PublishedPlanResultsDashboardDTO : PlanResultsDashboardDTO
    {
        public PublishedPlanResultsUserViewerDTO[] AssignedUserViewers { get; set; }

        public PublishedPlanResultsGroupViewerDTO[] AssignedGroupViewers { get; set; }
    }


    /// <summary>
    /// Has the same shape as the dashboard variant, plus a DataSource string.
    /// </summary>
    public class PublishedPlanResultsTableReportDTO : PlanResultsDashboardDTO
    {

        public PublishedPlanResultsUserViewerDTO[] AssignedUserViewers { get; set; }

        public PublishedPlanResultsGroupViewerDTO[] AssignedGroupViewers { get; set; }

        public string DataSource { get; set; }

    }



    /// <summary>
    /// One model table's position and flags, with Order giving its place among the others.
    /// </summary>
    public class PublishedPlanResultsModelTableDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        public bool IsBound { get; set; }
        public bool IsAutomatic { get; set; }
        public bool HasExportBinding { get; set; }
    }

    public class PublishedPlanResultsUserViewerDTO
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A viewer group with the usernames of its members.
    /// </summary>
    public class PublishedPlanResultsGroupViewerDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string[] Usernames { get; set; }

    }

    /// <summary>
    /// Two flags: whether a published plan exists and whether the user co-owns it.
    /// </summary>
    public class PublishedPlanExistAndOwner
    {
        public bool DoesPlanExist { get; set; }
        public bool IsUserCoOwner { get; set; }
    }

    /// <summary>
    /// Overview record of published results. It combines project identity, owners, viewers,
    /// table-report viewer info, the plan time window and scenario control values.
    /// </summary>
    public class PublishedPlanResultsSummaryDTO
    {

        public string Name { get; set; }

        public string FullName { get; set; }

        public string Description { get; set; }

        public string ModelName { get; set; }

        public int? ModelId { get; set; }

        public string ProjectName { get; set; }

        public string OriginalFileName { get; set; }

        public string ActualProjectName { get; set; }

        /// <summary>
        /// Required int here, whereas PublishedPlanResultsDTO and PublishedPlanDetails hold
        /// CreatorId as a string.
        /// </summary>
        [Required]
        public int CreatorId { get; set; }

        public string CreatorName { get; set; }

        [Required]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime PublishDate { get; set; }

        public string UpdatedById { get; set; }

        public string Author { get; set; }

        public bool IsCreatedByUser { get; set; }

        public bool IsCoOwnedByUser { get; set; }

        public bool UserIsOwnerActingAsViewer { get; set; }

        public OwnerUserDTO[] UserOwners { get; set; }

        public OwnerGroupDTO[] GroupOwners { get; set; }

        public PublishedPlanResultsUserViewerDTO[] UserViewers { get; set; }

        public PublishedPlanResultsGroupViewerDTO[] GroupViewers { get; set; }

        public TableReportViewerInfo[] TableReportViewerInfos { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime PlanStartTime { get; set; }

        /// <summary>
        /// Nullable end of the plan window, so a plan may carry only a start. Both times have
        /// unspecified kind.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? PlanEndTime { get; set; }

        public TimeOptionsDTO TimeOptions { get; set; }

        public NameValuePairDTO[] ScenarioControlValues { get; set; }


    }

}
