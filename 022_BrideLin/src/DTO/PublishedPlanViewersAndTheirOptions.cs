/*
 * Lists, for one published plan, the users and groups not yet assigned to it and those already
 * assigned, each with the views they may open. The user and group view classes attach an array of
 * allowed PublishedPlanView values to one user id or group. A separate DTO carries just such an
 * array.
 */
namespace BrideLin.DTO
{
    public class PublishedPlanViewersAndTheirOptionsDTO
    {
        public int PublishedPlanId { get; set; }
        public string PublishedPlanName { get; set; }
        /// <summary>
        /// Groups are listed by id and name, while unassigned users are listed by name alone.
        /// </summary>
        public PublishedPlanUnassignedGroupDTO[] UnAssignedGroupIdsAndNames { get; set; }
        public string[] UnAssignedUserNames { get; set; }

        public PublishedPlanUserViewDTO[] AssignedUsersAndTheirViews { get; set; }

        public PublishedPlanGroupViewDTO[] AssignedGroupsAndTheirViews { get; set; }


    }

    public class PublishedPlanUnassignedGroupDTO
    {
        public int GroupId { get; set; }

        public string GroupName { get; set; }
    }

    public class PublishedPlanUserViewDTO
    {
        /// <summary>
        /// A string here, while PublishedPlanId above is an int.
        /// </summary>
        public string PublishedId { get; set; }

        public string UserId { get; set; }

        public PublishedPlanView[] AllowedViews { get; set; }
    }

    public class PublishedPlanGroupViewDTO
    {

        public string PublishedId { get; set; }

        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public PublishedPlanView[] AllowedViews { get; set; }

    }


    public class PublishedPlanViewersViewOptionDTO
    {
        public PublishedPlanView[] AllowedViews { get; set; }
    }
}
